/*
 * Holds the driver's login and schedule-login input and runs the server calls that sign in, load
 * the day's schedule, log in for a vehicle inspection and log out. UI code passes in callbacks for
 * messages, the loading indicator and credential storage, so the view model never touches views.
 * LoginCommand must succeed first because it sets LoginObject, which ScheduleCommand and
 * InspectionLogin then fill in and send. Results land both in this object's notifying properties
 * and in shared static state in AppData and TimekeepingData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DSoft.Messaging;

namespace galbevan.mobile3.shared
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the notifying properties below; each setter stores the value, then
        /// calls Notify with a name string.
        /// </summary>
        string userName;
        string password;
        string vehicleName;
        string runName;
        string errorMessage;
        RunInfo driverSchedule;
        /// <summary>
        /// Stays null until LoginCommand succeeds; ScheduleCommand and InspectionLogin dereference
        /// it, so they need that login first.
        /// </summary>
        LoginMessage loginObject;

        /// <summary>
        /// Both lists start empty in the constructor and are replaced wholesale, not merged, by a
        /// successful LoginCommand.
        /// </summary>
        public List<PhoneNumber> PhoneNumbers { get; set; }
        public List<CannedMessage> CannedMessages { get; set; }

        public RunInfo DriverSchedule
            {
                set
                {
                    driverSchedule = value;
                    Notify("DriverSchedule");
                }
                get
                {
                    return driverSchedule;
                }
            }

            public string ErrorMessage
            {
                set
                {
                    errorMessage = value;
                    Notify("ErrorMessage");
                }
                get
                {
                    return errorMessage;
                }
            }

            public LoginMessage LoginObject
            {
                set
                {
                    loginObject = value;
                    Notify("LoginObject");
                }
                get
                {
                    return loginObject;
                }
            }

        /// <summary>
        /// Notifies under "VehicleName", not the property name, so listeners must watch that
        /// string; RunInput likewise notifies "RunName".
        /// </summary>
        public string VehicleInput
            {
                set
                {
                    vehicleName = value;
                    Notify("VehicleName");
                }
                get
                {
                    return vehicleName;
                }
            }

            public string RunInput
            {
                set
                {
                    runName = value;
                    Notify("RunName");
                }
                get
                {
                    return runName;
                }
            }

            public string Password
            {
                set
                {
                    password = value;
                    Notify("Password");
                }
                get
                {
                    return password;
                }
            }

            public string UserName
            {
                set
                {
                    userName = value;
                    Notify("UserName");
                }
                get
                {
                    // Each null read is tracked as an event, but the getter still returns null.
                    if (userName == null)
                    {
                        Insightful.Track("NullGetUserName");
                    }
                    return userName;
                }
            }
            /// <summary>
            /// Set only by LoginCommand from the server reply; the property has no setter.
            /// </summary>
            string timeFormatString;
            public string TimeFormatString
            {
                get
                {
                    return timeFormatString;
                }
            }

            public LoginViewModel()
            {
                PhoneNumbers = new List<PhoneNumber>();
                CannedMessages = new List<CannedMessage>();
                CheckPreviousLogin += baseViewModel_CheckPreviousLogin;
                // Raised at once, with this object's own handler as the only subscriber, to
                // prefill UserName from the first stored login message. The handler is async void,
                // so the constructor returns before that value arrives; UserName is set and
                // notified later, and stays unchanged when nothing is stored.
                CheckPreviousLogin(this, EventArgs.Empty);
            }

            bool _disposed;
            /// <summary>
            /// Repeated calls return early. The handler is detached only when disposing is true,
            /// and base cleanup runs on the first call only.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (_disposed)
                {
                    return;
                }

                if (disposing)
                {
                    CheckPreviousLogin -= baseViewModel_CheckPreviousLogin;
                }

                _disposed = true;

                base.Dispose(disposing);
            }

            private async void baseViewModel_CheckPreviousLogin(object sender, EventArgs e)
            {
                var loginMessage = await LoginMessageRespositorySQL.GetFirstItem();
                if (loginMessage != null)
                {
                    UserName = loginMessage.UserName;
                }
            }

            public event EventHandler CheckPreviousLogin;

            /// <summary>
            /// Passes when both vehicle and run are non-empty; whitespace alone counts as filled
            /// here, unlike in LoginCommand. On failure it sets ErrorMessage and shows the same
            /// text.
            /// </summary>
            public bool ValidateScheduleInput(Action<string, string> showMessage2)
        {

            if (!string.IsNullOrEmpty(VehicleInput) && !string.IsNullOrEmpty(RunInput))
            {
                return true;
            }
            ErrorMessage = "You are missing some fields.";
            showMessage2("Error", "You are missing some fields.");
            return false;
        }

        /// <summary>
        /// Does not turn loading on itself, but every exit path, the catch included, calls
        /// isLoading(false).
        /// </summary>
        public async Task LoginCommand(Action<string, string> putKeychain, Action<string, string> showMessage2, Action<bool> isLoading)
        {
            try
            {
                // Each field needs a non-whitespace character; "  " passes IsNullOrEmpty but fails
                // the Trim check.
                if (!string.IsNullOrEmpty(UserName) && UserName.Trim().Length > 0 &&
                    !string.IsNullOrEmpty(Password) && Password.Trim().Length > 0)
                {

                    // DeviceId is whatever AppData holds now and can still be 0 before a first
                    // ScheduleCommand stores one.
                    var msg = new LoginMessage
                    {
                        UserName = UserName,
                        Password = Password,
                        DeviceId = AppData.DeviceId
                    };

                    // hit servers and authotize
                    var response = await Service.Login(msg);

                    // A successful reply that still carries ErrorMessage is rejected below, but
                    // only after the keychain, the AppData flags, settings, phone numbers, canned
                    // messages and time format have already been taken from it.
                    if (response.IsSuccess)
                    {

                        putKeychain(msg.UserName, msg.Password);

						AppData.IsVehicleInspectionEnabled = response.IsVehicleInspectionEnabled;
						AppData.IsShowWebView = false;
						TimekeepingData.Settings = response.Settings;
						

						PhoneNumbers = response.PhoneNumbers;

                        CannedMessages = response.CannedMessages;

                        timeFormatString = response.TimeFormatString;

                        TimekeepingData.Settings = response.Settings;

                        if (!string.IsNullOrEmpty(response.ErrorMessage))
                        {
                            isLoading(false);
                            ErrorMessage = response.ErrorMessage;
                            showMessage2("Error", response.ErrorMessage);
                            return;
                        }

                        isLoading(false);

                        // LoginObject becomes msg itself, now with Ids holding the auth token and
                        // the employee and client ids; it keeps the typed password.
                        LoginObject = msg.PopulateFromLoginResponse(response);

                        // Persisting comes before the stored flags, so if it throws, the catch
                        // reports the error and IsLoggedIn and LastLoginTime are not written.
                        await AppData.PersistLoginViewModel();

                        AppData.SetStoredBool("IsLoggedIn", true);

                        AppData.SetStoredDate("LastLoginTime", DateTime.Now);
                        AppData.SetStoredBool("IsLoggedIn", true);

                    }
                    else
                    {
                        isLoading(false);
                        // Falls back to a generic text when the server sends no message or only
                        // whitespace.
                        if (string.IsNullOrWhiteSpace(response.ErrorMessage))
                            showMessage2("Error", "There was an issue signing in.");
                        else
                            showMessage2("Error", response.ErrorMessage);
                    }
                }
                else
                {
                    isLoading(false);
                    ErrorMessage = "You are missing some fields.";
                    showMessage2("Error", "You are missing some fields.");
                    return;
                }

            }
            catch (Exception e)
            {
                isLoading(false);
                Insightful.Report(e);
                showMessage2("Error", "There was an issue signing in.");
            }
        }

        /// <summary>
        /// Loads the schedule for the typed run and vehicle. The order is: validate, fill
        /// LoginObject.LoginSchedule, sync through PollServer, fetch the schedule, apply the device
        /// id, ids and messages, save base settings, trim a leading end break, then publish. Each
        /// failure sets an error, stops loading and shows a message. On success, loading is left
        /// for the driverSchedule callback to end.
        /// </summary>
        public async Task ScheduleCommand(
            bool isLogBackIn,
            Action<string, string> showMessage, 
            Action<bool> isLoading, 
            LoginViewModel vm, 
            Action<LoginViewModel, Action<bool>> driverSchedule,
            bool isAssistantLogin,
            bool isFutureSchedule,
            long? forDate = null)
        {
            LoadingMessage = "Getting schedule...";
            isLoading(true);

            // Set before validation, so a rejected attempt still changes the flag.
            AppData.IsFutureSchedule = isFutureSchedule;

            // Without forDate, the current UTC time is sent in ticks, 100-nanosecond units since 1
            // January of year 1.
            long forDateTicks = forDate != null ? forDate.Value : DateTime.UtcNow.Ticks;

            if (ValidateScheduleInput(showMessage))
            {
                LoginObject.LoginSchedule = new ScheduleLogin
                {
                    VehicleName = VehicleInput,
                    RunName = RunInput,
                    Version = GulpReplaced.VersionBase,
                    ForDate = forDateTicks
                };

                LoginObject.IsAssistant = isAssistantLogin;

                LoginObject.Version = GulpReplaced.VersionBase;

                var response = await PollServer();

                if (response == null || response.serverResponse == null || !response.serverResponse.IsSuccess)
                {
                    // Errors in this method go to vm.ErrorMessage on the passed view model, except
                    // the null-schedule case below, which sets this object's ErrorMessage.
                    vm.ErrorMessage = "Please retry to login. Your schedule did not sync with dispatch.";
                    isLoading(false);
                    showMessage("Error", "Please retry to login. Your schedule did not sync with dispatch.");

                    return;
                }

                //get the schedule from service
                var schedule = await Service.GetDriverSchedule(LoginObject);

                if (schedule != null)
                {
                    AppData.IsAssistant = isAssistantLogin;

                    // The schedule's device id is adopted only while none is stored (0).
                    if (AppData.DeviceId == 0)
                    {
                        await AppData.SetDeviceId(schedule.DeviceId);
                    }

                    // Reached after AppData.IsAssistant and the device id were already set, so
                    // this abort leaves them changed.
                    if (!string.IsNullOrEmpty(schedule.ErrMsg))
                    {
                        vm.ErrorMessage = schedule.ErrMsg;
                        isLoading(false);
                        showMessage("Error", schedule.ErrMsg);
                        return;
                    }


                    // Ids already exists from PopulateFromLoginResponse; RunId and VehicleId stay
                    // 0 until these lines.
                    LoginObject.Ids.RunId = schedule.RunId;
                    LoginObject.Ids.VehicleId = schedule.VehicleId;
                    LoginObject.DeviceId = schedule.DeviceId;

                    // Replaces the schedule view model's message queue with the messages delivered
                    // with this schedule.
                    AppData.ScheduleVM.MessageQueue = schedule.Messages;

                    var isSaved = await InitializeBaseSettings(LoginObject);

                    if (!isSaved)
                    {
                        vm.ErrorMessage = "Please retry to login. The app needs information to work that was not saved successfully.";
                        isLoading(false);
                        showMessage("Error", "Please retry to login. The app needs information to work that was not saved successfully.");
                        return;
                    }
                    ScheduleEvent firstEvent = schedule.Events.FirstOrDefault();
                    if (firstEvent != null)
                    {
                        // A leading end break is dropped when the driver is not on break locally
                        // (the schedule's log is read after this), so the driver is not asked to
                        // end a break that never began.
                        bool isCurrentEndBreak = firstEvent.EventType == ScheduleEventType.EndBreak;
                        // Inside this branch isCurrentEndBreak is true, so the test means the
                        // first event is EndBreak and the driver is not on break. With IsOnBreak
                        // false the event is dropped; with IsOnBreak true it stays.
                        if (isCurrentEndBreak && isCurrentEndBreak != TimekeepingData.IsOnBreak)
                        {
                            //remove first because it was an end break for the driver
                            schedule.Events = schedule.Events.Skip(1).ToList();
                        }
                    }

                    // Runs after the trim and replaces the timekeeping log with entries parsed
                    // from this schedule.
                    TimekeepingData.TimeKeepingVM.ActionEventLog = PollServerUtility.ParseTimekeeping(schedule);

                    DriverSchedule = schedule;

                    // The callback gets vm and isLoading and is the one that ends loading on this
                    // path; persisting, the stored flag and the bus post all follow it.
                    driverSchedule(vm, isLoading);

                    await AppData.PersistLoginViewModel();

                    AppData.SetStoredBool("IsTodaysScheduleLoggedIn", true);

                    MessageBus.Default.Post("BeforeFinishRefresh");

                }
                else
                {
                    ErrorMessage = "Please retry to login. The internet connection prevented us from retrieving your schedule.";
                    isLoading(false);
                    showMessage("Error", "Please retry to login. The internet connection prevented us from retrieving your schedule.");
                }
            }
            else
            {
                isLoading(false);
            }
        }

        public bool IsAlreadyLoggedIn { get; internal set; }

        /// <summary>
        /// Short name of the dispatch site, looked up in AppData.SiteRepo.
        /// </summary>
        public string Site { get; set; }

        /// <summary>
        /// The run as typed on the schedule-login screen.
        /// </summary>
        public string RunNumber { get; set; }

        /// <summary>
        /// The run number as shown to the driver, e.g. "12" in "12 Route".
        /// </summary>
        public string DisplayRunNumber()
        {
            // Returns RunNumber as it is, with no splitting or trimming.
            return RunNumber;
        }

        /// <summary>
        /// Logs in for a vehicle inspection only: LoginSchedule gets just a vehicle name and
        /// version, leaving RunName null and ForDate 0. The three reply cases open the app, show
        /// the server's error or show "Response is empty.", and isLoading(false) runs after each of
        /// them.
        /// </summary>
        public async Task InspectionLogin(Action openApp, Action<bool> isLoading, string vehicle, Action<string, string> showMessage2)
        {
            isLoading(true);

            LoginObject.LoginSchedule = new ScheduleLogin
            {
                VehicleName = VehicleInput,
                Version = GulpReplaced.VersionBase
            };

            LoginObject.Version = GulpReplaced.VersionBase;

			// The vehicle argument replaces the VehicleInput value set just above.
			LoginObject.LoginSchedule.VehicleName = vehicle;

            LoginObject.Version = GulpReplaced.VersionBase;

            LoginResponse response = await Service.InspectionLogin(LoginObject);

            if (response != null && response.IsSuccess)
            {
                openApp();
            }
            else if (response != null && !string.IsNullOrWhiteSpace(response.ErrorMessage))
            {
                showMessage2("Server Error", response.ErrorMessage);
            }
            else
            {
                showMessage2("Server Error", "Response is empty.");
            }
            isLoading(false);
        }

        public async Task<bool> Logout(LogoffMessage logoff, Action<string, string> showMessage)
        {
            // Breadcrumb for the error report: each step appends a marker, so the value shows how
            // far the method got. Example: a throw inside Service.Logout leaves "011.52", built
            // from "0" + "1" + "1.5" + "2".
            string plusPlus = "0";

            try
            {
                plusPlus += "1";

                var response = await PollServer();

                plusPlus += "1.5";

                // Logoff is sent only after PollServer succeeds. The method returns true only when
                // the server logs off and the local logout for AppData.EmployeeId also succeeds.
                if (response != null && response.serverResponse != null && response.serverResponse.IsSuccess)
                {
                    plusPlus += "2";

                    var isLoggedOffAtServer = await Service.Logout(logoff);

                    plusPlus += "3";

                    if (isLoggedOffAtServer)
                    {
                        plusPlus += "4";

                        var loggedOut = await LoginMessageRespositorySQL.Logout(AppData.EmployeeId);

                        plusPlus += "5";

                        return loggedOut;
                    }
                    else
                    {
                        plusPlus += "6";

                        return false;
                    }
                }
                else
                {
                    plusPlus += "7";

                    showMessage("Error", "Failed to synchronize with server");
                    return false;
                }

            }
            catch (Exception e)
            {
                // Exceptions are reported with the breadcrumb and fall through to false, with no
                // message shown.
                var extraData = new Dictionary<string, string>();
                extraData.Add("plusPlus", plusPlus);

                Insightful.Report(e, extraData);
            }

            return false;
        }
    }
}
