/*
 * Runs the app's periodic background work off message-bus ticks. RegisterPollingUtility subscribes
 * to the "MessageBusPollServer" event and posts each tick to Context, where HandleTimerTick counts
 * ticks. On each tick it may record a GPS arrival for the top pick-up or drop-off, and it saves a
 * coordinate event every 60th tick. Every 50th tick it polls the server, queues dispatch messages
 * and merges the returned schedule. ParseTimekeeping derives shift and break state and start times
 * from a RunInfo's action log, and GetDirString turns degrees into compass labels. State is shared
 * through static TimekeepingData and AppData.ScheduleVM.
 */
using System;
using System.ComponentModel;
using System.Threading;
using DSoft.Messaging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Science.Robie;

namespace galbevan.mobile3.shared
{
	public static class PollServerUtility
	{
		// consts
		const int _dirNFrom = 338;
		const int _dirNTo = 360;
		/// <summary>
		/// North straddles the 0/360 wrap, so it needs this second range, 0–22, alongside 338–360.
		/// </summary>
		const int _dirNFrom1 = 0;
		const int _dirNTo1 = 22;
		const int _dirNEFrom = 23;
		const int _dirNETo = 67;
		const int _dirEFrom = 68;
		const int _dirETo = 112;
		const int _dirSEFrom = 113;
		const int _dirSETo = 157;
		const int _dirSFrom = 158;
		const int _dirSTo = 202;
		const int _dirSWFrom = 203;
		const int _dirSWTo = 247;
		const int _dirWFrom = 248;
		const int _dirWTo = 292;
		const int _dirNWFrom = 293;
		const int _dirNWTo = 337;

		/// <summary>
		/// Filled lazily from AsyncOperationManager.SynchronizationContext the first time Context
		/// is read, unless a value was set first.
		/// </summary>
		static  SynchronizationContext _context;
		// Public
		public static Action<NotificationType, string> BackgroundNotification;

		/// <summary>
		/// Zero means unset; the LastPollEndedAtTicks getter replaces it with the current UTC ticks
		/// on first read.
		/// </summary>
		static long _lastPollEndedAtTicks = 0;
        
		public static ObservableCollection<ActionEvent> ParseTimekeeping(RunInfo schedule)
		{
			// Set shift tracking time.
			var sortedShiftLogItems = schedule.ActionEventLog.Where (ev => ev.Type == ActionType.BeginShift || ev.Type == ActionType.FinishShift).OrderByDescending(ev => ev.MessageDateTime);
			// The sequence is sorted newest first, so this is the most recent shift entry; with no
			// shift entries it is null and the driver counts as off shift.
			var latestShiftLog = sortedShiftLogItems.FirstOrDefault ();
			TimekeepingData.IsOnShift = latestShiftLog != null && latestShiftLog.Type == ActionType.BeginShift;
			// A disagreement with the server's flag is only reported; the value derived from the
			// log is kept.
			if (TimekeepingData.IsOnShift != schedule.IsOnShift) {
				Insightful.Report (new Exception ("TimekeepingData.IsOnShift != schedule.IsOnShift"));
			}
			if (latestShiftLog != null && latestShiftLog.Type == ActionType.BeginShift) {
				TimekeepingData.ShiftBeganTime = new DateTime (latestShiftLog.MessageDateTime, DateTimeKind.Utc);
			} else {
				// When not on shift by the log, the start time falls back to the schedule's
				// ShiftBeginTime ticks, read as UTC.
				TimekeepingData.ShiftBeganTime = new DateTime (schedule.ShiftBeginTime, DateTimeKind.Utc);
			}

			// Set break tracking time and state.
			var topScheduleItem = schedule.Events.FirstOrDefault ();
			var sortedBreakLogItems = schedule.ActionEventLog.Where (ev => ev.Type == ActionType.StartBreak || ev.Type == ActionType.EndBreak).OrderByDescending(ev => ev.MessageDateTime);
			var latestBreakLog = sortedBreakLogItems.FirstOrDefault ();
			// Either condition is enough: a pending EndBreak at the top of the schedule, or a
			// StartBreak as the newest break entry. For example, a log ending in EndBreak with an
			// EndBreak item still on top still yields on break.
			TimekeepingData.IsOnBreak = (topScheduleItem != null && topScheduleItem.EventType == ScheduleEventType.EndBreak) || (latestBreakLog != null && latestBreakLog.Type == ActionType.StartBreak);

			if (TimekeepingData.IsOnBreak != schedule.IsOnBreak) {
				Insightful.Report (new Exception ("TimekeepingData.IsOnBreak != schedule.IsOnBreak"));
			}

			// Checked only for a current schedule; the top-item rule does not apply when
			// AppData.IsFutureSchedule is set.
			if (!AppData.IsFutureSchedule && TimekeepingData.IsOnBreak && topScheduleItem != null && topScheduleItem.EventType != ScheduleEventType.EndBreak) {
				Insightful.Report(new Exception("TimekeepingData.IsOnBreak && topScheduleItem.EventType != ScheduleEventType.EndBreak"));
			}
			if (TimekeepingData.IsOnBreak && latestBreakLog != null && latestBreakLog.Type != ActionType.StartBreak) {
				Insightful.Report(new Exception("TimekeepingData.IsOnBreak && latestBreakLog.Type != ActionType.StartBreak"));
			}
				
			if (latestBreakLog != null && latestBreakLog.Type == ActionType.StartBreak) {
				TimekeepingData.BreakBeganTime = new DateTime (latestBreakLog.MessageDateTime, DateTimeKind.Utc);
			} else {
				TimekeepingData.BreakBeganTime = new DateTime (schedule.BreakBeginTime, DateTimeKind.Utc);
			}

			// Returns the whole log, not only shift and break entries.
			return schedule.ActionEventLog.ToObservable ();
		}

		/// <summary>
		/// Incremented once per handled tick, and reset to 0 by HandleTimerTick just before
		/// int.MaxValue.
		/// </summary>
		public static int TimerCounter { get; private set; }

		public static long LastPollEndedAtTicks  {
			get {
				if (_lastPollEndedAtTicks == 0) {
					_lastPollEndedAtTicks = DateTime.UtcNow.Ticks;
				}
				return _lastPollEndedAtTicks;
			}
			set { _lastPollEndedAtTicks = value; }
		}

		public static SynchronizationContext Context {
			get {
				if (_context == null) {
					_context = AsyncOperationManager.SynchronizationContext;
				}
				return _context;
			}
			set {
				_context = value;
			}
		}

		public static void RegisterPollingUtility()
		{
			var listener = new MessageBusEventHandler () {
				EventId = "MessageBusPollServer",
				EventAction = (s, a) => {
					try {
						// HandleTimerTick's task is not awaited, so this catch only covers Post
						// itself; errors inside the tick are caught by HandleTimerTick's own try.
						Context.Post (e => {
							HandleTimerTick (a);
						},a);
					} catch (System.Exception ex) {
						Insightful.Report (ex);
					}
				}
			};
			MessageBus.Default.Clear("MessageBusPollServer");
			MessageBus.Default.Register (listener);
		}

		/// <summary>
		/// Uses inclusive integer bounds: -1 gives an empty string, 45 gives "NE", and 350 or 10
		/// give "N". Values no range covers, such as 400 or 22.5, also give an empty string.
		/// </summary>
		public static string GetDirString(double _dir)
		{
			if (_dir == -1) {
				return "";
			}
			else if ((_dir >= _dirNFrom && _dir <= _dirNTo) || (_dir >= _dirNFrom1 && _dir <= _dirNTo1)) {
				return "N";
			}
			else if (_dir >= _dirNEFrom && _dir <= _dirNETo) {
				return "NE";
			}
			else if (_dir >= _dirEFrom && _dir <= _dirETo) {
				return "E";
			}
			else if (_dir >= _dirSEFrom && _dir <= _dirSETo) {
				return "SE";
			}
			else if (_dir >= _dirSFrom && _dir <= _dirSTo) {
				return "S";
			}
			else if (_dir >= _dirSWFrom && _dir <= _dirSWTo) {
				return "SW";
			}
			else if (_dir >= _dirWFrom && _dir <= _dirWTo) {
				return "W";
			}
			else if (_dir >= _dirNWFrom && _dir <= _dirNWTo) {
				return "NW";
			}
			return "";
		}

		/// <summary>
		/// Returns false when GPS is not valid or when any step throws; the exception is reported
		/// rather than passed on.
		/// </summary>
		static bool IsValidProximityManually(ScheduleEvent evnt)
		{
			try
			{
				if(!AppData.ScheduleVM.GPSIsValid())
				{
					return false;
				}

				var distanceInMiles = ScheduleViewModel.MilesTo(evnt);

				return AppData.ScheduleVM.GetProximityValidatiy(distanceInMiles);
			}
			catch(Exception ex)
			{
				Insightful.Report(ex);
			}
			return false;
		}

		static async Task HandleTimerTick(DSoft.Messaging.MessageBusEvent messageBusEvent)
		{
			try {
				TimerCounter += 1;

				// Wrapping early keeps the increment from overflowing. The reset leaves the
				// counter at 0, so that tick counts as both a 60th and a 50th tick.
				if(TimerCounter >= int.MaxValue-1) {
					TimerCounter = 0;
				}

				// The two cadences are independent; at tick 300 both the coordinate save and the
				// server poll run.
				var isEveryMinute = TimerCounter % 60 == 0;
				var isFiftySec = TimerCounter % 50 == 0;

				if (isEveryMinute) {
					await CoordinateUtility.SaveCoordinateEvent();
				}

				AppData.ScheduleVM.GpsArrived = true;

				if (AppData.ScheduleVM.ScheduleCollection != null) {
					var scheduleEvnt = AppData.ScheduleVM.ScheduleCollection.FirstOrDefault();
					if(scheduleEvnt != null) {
						if(scheduleEvnt.EventType == ScheduleEventType.DropOff || scheduleEvnt.EventType == ScheduleEventType.PickUp) {
							// Only a top pick-up or drop-off with no GPSArriveDateTime is checked
							// for proximity.
							if(string.IsNullOrEmpty(scheduleEvnt.GPSArriveDateTime)) {
								if(IsValidProximityManually(scheduleEvnt)) {
									// The arrival uses odometer 0 and the current coordinates, and
									// is saved through ActionMessageRespositorySQL.
									var action = new ActionEvent { 
										Type = ActionType.GPSArrive,
										MessageDateTime = DateTime.UtcNow.Ticks,
										ServiceId = scheduleEvnt.ServiceId,
										Odometer = 0
									};

									ScheduleViewModel.PopulateActionEventCoordinates(action);
									await ActionMessageRespositorySQL.SaveActionMessage(action);
								}
							}
						}
					}
				}

				if (isFiftySec) {
					// A null result skips both the dispatch-message and the schedule handling
					// below.
					var messages = await AppData.ScheduleVM.PollServer ();

					if(messages != null) {
						if(messages.DispatchMessages != null && messages.DispatchMessages.Any()) {
							messages.DispatchMessages.ForEach (msg => {
								AppData.ScheduleVM.MessageQueue.Add (new DispatchMessage () {
									WasOutgoingMessage = false,
									Message = msg,
									ReceiveTime = DateTime.Now
								});
							});

							// ViewEventHandler in TimekeepingViewModel reacts to a PropertyChanged
							// named "NotificationMessage".
							AppData.ScheduleVM.NotificationMessage = messages.DispatchMessages.FirstOrDefault ();
							if (BackgroundNotification == null) {
								Insightful.Track("BackgroundNotificationNull");
							} else if (AppData.ScheduleVM.NotificationMessage == null) {
								Insightful.Track("NotificationMessageNull");
							} else {
								// Raises one background notification per incoming message, not one
								// per poll.
								messages.DispatchMessages.ForEach(message => BackgroundNotification (NotificationType.IncomingMessage, message));
							}
						}
					}

						if (messages != null && messages.Schedules != null) {
							var updatedList = messages.Schedules;

							if (updatedList != null) {
								var updatedFirstEvent = updatedList.FirstOrDefault();
								// Drops the server's first item when it contradicts local break
								// state. For example, when not on break locally and the server's
								// top item is EndBreak, that item is skipped.
								var isPauseOff = !TimekeepingData.IsOnBreak && updatedFirstEvent != null && updatedFirstEvent.EventType == ScheduleEventType.EndBreak;
								var isPauseOn = TimekeepingData.IsOnBreak && updatedFirstEvent != null && updatedFirstEvent.EventType == ScheduleEventType.StartBreak;
								if (isPauseOff || isPauseOn) {
									updatedList = updatedList.Skip(1).ToList();
								}

								if (AppData.ScheduleVM.ScheduleCollection != null) {
									// Pulls any local Begin Shift item off the front and any
									// Finish Shift item off the end of the silent list. Both are
									// re-attached around the server list at the final assignment,
									// so the shift items inserted by addActionType survive a poll.
									Func<List<ScheduleEvent>> getFirstShiftEvent = () => {
										var firstEvent = AppData.ScheduleVM._ScheduleCollectionSilent.FirstOrDefault();
										if (firstEvent != null && firstEvent.EventType == ScheduleEventType.BeginShift) {
											List<ScheduleEvent> eventList = new List<ScheduleEvent>();
											eventList.Add(firstEvent);
											return eventList;
										}
										return new List<ScheduleEvent>();
									};
									Func<List<ScheduleEvent>> getLastShiftEvent = () =>  {
										var lastEvent = AppData.ScheduleVM._ScheduleCollectionSilent.LastOrDefault();
										if (lastEvent != null && lastEvent.EventType == ScheduleEventType.FinishShift) {
											List<ScheduleEvent> eventList = new List<ScheduleEvent>();
											eventList.Add(lastEvent);
											return eventList;
										}
										return new List<ScheduleEvent>();
									};

									var firstShiftEvent = getFirstShiftEvent();
									var lastShiftEvent = getLastShiftEvent();
									AppData.ScheduleVM._ScheduleCollectionSilent = firstShiftEvent.Any() ? AppData.ScheduleVM._ScheduleCollectionSilent.Skip(1).ToList() : AppData.ScheduleVM._ScheduleCollectionSilent;
									AppData.ScheduleVM._ScheduleCollectionSilent = lastShiftEvent.Any() ? AppData.ScheduleVM._ScheduleCollectionSilent.Take(AppData.ScheduleVM._ScheduleCollectionSilent.Count() - 1).ToList() : AppData.ScheduleVM._ScheduleCollectionSilent;

									var difference = AppData.ScheduleVM.CompareTripLists (AppData.ScheduleVM.ScheduleCollection.ToList (), updatedList);
									if (difference.ToTripChangeTypeList ().Any()) {
										// When the first added and first removed items are both
										// EndBreak, they are treated as the same break and dropped
										// from both lists. Such a tick raises no schedule-change
										// notification, even if other changes remain.
										var didPop = difference.Added.FirstOrDefault() != null && difference.Removed.FirstOrDefault () != null
											&& difference.Added.First ().EventType == ScheduleEventType.EndBreak && difference.Added.First ().EventType == difference.Removed.First ().EventType;
										if (didPop) {
											difference.Added = difference.Added.Skip (1).ToList ();
											difference.Removed = difference.Removed.Skip (1).ToList ();
										}
										// ScheduleDifference is stored only when a background
										// notification can be raised.
										if (difference.ToTripChangeTypeList ().Any () && BackgroundNotification != null && !didPop) {
											BackgroundNotification(NotificationType.ScheduleChange, null);
											AppData.ScheduleVM.ScheduleDifference = difference;
										}
									}

									// The new collection is the kept Begin Shift item, then the
									// server list, then the kept Finish Shift item.
									new Platform().Invoke(() => {
										AppData.ScheduleVM.ScheduleCollection = firstShiftEvent.Concat(updatedList).Concat(lastShiftEvent).ToList();
									});
								} else {
									Insightful.Track("NullScheduleCollectionNotificationEvent");
								}
							}
						}
				}
					// Runs after every tick that finishes without throwing, not only after polling
					// ticks.
					LastPollEndedAtTicks = DateTime.UtcNow.Ticks;
			} catch (Exception ex) {
				Insightful.Report (ex);
			}
		}
	}
}
