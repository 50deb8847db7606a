/*
 * Stores action messages and their action events in the local SQLite database and loads them back.
 * Every access goes through the db property, which asks DbManager for its connection; DbManager
 * reopens the database when the connection is null or closed. SaveActionMessage finds the message
 * for the logged-in employee and run, appends the event, and saves through AddOrUpdate. The
 * loaders attach each message's events by matching ActionMessageId. Each database call runs inside
 * Task.Run, off the calling thread.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace galbevan.mobile3.shared
{
	public static class ActionMessageRespositorySQL
	{
		/// <summary>
		/// Read on every use rather than cached, so a connection that DbManager has reopened is
		/// picked up.
		/// </summary>
		static MediConnectionManager db
		{
			get {
				
				return DbManager.Instance.Data;
			}
		}



		/// <summary>
		/// Reads the whole ActionMessage table into memory and counts the rows.
		/// </summary>
		public static async Task<int> MessageCount()
		{
			var count = await Task.Run (() =>
				{
					{
						return db.Table<ActionMessage> ().ToList ().Count;
					}
				});

			return count;
		}


		public static async Task<bool> SaveActionMessage(ActionEvent actionEvent, string eventList = null)
		{
			// Records how far the method got, one digit per finished step, and is sent with any
			// exception report. For example, a throw inside GetAll leaves it at "0123".
			string plusPlus = "0";

			try
			{
				var login = await LoginMessageRespositorySQL.GetById (AppData.EmployeeId);
				plusPlus += "1";

				if (login != null)
				{
					var runId = login.Ids.RunId;
					plusPlus += "2";
					var employeeId = login.Ids.EmployeeId;
					plusPlus += "3";

					var messages = await GetAll ();
					plusPlus += "4";
					// Only an existing message for the same employee and run gets the event; none
					// is created here, and without a match the result is false.
					var message = messages.FirstOrDefault (x => x.EmployeeID == employeeId && x.RunId == runId);
					plusPlus += "5";
					if (message != null)
					{
						// AddOrUpdate sets this link again from message.Id as it saves each event.
						actionEvent.ActionMessageId = message.Id;
						plusPlus += "6";
						message.ActionEventList.Add(actionEvent);
						plusPlus += "7";
						// A null eventList keeps the stored EventList rather than clearing it.
						if (eventList != null) {
							message.EventList = eventList;
							plusPlus += "8";
						}

						return await AddOrUpdate(message);
					}
					else
					{
						Insightful.Track ("SaveActionMessageNullMsg");
					}
				}
				return false;
			}
			catch (Exception ex) {
				var d = new Dictionary<string, string> ();
				d.Add ("plusPlus", plusPlus);
				Insightful.Report (ex, d);
			}

			return false;
		}

		public async static Task<bool> ClearIfNoEvents()
		{
			var result = await Task.Run (() =>
				{
					// Except also removes duplicates, so each message id not referenced by any
					// event appears once and is deleted once.
					var messages = db.Table<ActionMessage> ().ToList ().Select (x => x.Id).ToList ();
					var events = db.Table<ActionEvent> ().ToList ().Select (x => x.ActionMessageId).ToList ();
					var emptyMessages = messages.Except (events).ToList ();

					{
						// All deletes share one transaction.
						db.RunInTransaction (() => {
							emptyMessages.ToList ().ForEach (id => db.Delete<ActionMessage> (id));
						});
					}

					return true;
				});

			return result;
		}

		public async static Task<bool> ClearAll()
		{
			var result = await Task.Run (() =>
				{
					// Only message rows are deleted; ActionEvent rows stay in their table.
					var messages = db.Table<ActionMessage> ().ToList ().Select (x => x.Id).ToList ();
					{
						db.RunInTransaction (() => {
							messages.ToList ().ForEach (id => db.Delete<ActionMessage> (id));
						});
					}

					return true;
				});

			return result;
		}

		public async static Task<ActionMessage> GetById(int employeeId)
		{
			var result = await Task.Run (() =>
				{
					{
						// Takes the first message for this employee whatever its RunId, then
						// attaches only that message's events.
						var actionMessage = db.Table<ActionMessage> ().ToList ().FirstOrDefault (x => x.EmployeeID == employeeId);
						if (actionMessage != null) {
							actionMessage.ActionEventList = db.Table<ActionEvent> ().ToList ().Where (x => x.ActionMessageId == actionMessage.Id).ToList ();
							return actionMessage;
						}

						Insightful.Track ("GetByIdNullMessage");
						return null;
					}	
				});

			return result;
		}

		public async static Task<List<ActionMessage>> GetAll()
		{
			var result = await Task.Run (() =>
				{
					{
						if (db != null) {
							var actionMessages = db.Table<ActionMessage> ().ToList ();

							foreach (var actionMessage in actionMessages)
							{
								// The full event table is read again for each message, and null
								// entries are tracked and then left out.
								var actionEvents = db.Table<ActionEvent> ().ToList ();

								actionEvents.ForEach (actionEvent => {
									if (actionEvent == null)
										Insightful.Track ("GetAllActionMessageActionEventNull");
								});

								if (actionMessage != null)
									actionMessage.ActionEventList = actionEvents.Where (x => x != null).ToList ().Where (x => x.ActionMessageId == actionMessage.Id).ToList ();
								else
									Insightful.Track ("GetAllActionMessageActionMessageNull");
							}

							return actionMessages;
						}
						else
							return new List<ActionMessage> ();
					}

				});

			return result;
		}


		/// <summary>
		/// Matches on both employee and run from the login. The task is returned without awaiting
		/// and yields null when nothing matches.
		/// </summary>
		public static Task<ActionMessage> GetItemLogin(LoginMessage login)
		{
			var result = Task.Run (() =>
				{
					var item = db.Table<ActionMessage> ().ToList ().FirstOrDefault (x => x.EmployeeID == login.Ids.EmployeeId && x.RunId == login.Ids.RunId);
					if (item != null) {
						var events = db.Table<ActionEvent> ().ToList ();
						item.ActionEventList = events.Where (x => x.ActionMessageId == item.Id).ToList ();
						return item;
					}

					Insightful.Track ("GetItemLoginNullMessage");

					return null;
				});

			return result;
		}


		public static Task<bool> AddOrUpdate(ActionMessage item)
		{
			if (item == null)
				return Task.Run (() => false);

			var result = Task.Run (() =>
				{
					int affectedMessage = 0;
					{
						// An Id of 0 marks a row not yet stored.
						if (item.Id == 0) {
							affectedMessage = db.Insert (item);
						} else {
							affectedMessage = db.Update (item);
						}
					}

					if (item.ActionEventList != null)
					{
						var affectedEvents = 0;
						foreach (var x in item.ActionEventList)
						{
							if (x == null)
								continue;

							// Read after the message's insert or update, so each event points at
							// the message's current Id.
							x.ActionMessageId = item.Id;

							if (x.Id == 0)
							{
								try {
									affectedEvents = affectedEvents + db.Insert (x);
								}
								catch {
									Insightful.Track ("ActionMessageRepositorySQLAddOrUpdateInsertError");
								}
							}
							else 
							{
								try {
									affectedEvents = affectedEvents + db.Update (x);
								}
								catch {
									Insightful.Track ("ActionMessageRepositorySQLAddOrUpdateUpdateError");
								}
							}
						}

						// True only if exactly one message row changed and every event counted.
						// With three events and one failed update, affectedEvents is 2 and the
						// result is false even though the message was saved.
						return affectedMessage == 1 && item.ActionEventList.Count == affectedEvents;
					}

					return affectedMessage == 1;
				});

			return result;
		}


		public static Task<bool> ClearEvents(List<ActionEvent> events)
		{
			var result = Task.Run (() =>
				{
					{
						// Deletes one row per event Id, outside any transaction, and always
						// reports true.
						events.ForEach (x => db.Delete<ActionEvent> (x.Id));
					}
					return true;
				});

			return result;
		}
	}
}
