/*
 * Exercises sign-in and schedule login end to end through AppHost and the in-process dispatch
 * server, then checks the login view-model and shared login views directly. Journeys read the
 * textual screen dump for dialogs and button states, and HasServices tells whether the run monitor
 * and timer services were started. Some tests change process-wide state, such as stored flags,
 * time-keeping status, the TZ variable or the service URL. They restore it in finally blocks so
 * later tests see the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using galbevan.mobile3.android;
using galbevan.mobile3.shared;
using Xunit;

namespace galbevan.mobile3.tests
{
	/// <summary>J2 sign in, J3 today's schedule, J4 inspection login, J5 future schedule, J6 resume, and their rules.</summary>
	public class SignInTests
	{
		/// <summary>
		/// True only when both the run monitor and the timer service are running.
		/// </summary>
		static bool HasServices(AppHost host) =>
			host.Device.Services.Any(s => s is MonitorRunService) && host.Device.Services.Any(s => s is GoogleTimerService);

		/// <summary>
		/// Counts the rows in a table whose name the test passes in.
		/// </summary>
		static int Rows(string table) => DbManager.Instance.Data.ExecuteScalar<int>("select count(*) from " + table);

		[Fact]
		public void J2_SignInStoresKeychainAndOpensScheduleLogin()
		{
			using (var host = new AppHost())
			{
				// A wrong password shows an error dialog that must be dismissed before the next
				// sign-in.
				Assert.Contains("\"Error\" \"The user name or password is incorrect.\"", host.SignIn("jsmith", "nope"));
				host.Device.Press("Okay");

				Assert.Contains("ScheduleLoginActivity", host.SignIn());
				// QueryKeychain returns a reader for the current activity, and calling it yields
				// the stored credentials.
				var keychain = LoginActivity.QueryKeychain(host.Device.CurrentActivity)();
				Assert.Equal("jsmith", keychain.Username);
				Assert.Equal("drive123", keychain.Password);
				// Signing in also sets the employee id and a non-empty auth token in AppData.
				Assert.Equal(501, AppData.EmployeeId);
				Assert.False(string.IsNullOrEmpty(AppData.AuthToken));
			}
		}

		[Fact]
		public void J3_TodaysScheduleOpensHomeAndStartsServices()
		{
			using (var host = new AppHost())
			{
				// An unknown run shows an error. After it is dismissed and Prod is answered, run
				// 101 opens home with driver, vehicle and run in its header and the services
				// started.
				Assert.Contains("\"Error\" \"Run 999 was not found.\"", host.TodaysSchedule("999"));
				host.Device.Press("Okay");
				host.Device.Press("Prod");

				host.Device.Type("run", "101");
				var home = host.Device.Tap("scheduleLogin_btn");
				Assert.Contains("HomeActivity", home);
				Assert.Contains("\"Driver: jsmith\"", home);
				Assert.Contains("\"Vehicle: 12\"", home);
				Assert.Contains("\"Run: 101\"", home);
				Assert.True(HasServices(host));
			}
		}

		[Fact]
		public void J4_InspectionLoginOpensInspectionStorePage()
		{
			// mlopez is offered only today's and future schedules, so the third spinner entry
			// (index 2) used below is jsmith's inspection login.
			using (var plain = new AppHost())
				Assert.Contains("options: TODAY'S SCHEDULE | FUTURE SCHEDULE\n", plain.SignIn("mlopez", "route456"));
			using (var host = new AppHost())
			{
				host.SignIn();
				// The inspection choice hides the run field. An unknown vehicle gives a server
				// error, and vehicle 14 sends the store intent.
				Assert.Contains("[run] EditText \"\" (hidden)", host.Device.Pick("loginSpinner", 2));
				host.Device.Type("vehicle", "99");
				Assert.Contains("\"Server Error\" \"Vehicle 99 was not found.\"", host.Device.Tap("scheduleLogin_btn"));
				host.Device.Press("Okay");

				host.Device.Type("vehicle", "14");
				host.Device.Tap("scheduleLogin_btn");
				Assert.Contains(host.Device.Log, l => l.StartsWith("intent: ") && l.Contains("market://details?id=galbevan.mobile3.medicheck"));
			}
		}

		[Fact]
		public void J5_FutureScheduleShowsThatDayInFutureMode()
		{
			using (var host = new AppHost())
			{
				host.SignIn();
				// Index 1 picks the future schedule.
				host.Device.Pick("loginSpinner", 1);
				host.Device.Type("run", "101");
				host.Device.Type("vehicle", "12");
				// Whatever the hour, one of these zones is late or early enough in its day for a
				// minimum counted from local time as if it were UTC to fall on another day.
				var localZone = Environment.GetEnvironmentVariable("TZ");
				foreach (var zone in new[] { "Etc/GMT-14", "Etc/GMT+12", "Etc/GMT+6" })
				{
					// On Unix, TZ selects the local zone, and ClearCachedData makes TimeZoneInfo
					// and DateTime read it again.
					Environment.SetEnvironmentVariable("TZ", zone);
					TimeZoneInfo.ClearCachedData();
					try
					{
						// In each zone the picker's minimum must be tomorrow's local date, and
						// Back closes the picker before the next zone.
						Assert.Contains("(min " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") + ")", host.Device.Tap("scheduleLogin_btn"));
						host.Device.Back();
					}
					finally
					{
						// The original zone is restored even when an assert fails, since the whole
						// process shares it.
						Environment.SetEnvironmentVariable("TZ", localZone);
						TimeZoneInfo.ClearCachedData();
					}
				}
				Assert.Contains("date picker:", host.Device.Tap("scheduleLogin_btn"));

				// Picking tomorrow opens home in future mode: messages and refresh login are
				// disabled, no services run, and the list shows that day's passengers.
				var home = host.Device.Date(DateTime.Today.AddDays(1));
				Assert.Contains("[showMessages_btn] Button \"MESSAGES\" (disabled)", home);
				Assert.Contains("[logout_login_btn] Button \"REFRESH LOGIN\" (disabled)", home);
				Assert.True(AppData.IsFutureSchedule);
				Assert.False(HasServices(host));
				var list = host.Device.Tap("showSchedule_btn");
				Assert.Contains("Jonah Price", list);
				Assert.DoesNotContain("Alice Morgan", list);

				// A restart resumes it as it opened: future mode, no services.
				AppData.LoginVM = null;
				Assert.Contains("[showMessages_btn] Button \"MESSAGES\" (disabled)", host.Start());
				Assert.False(HasServices(host));
			}
		}

		[Fact]
		public void J6_RestartResumesRecentScheduleLoginUntilLogout()
		{
			using (var host = new AppHost())
			{
				host.TodaysSchedule();
				// A new process: the login comes back from storage.
				AppData.LoginVM = null;
				// Start resumes the stored login to home, with the services running again.
				var again = host.Start();
				Assert.Contains("HomeActivity", again);
				Assert.Contains("\"Run: 101\"", again);
				Assert.True(HasServices(host));

				// Logout walks through its prompts in order: a confirm, a typed value saved, then
				// a signature. The app then returns to login, and a restart no longer resumes.
				host.Device.Tap("logout_btn");
				host.Device.Press("Okay");
				host.Device.Input("12345");
				host.Device.Press("Save");
				host.Device.Sign();
				host.Device.Menu("save");
				AppHost.Until(() => host.Device.CurrentActivity is LoginActivity);
				Assert.Contains("LoginActivity", host.Start());
			}
		}

		[Fact]
		public async Task LoginCommand_BlankFieldsAreMissingAndNeverSent()
		{
			using (var host = new AppHost())
			{
				var shown = new List<string>();
				var stored = false;
				// A password of only spaces counts as missing, as does the blank user name below,
				// and neither the store callback nor the server is reached.
				var vm = new LoginViewModel { UserName = "jsmith", Password = "   " };
				await vm.LoginCommand((u, p) => stored = true, (t, m) => shown.Add(m), b => { });
				vm.UserName = " ";
				vm.Password = "drive123";
				await vm.LoginCommand((u, p) => stored = true, (t, m) => shown.Add(m), b => { });

				Assert.Equal(new[] { "You are missing some fields.", "You are missing some fields." }, shown);
				Assert.False(stored);
				Assert.Null(vm.LoginObject);
				Assert.Empty(galbevan.mobile3.server.DispatchServer.State.Sessions);
			}
		}

		[Fact]
		public void ScheduleCommand_DropsLeadingEndBreakOnlyWhenNotOnBreak()
		{
			try
			{
				// Each pass uses a fresh host, dispatch has the driver on break both times, and
				// only the device's own flag differs.
				foreach (var onBreak in new[] { false, true })
					using (var host = new AppHost())
					{
						// Dispatch has the driver on a break; the device has it or never began it.
						var driver = galbevan.mobile3.server.DispatchServer.State.Clients.SelectMany(c => c.Employees).First(e => e.EmployeeId == 501);
						driver.IsOnBreak = true;
						driver.BreakBeginTime = DateTime.UtcNow.Ticks;
						TimekeepingData.IsOnBreak = onBreak;
						host.TodaysSchedule();
						// The leading EndBreak event survives only when the device also holds that
						// it is on break.
						Assert.Equal(onBreak, AppData.ScheduleVM.DriverSchedule.Events.Any(e => e.EventType == ScheduleEventType.EndBreak));
					}
			}
			finally
			{
				// The static break flag is cleared for later tests.
				TimekeepingData.IsOnBreak = false;
			}
		}

		[Fact]
		public async Task InitializeBaseSettings_ClearsThenSeedsTheThreeStores()
		{
			using (var host = new AppHost())
			{
				host.TodaysSchedule();
				// Reuses the ids from a real login so the seeded rows can be matched against them.
				var ids = AppData.LoginVM.LoginObject.Ids;
				var login = new LoginMessage
				{
					UserName = "jsmith", Password = "drive123", DeviceId = 77,
					Ids = new LoginIds { AuthToken = ids.AuthToken, EmployeeId = 501, RunId = ids.RunId, SVClientId = ids.SVClientId, VehicleId = ids.VehicleId },
					LoginSchedule = new ScheduleLogin { RunName = "101", VehicleName = "12" }
				};
				// The schedule login had already seeded the stores, so exactly one row each
				// afterwards shows they were cleared before seeding.
				Assert.True(await AppData.LoginVM.InitializeBaseSettings(login));

				Assert.Equal(1, Rows("LoginMessage"));
				Assert.Equal(77, (await LoginMessageRespositorySQL.GetById(501)).DeviceId);
				foreach (var table in new[] { "ActionMessage", "CoordinateMessage" })
				{
					Assert.Equal(1, Rows(table));
					// The seeded action and coordinate rows carry every login id and the new
					// DeviceId.
					Assert.Equal(1, DbManager.Instance.Data.ExecuteScalar<int>("select count(*) from " + table + " where EmployeeID = ? and RunId = ? and VehicleId = ? and SVClientId = ? and AuthToken = ? and DeviceId = 77",
						501, ids.RunId, ids.VehicleId, ids.SVClientId, ids.AuthToken));
				}
			}
		}

		[Fact]
		public void IsLoginExpired_OnlyASameDayScheduleLoginUnderThreeHoursHolds()
		{
			using (var host = new AppHost(start: false))
			{
				// With nothing stored a login is expired, and with both flags but no login time it
				// is still expired.
				Assert.True(SharedLoginViews.IsLoginExpired());
				AppData.SetStoredBool("IsLoggedIn", true);
				AppData.SetStoredBool("IsTodaysScheduleLoggedIn", true);
				Assert.True(SharedLoginViews.IsLoginExpired());

				// A minute-old today's-schedule login holds, while a non-today's login, one 3.5
				// hours old, and one stamped tomorrow do not.
				AppData.SetStoredDate("LastLoginTime", DateTime.Now.AddMinutes(-1));
				Assert.False(SharedLoginViews.IsLoginExpired());

				AppData.SetStoredBool("IsTodaysScheduleLoggedIn", false);
				Assert.True(SharedLoginViews.IsLoginExpired());
				AppData.SetStoredBool("IsTodaysScheduleLoggedIn", true);

				AppData.SetStoredDate("LastLoginTime", DateTime.Now.AddHours(-3.5));
				Assert.True(SharedLoginViews.IsLoginExpired());
				AppData.SetStoredDate("LastLoginTime", DateTime.Now.AddDays(1));
				Assert.True(SharedLoginViews.IsLoginExpired());
			}
		}

		[Fact]
		public void ApproveDate_OnlyAFutureDayWhenConnected()
		{
			var shown = new List<string>();
			var asked = false;
			Action<LoginViewModel, Action<bool>> driverSchedule = (v, l) => asked = true;
			// Today, no date, and tomorrow while offline are each refused with a dialog, and the
			// schedule request is never made.
			SharedCalendarView.ApproveDate(false, b => { }, null, driverSchedule, DateTime.Today, () => true, (t, m) => shown.Add(t + ": " + m));
			SharedCalendarView.ApproveDate(false, b => { }, null, driverSchedule, null, () => true, (t, m) => shown.Add(t + ": " + m));
			SharedCalendarView.ApproveDate(false, b => { }, null, driverSchedule, DateTime.Today.AddDays(1), () => false, (t, m) => shown.Add(t + ": " + m));

			Assert.Equal(new[] { "Sorry: You must select a future day.", "Sorry: You must select a future day.",
				AppContent.notConnectedTitle + ": " + AppContent.notConnectedMessage }, shown);
			Assert.False(asked);
		}

		[Fact]
		public void VersionText_SuffixNamesTheEndpoint()
		{
			// The service URL is static, so it is saved here and restored in finally.
			var url = GulpReplaced.BaseServiceUrl;
			try
			{
				GulpReplaced.BaseServiceUrl = GulpReplaced.DEV_ENDPOINT;
				// The DEV and TEST endpoints append their name to the version, and PROD shows the
				// bare version.
				Assert.Equal("5.0.10a DEV", SharedLoginViews.VersionText());
				GulpReplaced.BaseServiceUrl = GulpReplaced.TEST_ENDPOINT;
				Assert.Equal("5.0.10a TEST", SharedLoginViews.VersionText());
				GulpReplaced.BaseServiceUrl = GulpReplaced.PROD_ENDPOINT;
				Assert.Equal("5.0.10a", SharedLoginViews.VersionText());
			}
			finally
			{
				GulpReplaced.BaseServiceUrl = url;
			}
		}
	}
}
