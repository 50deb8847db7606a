/*
 * Tests the background sync: timer ticks that store coordinates, detect GPS arrivals and poll the
 * dispatch server. It also checks how the app shows dispatch messages, schedule changes and
 * connection errors. Run102 unhooks the timer service, so each test raises ticks through Tick,
 * which waits for the handler to finish. The counter decides what a tick does: a coordinate every
 * 60 and a sync every 50. Server reads go through a lock on the server state and Rows reads the
 * app's SQLite tables, so a test can check both sides of a sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using galbevan.mobile3.android;
using galbevan.mobile3.shared;
using galbevan.mobile3.shared.tests;
using Xunit;
using DispatchServer = galbevan.mobile3.server.DispatchServer;

namespace galbevan.mobile3.tests
{
	/// <summary>J15 sync, J16 dispatch message, J17 schedule change, J18 error indicator, and the rules they rest on.</summary>
	public class SyncTests
	{
		/// <summary>
		/// The first stop of run 102 (service 2001); Run102 places the position relative to it.
		/// </summary>
		const double StopLat = 39.8261, StopLon = -89.6465;

		/// <summary>Schedule login to run 102 (first stop 2001) with a fix this far north of it; the test raises the
		/// ticks, so the timer service's own (and its location updates) are unhooked and what they queued is sent.</summary>
		static AppHost Run102(double north = 0.5)
		{
			var host = new AppHost();
			host.TodaysSchedule("102", "14", "mlopez", "route456");
			host.Device.Press("Prod");
			// 0.5 degrees north is about 55 km, far from the stop; tests pass smaller offsets to
			// come within range.
			host.Device.Gps(StopLat + north, StopLon);
			host.Device.Services.OfType<GoogleTimerService>().ToList().ForEach(s => s.UnHookTimer());
			// This one poll sends whatever was queued during login, so tests start from empty
			// queues.
			AppData.ScheduleVM.PollServer().Wait();
			return host;
		}

		/// <summary>One tick as the timer service raises it; returns once the app has handled it (the handler's last
		/// step stamps LastPollEndedAtTicks).</summary>
		static void Tick()
		{
			var before = PollServerUtility.LastPollEndedAtTicks;
			SharedTimerLogic.OnTick<object>(null);
			// Gives up after 5 seconds without failing, and the callers' asserts catch a handler
			// that never ended.
			SpinWait.SpinUntil(() => PollServerUtility.LastPollEndedAtTicks != before, 5000);
		}

		/// <summary>Ticks (at least one) until the counter meets the rule.</summary>
		static void TickUntil(Func<int, bool> rule)
		{
			// The do-while ticks at least once, so a rule the counter already meets still moves on
			// to its next match.
			do Tick(); while (!rule(PollServerUtility.TimerCounter));
		}

		/// <summary>A coordinate (every 60 ticks) then a sync (every 50) that carries it.</summary>
		static void Sync()
		{
			// Example: from counter 0 this ticks to 60, storing a coordinate, then on to 100,
			// which sends it.
			TickUntil(c => c % 60 == 0);
			TickUntil(c => c % 50 == 0);
		}

		static void Until(AppHost host, Func<bool> done)
		{
			// Up to 100 waits of 0.1 s, about 10 seconds.
			for (var i = 0; i < 100 && !done(); i++)
				host.Device.Wait(0.1);
			Assert.True(done());
		}

		static int Rows(string sql, params object[] args) => DbManager.Instance.Data.ExecuteScalar<int>(sql, args);

		/// <summary>GPS arrivals at 2001, stored and sent.</summary>
		static int GpsArrivals() =>
			Rows("select count(*) from ActionEvent where Type = ? and ServiceId = 2001", (int)ActionType.GPSArrive) + Server(s => s.Actions.Count(a => a.Type.ToString() == "GPSArrive"));

		static T Server<T>(Func<server.ServerState, T> read)
		{
			lock (DispatchServer.State)
				return read(DispatchServer.State);
		}

		/// <summary>
		/// Looks up run 4102 in the first client, where the tests post their dispatch messages.
		/// </summary>
		static server.Run Run4102(server.ServerState s) => s.Clients[0].Runs.First(r => r.RunId == 4102);

		[Fact]
		public void J15_SyncSendsGpsArrivalsAndStopsOnceTheStopHasOne()
		{
			using (var host = Run102(0.001))
			{
				// At the next multiple of 50 the queued GPS arrival for 2001 is sent, leaving no
				// stored actions.
				TickUntil(c => c % 50 == 0);
				Assert.True(Server(s => s.Actions.Any(a => a.Type.ToString() == "GPSArrive" && a.ServiceId == 2001)));
				Assert.Equal(0, Rows("select count(*) from ActionEvent"));
				Until(host, () => !string.IsNullOrEmpty(AppData.ScheduleVM.ScheduleCollection.First().GPSArriveDateTime));
				host.Device.Tap("showSchedule_btn");
				Assert.Contains("GPS Arrived", host.Device.Item("lstSchedules", 0));
				// Two more ticks add no arrival once the stop has one.
				var sent = GpsArrivals();
				Tick();
				Tick();
				Assert.Equal(sent, GpsArrivals());
			}
		}

		[Fact]
		public void J16_DispatchMessageArrivesAndIsAcknowledged()
		{
			using (var host = Run102())
			{
				// Posts a dispatch message for run 4102 through the test service.
				Assert.True(SharedTestHelpers.TestService.PostSendMessage(new SendMessageMessage { SVClientId = 7, RunId = 4102, MessageText = "Call dispatch please" }).Result.IsSuccess);
				Sync();
				// After the sync the notification dialog appears with an alert sound, and both its
				// Message Log button and the notification open the message log.
				Until(host, () => host.Device.Screen().Contains("dialog: \"Notification:\" \"Call dispatch please\""));
				Assert.Contains("  buttons: [Message Log] [Continue]", host.Device.Screen());
				Assert.Contains("sound: alert", host.Device.Log);
				Assert.Contains("0: Call dispatch please |", host.Device.Press("Message Log"));
				Assert.Contains("== MessageLogActivity", host.Device.Notification(0));

				// The next sync carries the acknowledgement back to the server.
				Sync();
				Until(host, () => Server(s => Run4102(s).Notices.Single().Acknowledged));
			}
		}

		[Fact]
		public void J17_UnscheduledTripArrivesAsDeletedChanges()
		{
			using (var host = Run102())
			{
				host.Device.Tap("showSchedule_btn");
				// Before any change, the differences menu reports none.
				Assert.Contains("\"No Data\" \"There are no schedule changes\"", host.Device.Menu("scheduleDiffMenu"));
				host.Device.Press("Okay");

				var test = SharedTestHelpers.TestService;
				var login = AppData.LoginVM.LoginObject;
				var unscheduled = test.GetUnscheduledTrips(new GetUnscheduledTripsMessage { SVClientId = 7 }).Result;
				var trip = AppData.ScheduleVM.ScheduleCollection.First(e => e.ServiceId == 2003);
				// Unschedules trip 2003 on the server; expected is the local schedule corrected
				// the same way, for comparison after the sync.
				unscheduled = SharedTestHelpers.UnscheduleTrips(test, login, unscheduled, new List<ScheduleEvent> { trip }, Assert.True);
				var expected = SharedTestHelpers.CorrectScheduled(new RunInfo { Events = AppData.ScheduleVM.ScheduleCollection.ToList() }, unscheduled);

				Sync();
				// The sync delivers the change as a dialog and a notification, and both of Evelyn
				// Hart's events are listed as deleted.
				Until(host, () => host.Device.Screen().Contains("\"The schedule has been updated\""));
				Assert.Contains("notification 0: Schedule Change: Your schedule has been changed", host.Device.Screen());
				var changes = host.Device.Press("View Changes");
				Assert.Contains("0: Deleted | 9:00 AM | Evelyn Hart", changes);
				Assert.Contains("1: Deleted | 9:40 AM | Evelyn Hart", changes);
				var schedule = host.Device.Item("lstScheduleChanges", 0);
				Assert.Contains("== ScheduleListActivity", schedule);
				Assert.DoesNotContain("Evelyn Hart", schedule);
				// The local schedule now matches the corrected copy, in order.
				Assert.Equal(expected.Events.Select(e => e.ServiceId), AppData.ScheduleVM.ScheduleCollection.Select(e => e.ServiceId));
			}
		}

		[Fact]
		public void J17_ChangesOpenedBeforeTheyArriveShowOnReturnFromTroubleshoot()
		{
			using (var host = Run102())
			{
				// Opening changes before a sync has delivered any shows only a syncing notice.
				MyNotification.BackgroundNotification(NotificationType.ScheduleChange, null);
				Assert.Contains("Data is syncing... Please wait.", host.Device.Notification(0));
				host.Device.Press("Okay");
				var test = SharedTestHelpers.TestService;
				var unscheduled = test.GetUnscheduledTrips(new GetUnscheduledTripsMessage { SVClientId = 7 }).Result;
				SharedTestHelpers.UnscheduleTrips(test, AppData.LoginVM.LoginObject, unscheduled, AppData.ScheduleVM.ScheduleCollection.Where(e => e.ServiceId == 2003).ToList(), Assert.True);
				Sync();
				Until(host, () => host.Device.Screen().Contains("\"The schedule has been updated\""));
				host.Device.Press("Okay");

				// With the server stopped the next sync fails and turns the bar red, and the error
				// menu then leads to troubleshoot.
				AppHost.StopServer();
				Sync();
				Until(host, () => host.Device.Screen().Contains("actionbar: red"));
				Assert.Contains("== TroubleshootActivity", host.Device.Menu("menu_item_error"));
				host.Device.Press("Okay");
				// Back from troubleshoot lands on the changes screen, which now shows the deletion
				// instead of the syncing notice.
				var changes = host.Device.Back();
				Assert.Contains("== ScheduleDifferencesActivity", changes);
				Assert.Contains("0: Deleted | 9:00 AM | Evelyn Hart", changes);
				Assert.DoesNotContain("Data is syncing", changes);
			}
		}

		[Fact]
		public void J18_FailedSyncTurnsBarRedOpensTroubleshootAndGoodSyncClears()
		{
			using (var host = Run102())
			{
				// A failed sync turns the bar red and adds an Error menu that opens troubleshoot
				// with the exception text and the auth token.
				AppHost.StopServer();
				Sync();
				Until(host, () => host.Device.Screen().Contains("actionbar: red"));
				Assert.Contains("menu: action_info \"Error\"", host.Device.Screen());
				var troubleshoot = host.Device.Menu("action_info");
				Assert.Contains("== TroubleshootActivity", troubleshoot);
				Assert.Contains("dialog: \"Error\" \"One or more errors occurred. (Connection refused", troubleshoot);
				Assert.Contains("[auth_token] TextView \"AuthToken: " + AppData.AuthToken, troubleshoot);
				host.Device.Press("Okay");
				host.Device.Menu("homemenu");
				// Other screens carry the disconnect indicator while the failure lasts.
				Assert.Contains("menu: homemenu \"Home\", menu_indicate_disconnect \"Error\"", host.Device.Tap("showMessages_btn"));

				// A fresh server is started at the same address and stopped in finally.
				var again = DispatchServer.Start(AppHost.BaseUrl);
				try
				{
					// The restarted server's sessions get the app's current token, mapped to
					// employee 502, so the next sync succeeds and the bar turns blue.
					Server(s => s.Sessions[AppData.AuthToken] = s.Clients[0].Employees.First(e => e.EmployeeId == 502));
					Sync();
					Until(host, () => host.Device.Screen().Contains("actionbar: blue"));
					Assert.DoesNotContain("menu_indicate_disconnect", host.Device.Screen());
				}
				finally
				{
					again.StopAsync().Wait();
				}
			}
		}

		[Fact]
		public void PollServer_BatchesOfFiveClearsSavedAndAcknowledgesTriggers()
		{
			using (var host = Run102())
			{
				// Seven actions and six coordinates are queued, and a dispatch message waits on
				// the server.
				for (var i = 0; i < 7; i++)
					Assert.True(ActionMessageRespositorySQL.SaveActionMessage(new ActionEvent { Type = ActionType.Arrive, ServiceId = 2001, MessageDateTime = DateTime.UtcNow.Ticks + i }).Result);
				for (var i = 0; i < 6; i++)
					Assert.True(CoordinateUtility.SaveCoordinateEvent().Result);
				SharedTestHelpers.TestService.PostSendMessage(new SendMessageMessage { SVClientId = 7, RunId = 4102, MessageText = "Hello" }).Wait();

				var (coordinates, actions) = Server(s => (s.Coordinates.Count, s.Actions.Count));
				var first = AppData.ScheduleVM.PollServer().Result;
				// Posts go in batches of at most five: actions as 5 then 2, then coordinates as 5
				// then 1.
				Assert.Equal("Saved 5 actions and 0 coordinates. Saved 2 actions and 0 coordinates. Saved 0 actions and 5 coordinates. Saved 0 actions and 1 coordinates.", first.serverResponse.Message);
				Assert.Equal(new[] { "Hello" }, first.DispatchMessages);
				Assert.Equal(coordinates + 6, Server(s => s.Coordinates.Count));
				Assert.Equal(0, Rows("select count(*) from CoordinateEvent"));
				var trigger = Server(s => Run4102(s).Notices.Single().TriggerId);
				// The only stored action left is the acknowledgement of the received message,
				// keyed by its trigger id, and the pending trigger list is emptied.
				Assert.Equal(1, Rows("select count(*) from ActionEvent"));
				Assert.Equal(1, Rows("select count(*) from ActionEvent where Type = ? and DriverMessage = ?", (int)ActionType.AckMessage, trigger.ToString()));
				Assert.Empty(BaseViewModel.MessageTriggerIds);

				// The next poll sends that acknowledgement.
				Assert.True(AppData.ScheduleVM.PollServer().Result.serverResponse.IsSuccess);
				Assert.True(Server(s => Run4102(s).Notices.Single().Acknowledged));
				Assert.Equal(0, Rows("select count(*) from ActionEvent"));

				// Nothing queued: no post is made, and no schedule comes back.
				var empty = AppData.ScheduleVM.PollServer().Result;
				Assert.True(empty.serverResponse.IsSuccess);
				Assert.Null(empty.Schedules);
				// Seven arrivals and one acknowledgement reached the server in all.
				Assert.Equal(actions + 8, Server(s => s.Actions.Count));
			}
		}

		[Fact]
		public void TimerTicks_CoordinateEverySixtySyncEveryFifty()
		{
			using (var host = Run102())
			{
				var sent = Server(s => s.Coordinates.Count);
				// Stops at a coordinate tick that is not also a sync tick, such as 60 or 120, so
				// the coordinate stays stored.
				TickUntil(c => c % 60 == 0 && c % 50 != 0);
				Assert.Equal(1, Rows("select count(*) from CoordinateEvent"));
				// Up to 49 past a multiple of 50 it is still stored and unsent. The next tick,
				// e.g. 99 to 100, sends it with the position's latitude.
				TickUntil(c => c % 50 == 49);
				Assert.Equal(1, Rows("select count(*) from CoordinateEvent"));
				Assert.Equal(sent, Server(s => s.Coordinates.Count));
				Tick();
				Assert.Equal(sent + 1, Server(s => s.Coordinates.Count));
				Assert.Equal(0, Rows("select count(*) from CoordinateEvent"));
				Assert.Equal(StopLat + 0.5, Server(s => s.Coordinates.Last().Coordinate.Latitude));
			}
		}

		[Fact]
		public void TimerTicks_GpsArrivalOnlyNearAStopWithoutOne()
		{
			using (var host = Run102(0.003))
			{
				// At 0.003 degrees north, about 330 m or 0.21 mi, the position is outside the
				// run's 0.1 mi and no arrival is made.
				Tick();
				Assert.Equal(0, GpsArrivals());
				// About 110 m (0.07 mi) away: inside the run's 0.1 mi.
				CoordinateUtility.CurrentPosition.Latitude = StopLat + 0.001;
				Tick();
				Assert.Equal(1, GpsArrivals());
				// Once the stop has a GPS arrival time, further ticks add none.
				AppData.ScheduleVM.ScheduleCollection.First().GPSArriveDateTime = DateTime.UtcNow.ToString();
				Tick();
				Tick();
				Assert.Equal(1, GpsArrivals());
			}
		}

		[Fact]
		public void CompareTripLists_AddedRemovedChanged()
		{
			Func<int, ScheduleEventType, string, ScheduleEvent> ev = (id, type, time) => new ScheduleEvent { ServiceId = id, EventType = type, EventName = "P" + id, SchTime = time, EstTime = time };
			// Service 2 changes time, 3 is new and 4 is gone, while 1 is unchanged and not
			// reported.
			var old = new List<ScheduleEvent> { ev(1, ScheduleEventType.PickUp, "8:00"), ev(2, ScheduleEventType.DropOff, "8:30"), ev(4, ScheduleEventType.PickUp, "9:00") };
			var updated = new List<ScheduleEvent> { ev(1, ScheduleEventType.PickUp, "8:00"), ev(2, ScheduleEventType.DropOff, "8:45"), ev(3, ScheduleEventType.PickUp, "10:00") };

			var diff = new ScheduleViewModel().CompareTripLists(old, updated);
			Assert.Equal(new[] { "Added 3", "Deleted 4", "Changed 2" }, diff.ToTripChangeTypeList().Select(t => t.ChangeType + " " + t.Trip.ServiceId));
			Assert.True(diff.IsValid());
			// A comparison with no differences is not valid.
			Assert.False(new ScheduleViewModel().CompareTripLists(old, old.ToList()).IsValid());
		}

		[Fact]
		public void GetDirString_EachCompassSector()
		{
			// A negative heading and exactly 22.5 give an empty string, while 10 and 350 both read
			// as N.
			var headings = new double[] { -1, 10, 350, 45, 90, 135, 180, 225, 270, 315, 22.5 };
			Assert.Equal(new[] { "", "N", "N", "NE", "E", "SE", "S", "SW", "W", "NW", "" }, headings.Select(PollServerUtility.GetDirString));
		}

		[Fact]
		public void ParseTimekeeping_LatestLogEntriesAndEndBreakAtTop()
		{
			using (new AppHost(false))
			{
				var shiftAt = new DateTime(2026, 1, 5, 7, 0, 0, DateTimeKind.Utc).Ticks;
				// The latest entries decide the state: BeginShift after FinishShift means on shift
				// and StartBreak means on break, with their ticks as the begin times.
				var log = new List<ActionEvent> {
					new ActionEvent { Type = ActionType.FinishShift, MessageDateTime = shiftAt - 1000 },
					new ActionEvent { Type = ActionType.BeginShift, MessageDateTime = shiftAt },
					new ActionEvent { Type = ActionType.StartBreak, MessageDateTime = shiftAt + 10 },
				};
				PollServerUtility.ParseTimekeeping(new RunInfo { ActionEventLog = log, Events = new List<ScheduleEvent>() });
				Assert.True(TimekeepingData.IsOnShift);
				Assert.True(TimekeepingData.IsOnBreak);
				Assert.Equal(shiftAt, TimekeepingData.ShiftBeganTime.Ticks);
				Assert.Equal(shiftAt + 10, TimekeepingData.BreakBeganTime.Ticks);

				var top = new List<ScheduleEvent> { new ScheduleEvent { EventType = ScheduleEventType.EndBreak } };
				// With FinishShift last the driver is off shift. An EndBreak at the top of the
				// schedule means on break, and the begin times come from the RunInfo fields.
				PollServerUtility.ParseTimekeeping(new RunInfo { ActionEventLog = log.Take(1).ToList(), Events = top, ShiftBeginTime = 77, BreakBeginTime = 88 });
				Assert.False(TimekeepingData.IsOnShift);
				Assert.True(TimekeepingData.IsOnBreak);
				Assert.Equal(77, TimekeepingData.ShiftBeganTime.Ticks);
				Assert.Equal(88, TimekeepingData.BreakBeganTime.Ticks);
			}
		}
	}
}
