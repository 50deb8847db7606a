/*
 * Drives the app's end-of-session flows through a simulated device against an in-process dispatch
 * server, then checks both sides. It looks at the server's logoffs and per-employee session
 * counts, and at the device's running services, local database and static AppData. The full logout
 * tests go through the shared Logout helper, which walks the confirm, odometer and signature
 * dialogs. The last two tests call the shared view logic directly, with lambdas standing in for
 * dialogs, so that warning titles and odometer validation can be checked without a device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using galbevan.mobile3.shared;
using Xunit;
using static galbevan.mobile3.tests.AppHost;
using Srv = galbevan.mobile3.server;

namespace galbevan.mobile3.tests
{
	public class EndingTests
	{
		/// <summary>
		/// Read from DispatchServer on every access rather than cached, so each assertion sees the
		/// state held at that moment.
		/// </summary>
		static Srv.ServerState Server => Srv.DispatchServer.State;

		/// <summary>
		/// Counts open server sessions for one employee: 0 after a logout means every session was
		/// closed, and 1 after a refresh means exactly one new sign-in.
		/// </summary>
		static int Sessions(int employeeId) => Server.Sessions.Values.Count(e => e.EmployeeId == employeeId);

		/// <summary>Logout through its dialogs: confirm, odometer, signature.</summary>
		static string Logout(AppHost host, string warning)
		{
			// The confirm dialog's title is the warning chosen from schedule and shift state (see
			// LogoutWarningsFollowScheduleAndShiftState); only its body is fixed.
			Assert.Contains("dialog: \"" + warning + "\" \"Are you sure you want to log off?\"", host.Device.Tap("logout_btn"));
			Assert.Contains("Enter odometer reading", host.Device.Press("Okay"));
			host.Device.Input("5000");
			// Saving the odometer reading opens the signature screen.
			Assert.Contains("SignatureActivity", host.Device.Press("Save"));
			host.Device.Sign();
			// Returns the screen after the signature is saved; the sign-out that follows runs on
			// its own, so callers wait for its effects with Until.
			return host.Device.Menu("save");
		}

		[Fact]
		public void J19_LogoutSyncsEndsTokenStopsServicesAndShowsLogin()
		{
			using (var host = new AppHost())
			{
				host.TodaysSchedule("102", "14", "mlopez", "route456");
				host.Device.Gps(39.9, -89.5);
				host.Device.Tap("showSchedule_btn");
				host.Device.Item("lstSchedules", 0);
				// Opening event 14 and pressing Override leaves the driver on the home menu
				// without arriving at the stop for service 2001.
				host.Device.Item("EventDetailList", 14);
				host.Device.Press("Override");
				host.Device.Menu("homemenu");
				var stop = Server.Clients[0].Trips.SelectMany(t => t.Stops).First(s => s.ServiceId == 2001);
				Assert.Null(stop.ArriveDateTime);

				Logout(host, "Ending Session");

				// Until comes from AppHost through the static using and polls until the condition
				// holds.
				Until(() => host.Device.CurrentActivity is android.LoginActivity);
				// The username field is prefilled with the driver who just logged out.
				Assert.Contains("[username] EditText \"mlopez\"", host.Device.Screen());
				// The stop object belongs to the server, so a non-null arrival time shows that
				// logout synced the pending stop data before ending the session.
				Assert.NotNull(stop.ArriveDateTime);
				Assert.Single(Server.Logoffs);
				Assert.Equal(0, Sessions(502));
				Assert.Empty(host.Device.Services);
				// After a successful sign-out, no queued action events remain locally.
				Assert.Equal(0, DbManager.Instance.Data.Table<ActionEvent>().Count());
			}
		}

		[Fact]
		public void J19_LogoutFromFutureScheduleGoesStraightToServer()
		{
			using (var host = new AppHost())
			{
				host.SignIn();
				host.Device.Pick("loginSpinner", 1);
				host.Device.Type("run", "101");
				host.Device.Type("vehicle", "12");
				host.Device.Tap("scheduleLogin_btn");
				// Picking tomorrow's date is what makes the schedule a future one.
				host.Device.Date(DateTime.Today.AddDays(1));
				Assert.True(AppData.IsFutureSchedule);

				// For a future schedule, confirming is enough: no odometer or signature is asked
				// for before the server logoff.
				host.Device.Tap("logout_btn");
				host.Device.Press("Okay");

				Until(() => host.Device.CurrentActivity is android.LoginActivity);
				Assert.Single(Server.Logoffs);
				Assert.False(AppData.IsFutureSchedule);
			}
		}

		[Fact]
		public void J19_ServerStoppedKeepsEverythingForRetry()
		{
			using (var host = new AppHost())
			{
				host.TodaysSchedule("102", "14", "mlopez", "route456");
				// The server is down before logout starts, so the sign-out request fails after the
				// signature is already captured.
				AppHost.StopServer();

				Logout(host, "Ending Session");
				Until(() => host.Device.Screen().Contains("Please retry to sign out."));

				// Nothing is cleared on failure: login, schedule, the queued driver signature, the
				// stored login message and the running services all stay, so a retry has
				// everything it needs.
				Assert.NotNull(AppData.LoginVM);
				Assert.Equal("102", AppData.ScheduleVM.DriverSchedule.RunName);
				Assert.Equal(1, DbManager.Instance.Data.Table<ActionEvent>().Count(a => a.Type == ActionType.DriverSignature));
				Assert.NotNull(LoginMessageRespositorySQL.GetById(AppData.EmployeeId).Result);
				Assert.NotEmpty(host.Device.Services);
			}
		}

		[Fact]
		public void J20_RefreshLoginLogsOutAndBackInToSameRun()
		{
			using (var host = new AppHost())
			{
				host.TodaysSchedule();
				// Kept so the wait below can prove that a new token was issued.
				var token = AppData.AuthToken;

				// A first try without network fails; the retry signs in once.
				host.Device.Network(false);
				host.Device.Tap("logout_login_btn");
				host.Device.Press("Okay");
				Until(() => host.Device.Screen().Contains("Please retry to sign out."));
				host.Device.Press("Okay");
				host.Device.Network(true);
				// The current HomeActivity instance is remembered so the wait can tell a freshly
				// opened home screen from the old one.
				var home = host.Device.CurrentActivity;
				Assert.Contains("dialog: \"Refreshing Login\"", host.Device.Tap("logout_login_btn"));
				host.Device.Press("Okay");

				Until(() => host.Device.CurrentActivity is android.HomeActivity && host.Device.CurrentActivity != home && AppData.AuthToken != null && AppData.AuthToken != token);
				var screen = host.Device.Screen();
				Assert.Contains("Run: 101", screen);
				Assert.Contains("Vehicle: 12", screen);
				// Only one logoff reaches the server because the offline attempt never got
				// through.
				Assert.Single(Server.Logoffs);
				// The refresh signs employee 501 back in exactly once, onto the same run, vehicle
				// and schedule.
				Assert.Equal(1, Sessions(501));
				Assert.Contains(AppData.ScheduleVM.ScheduleCollection, e => e.ServiceId == 1001);
				Assert.NotEmpty(host.Device.Services);

				// The chain's handlers are gone: posting its first step logs in no one.
				MessageBus.Default.Post("BeforeLogIn");
				// Short wait that would give any leftover handler time to create a second session.
				host.Device.Wait(0.3);
				Assert.Equal(1, Sessions(501));
			}
		}

		[Fact]
		public void J20_WithoutStoredScheduleLoginShowsMissingRequirements()
		{
			using (var host = new AppHost())
			{
				host.TodaysSchedule();
				// Removing the stored schedule login takes away what refresh needs to sign back in
				// to the same run.
				DbManager.Instance.Data.DeleteAll<ScheduleLogin>();

				host.Device.Tap("logout_login_btn");
				host.Device.Press("Okay");

				Until(() => host.Device.Screen().Contains("Error: Missing Requirements for Refresh Login"));
				Assert.Contains("LoginActivity", host.Device.Press("Proceed"));
			}
		}

		[Fact]
		public void LogoutWarningsFollowScheduleAndShiftState()
		{
			// The app is not started; only static shared state and logic are exercised.
			using (var host = new AppHost(start: false))
			{
				// Sets the time-keeping setting, shift and break flags and schedule events, then
				// returns the title the logout dialog callback receives.
				string Title(SharedSignatureViews.CallSite site, bool timekeeping, bool onShift, bool onBreak, params ScheduleEventType[] events)
				{
					TimekeepingData.Settings = new List<Setting> { new Setting { Type = "AllowTimeKeeping", Value = timekeeping.ToString() } };
					TimekeepingData.IsOnShift = onShift;
					TimekeepingData.IsOnBreak = onBreak;
					AppData.ScheduleVM = new ScheduleViewModel { ScheduleCollection = events.Select(t => new ScheduleEvent { EventType = t }).ToList() };
					string shown = null;
					SharedSignatureViews.Logout(site, (title, body, okay, cancel) => shown = title);
					return shown;
				}
				var logout = SharedSignatureViews.CallSite.Logout;
				var pickUp = ScheduleEventType.PickUp;
				var finish = ScheduleEventType.FinishShift;
				var begin = ScheduleEventType.BeginShift;

				// Traced cases: refresh login ignores the state; a finish event alone while on
				// shift gives Shift Not Finished; pickups left give Schedule Not Finished; on
				// shift gives On Shift; off shift but on break gives On Break; otherwise Ending
				// Session.
				Assert.Equal("Refreshing Login", Title(SharedSignatureViews.CallSite.RefreshLogin, false, true, false, pickUp, finish));
				Assert.Equal("Shift Not Finished", Title(logout, true, true, false, finish));
				Assert.Equal("Schedule Not Finished", Title(logout, true, true, false, pickUp, pickUp, finish));
				Assert.Equal("On Shift", Title(logout, true, true, true, pickUp, finish));
				Assert.Equal("On Break", Title(logout, true, false, true, begin, pickUp, finish));
				Assert.Equal("Ending Session", Title(logout, true, false, false, begin, pickUp, finish));
				// Statics are reset so later tests do not inherit this schedule or these settings.
				TimekeepingData.Settings = null;
				AppData.ScheduleVM = null;
			}
		}

		[Fact]
		public void LogoutOdometerGoesOnOnlyWithANumber()
		{
			var messages = new List<string>();
			int next = 0;
			// The first callback records each message title and the second counts how many times
			// input was accepted.
			Action<string> enter = s => SharedHomeView.OnLogoutOdometer(s, (title, body) => messages.Add(title), () => next++);

			// Empty input neither shows a message nor goes on.
			enter("");
			Assert.Empty(messages);
			Assert.Equal(0, next);
			// Input with letters shows Invalid Number and does not go on; only all-digit input
			// such as 48213 does.
			enter("12a");
			Assert.Equal(new[] { "Invalid Number" }, messages);
			Assert.Equal(0, next);
			enter("48213");
			Assert.Equal(1, next);
		}
	}
}
