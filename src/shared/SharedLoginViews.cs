/*
 * Drives login, schedule loading and the refresh-login chain. LogOutLogIn registers handlers for
 * three MessageBus events and then logs out. The BeforeLogIn handler runs Login with the stored
 * credentials, and Login posts BeforeTodaysSchedule once its login command completes. That handler
 * loads today's schedule for the stored run and vehicle, or clears the chain and sends the driver
 * to the login screen. BeforeFinishRefresh removes all three handlers through ClearRefreshChain,
 * and login state lives in stored flags that IsLoginExpired reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DSoft.Messaging;

namespace galbevan.mobile3.shared
{
	public static class SharedLoginViews
	{
		public static async Task LogOutLogIn(Action<string, string> putKeychain,
		                                     Action<bool> isLoading,
		                                     Action<LoginViewModel, Action<bool>> driverSchedule,
		                                     Action<string, string> redirectToLoginScreen,
		                                     Action<bool> logout,
		                                     Action<string, string> showMessage2,
		                                     LoginViewModel loginVM)
		{
			// The stored login may be null; the BeforeTodaysSchedule handler then ends the chain.
			var login = await LoginMessageRespositorySQL.GetById(AppData.EmployeeId);

			MessageBus.Default.Register(
				new MessageBusEventHandler
				{
					EventId = "BeforeLogIn",
					EventAction = (se, sa) =>
					{
						// Login calls the credential callback before its login command, so the
						// stored user name and password are in place when the command runs.
						Login(putKeychain,
			                  isLoading,
			                  loginVM,
			                  () =>
			                  {
				                  loginVM.UserName = login?.UserName;
				                  loginVM.Password = login?.Password;
			                  },
			                  showMessage2);
					}
				});

			MessageBus.Default.Register(
				new MessageBusEventHandler {
					EventId = "BeforeTodaysSchedule",
					EventAction = (se, sa) =>
					{
						// A null login and a null schedule are tracked separately before sharing
						// one failure path.
						if (login == null)
						{
							Insightful.Track("BeforeTodaysScheduleLoginNull");
						}
						else if (login.LoginSchedule == null)
						{
							Insightful.Track("BeforeTodaysScheduleLoginScheduleNull");
						}

						if (login != null && login.LoginSchedule != null)
						{
							TodaysSchedule(isLogBackIn: true,
							               isLoading: isLoading,
							               driverSchedule: driverSchedule,
							               isAssistantLogin: false,
							               VM: loginVM,
							               vehicle: login.LoginSchedule.VehicleName,
							               run: login.LoginSchedule.RunName,
							               showMessage: showMessage2);
						}
						else
						{
							// Handlers are removed before redirecting, since Login posts
							// BeforeTodaysSchedule on a later manual login too.
							ClearRefreshChain();
							redirectToLoginScreen("Error: Missing Requirements for Refresh Login",
							                      "Please login manually to resolve detected issues.");
						}
					}
				});

			MessageBus.Default.Register(
				new MessageBusEventHandler {
					EventId = "BeforeFinishRefresh",
					EventAction = (se, sa) =>
					{
						ClearRefreshChain();
					}
				});

			// Logout is invoked only after all three handlers are in place.
			logout(true);
		}

		/// <summary>
		/// Removes the three handlers that LogOutLogIn registers.
		/// </summary>
		public static void ClearRefreshChain()
		{
			MessageBus.Default.Clear("BeforeLogIn");
			MessageBus.Default.Clear("BeforeTodaysSchedule");
			MessageBus.Default.Clear("BeforeFinishRefresh");
		}

		public static void ErrorMessage(LoginViewModel VM, Action<string, string> showMessage)
		{
			var title = "Error";
			// Contains is case-sensitive: "Username missing" gets the Validation title, "Missing
			// username" gets Error.
			if (VM.ErrorMessage.Contains("missing"))
			{
				title = "Validation";
			}
			showMessage(title, VM.ErrorMessage);
		}

		public static async Task Login(Action<string, string> putKeychain,
		                               Action<bool> isLoading,
		                               LoginViewModel VM,
		                               Action ifIsConnected,
		                               Action<string, string> showMessage2)
		{
			AppData.SetStoredBool("IsLoggedIn", false);
			AppData.SetStoredBool("IsTodaysScheduleLoggedIn", false);
			VM.LoadingMessage = "Logging in...";
			isLoading(true);
			// The database counts as unavailable when its instance has no Data or the Data is not
			// open; Init is called after the message is shown.
			var isDbUnavailable = DbManager.Instance != null && DbManager.Instance.Data == null ||
				DbManager.Instance.Data.IsOpen == false;
			
			if (!isDbUnavailable)
			{
				if (AppData.IsConnected)
				{
					// ifIsConnected runs before the command so it can fill credentials into VM;
					// BeforeTodaysSchedule is posted after every completed command and reaches any
					// handler registered then.
					ifIsConnected();
					await VM.LoginCommand(putKeychain, showMessage2, isLoading);
					MessageBus.Default.Post("BeforeTodaysSchedule", null, null);
				}
				else
				{
					isLoading(false);
					showMessage2("Connection Issue", "You are not connected to the network");
				}
			}
			else
			{
				isLoading(false);
				showMessage2("Connection Issue", "The database has not been initialized");
				DbManager.Instance.Init();
			}
		}

		public static string VersionText()
		{
			const string appVersion = "5.0.10a";
			// Appends a DEV or TEST marker when the service URL equals that endpoint; any other
			// URL gives the bare version.
			if (GulpReplaced.BaseServiceUrl == GulpReplaced.DEV_ENDPOINT)
			{
				return appVersion + " DEV";
			}
			if (GulpReplaced.BaseServiceUrl == GulpReplaced.TEST_ENDPOINT)
			{
				return appVersion + " TEST";
			}
			return appVersion;
		}

		public static bool IsLoginExpired()
		{
			// A missing LastLoginTime reads as tomorrow at midnight, which fails the same-day
			// test, so no stored time means expired.
			Func<string, DateTime> getStoredDateOrDefault =
			(key) =>
			{
				var today = DateTime.Now.Date;
				return AppData.GetStoredDate(key, today.AddDays(1));
			};
			
			var lastLoginTime = getStoredDateOrDefault("LastLoginTime");

			var wasLoggedIn = AppData.GetStoredBool("IsLoggedIn", false);
			var wasTodaysScheduleLoggedIn = AppData.GetStoredBool("IsTodaysScheduleLoggedIn", false);
			var isSameDayLogin = lastLoginTime.Date == DateTime.Now.Date;
			var areLessThanThreeHrs = (DateTime.Now - lastLoginTime).TotalHours < 3;

			// Not expired only when all four hold. Example: a 09:00 login with both flags set is
			// valid at 11:30 (2.5 h) but expired at 12:30 (3.5 h); a 23:00 login is expired at
			// 01:00 despite being 2 h old, because the date changed.
			return !(isSameDayLogin && areLessThanThreeHrs && wasLoggedIn && wasTodaysScheduleLoggedIn);
		}

		public static void DriverSchedule(LoginViewModel VM, Action beforeShared, Action afterShared)
		{
			beforeShared();

			// Yields at most one synthetic event: Finish Shift whenever timekeeping is on, Begin
			// Shift only when timekeeping is on and the driver is off shift, otherwise an empty
			// list.
			Func<ScheduleEventType, List<ScheduleEvent>> beginOrFinishShift =
				(beginOrFinishType) =>
				{
					var isFinishShiftAndIsTimeKeeping = beginOrFinishType == ScheduleEventType.FinishShift && TimekeepingData.IsTimekeeping();
					var isBeginShiftAndIsOffShift     = beginOrFinishType == ScheduleEventType.BeginShift  && TimekeepingData.IsTimekeeping() && !TimekeepingData.IsOnShift;	
					if (isFinishShiftAndIsTimeKeeping || isBeginShiftAndIsOffShift)
					{
						var eventName = beginOrFinishType == ScheduleEventType.FinishShift ? "Finish Shift" : "Begin Shift";
						var autoScheduleTimeKeepingEvent = new ScheduleEvent
						{
							EventName = eventName,
							EventType = beginOrFinishType
						};
						var shiftEvents = new List<ScheduleEvent>();
						shiftEvents.Add(autoScheduleTimeKeepingEvent);
						return shiftEvents;
					}
					else
					{
						return new List<ScheduleEvent>();
					}
				};

			Func<List<ScheduleEvent>> beginShiftEvents =
				() =>
				{
					return beginOrFinishShift(ScheduleEventType.BeginShift);
				};

			Func<List<ScheduleEvent>> finishShiftEvents =
				() =>
				{
					return beginOrFinishShift(ScheduleEventType.FinishShift);
				};
			
			// Events end up ordered Begin Shift, scheduled events, Finish Shift, and a new
			// ScheduleViewModel over that schedule replaces AppData.ScheduleVM before polling is
			// registered.
			VM.DriverSchedule.Events = Enumerable.Concat(Enumerable.Concat(beginShiftEvents(), VM.DriverSchedule.Events), finishShiftEvents()).ToList();

			AppData.ScheduleVM = new ScheduleViewModel {
				DriverSchedule = VM.DriverSchedule
			};

			PollServerUtility.RegisterPollingUtility();
			afterShared();
		}

		public static void TodaysSchedule(bool isLogBackIn,
		                                  Action<bool> isLoading,
		                                  Action<LoginViewModel, Action<bool>> driverSchedule,
		                                  bool isAssistantLogin,
		                                  LoginViewModel VM,
		                                  string vehicle,
		                                  string run,
		                                  Action<string, string> showMessage)
		{
			if (AppData.IsConnected)
			{
				// Run and vehicle are copied into VM before ScheduleCommand, which gets VM both as
				// its receiver and as an argument.
				VM.RunInput = run;
				VM.VehicleInput = vehicle;
				VM.ScheduleCommand(isLogBackIn, showMessage, isLoading, VM, driverSchedule, isAssistantLogin, false);
			}
			else
			{
				showMessage("Connection Issue", "You are currently not connected to a network, please check your device.");
			}
		}

		public static void InspectionLogin(Action openApp,
		                                   LoginViewModel VM,
		                                   Action<bool> isLoading,
		                                   string vehicle,
		                                   string run,
		                                   Action<string, string> showMessage2)
		{
			// VehicleInput is set before the blank check, so even rejected input stays on the view
			// model.
			VM.VehicleInput = vehicle;
			if (String.IsNullOrWhiteSpace(vehicle))
			{
				// vehicle validation!
				showMessage2("Inspection Error", "Please enter the vehicle.");
				return;
			}
			VM.InspectionLogin(openApp, isLoading, vehicle, showMessage2);
		}

		public static void UpdateBeforeFutureSchedule(LoginViewModel VM,
		                                              string runName,
		                                              string vehicleName,
		                                              Action<string, string> showMessage,
		                                              Action uponSuccess)
		{
			if (AppData.IsConnected)
			{
				VM.RunInput = runName;
				VM.VehicleInput = vehicleName;
				// ValidateScheduleInput reports its own failures through showMessage; uponSuccess
				// runs only when it returns true.
				if (VM.ValidateScheduleInput(showMessage))
				{
					uponSuccess();
				}
			}
			else
			{
				showMessage("Connection Issue", "You are not connected to the network");
			}
		}
	}
}
