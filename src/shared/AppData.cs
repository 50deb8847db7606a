using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace galbevan.mobile3.shared
{
    /// <summary>
    /// App-wide state. Stored values are kept as JSON in AppData.json in the personal folder, so
    /// they survive a restart of the app. A value once read or written is kept in memory, so each
    /// read of a key returns the same object and changes made to it are saved with its next write.
    /// </summary>
    public static class AppData
    {
        public static readonly object LockScheduleCollection = new object();

        static readonly object lockStored = new object();
        static string storedPath;
        static JObject storedFile;
        static Dictionary<string, object> storedValues;

        /// <summary>
        /// Reads the file on first use, and again whenever the personal folder has changed, so each
        /// data folder keeps its own values.
        /// </summary>
        static void loadStored()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "AppData.json");
            if (path == storedPath)
                return;

            storedPath = path;
            storedValues = new Dictionary<string, object>();
            storedFile = new JObject();
            try
            {
                if (File.Exists(path))
                    storedFile = JObject.Parse(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        static void saveStored()
        {
            try
            {
                File.WriteAllText(storedPath, storedFile.ToString());
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        /// <summary>
        /// Returns fallback when the key was never stored.
        /// </summary>
        public static T GetStored<T>(string key, T fallback)
        {
            lock (lockStored)
            {
                loadStored();
                object value;
                if (storedValues.TryGetValue(key, out value))
                    return (T)value;

                JToken token;
                if (!storedFile.TryGetValue(key, out token))
                    return fallback;

                var result = token.ToObject<T>();
                storedValues[key] = result;
                return result;
            }
        }

        /// <summary>
        /// Writes the whole file at once and returns the value, so a setter can keep it.
        /// </summary>
        public static T SetStored<T>(string key, T value)
        {
            lock (lockStored)
            {
                loadStored();
                storedValues[key] = value;
                // Serialized under the same lock LocalStorageService uses, so a shared collection
                // is not turned into JSON while it is being replaced.
                lock (LockScheduleCollection)
                {
                    storedFile[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                }
                saveStored();
                return value;
            }
        }

        public static bool GetStoredBool(string key, bool fallback)
        {
            return GetStored(key, fallback);
        }

        public static bool SetStoredBool(string key, bool value)
        {
            return SetStored(key, value);
        }

        public static DateTime GetStoredDate(string key, DateTime fallback)
        {
            return GetStored(key, fallback);
        }

        public static DateTime SetStoredDate(string key, DateTime value)
        {
            return SetStored(key, value);
        }

        /// <summary>
        /// Forgets every stored value except the device's own id and token. A full logout also
        /// drops the login view model; a log-back-in keeps it, because the refresh chain goes on
        /// with that instance.
        /// </summary>
        public static void ClearAppData(bool isLogBackIn)
        {
            lock (lockStored)
            {
                loadStored();
                var keep = new[] { "DeviceId", "DeviceToken" };
                foreach (var key in storedFile.Properties().Select(p => p.Name).Where(k => !keep.Contains(k)).ToList())
                {
                    storedFile.Remove(key);
                    storedValues.Remove(key);
                }
                saveStored();
            }

            if (!isLogBackIn)
                LoginVM = null;
            TimekeepingData.TimeKeepingVM = null;
        }

        public static LocalStorageService Storage { get; } = new LocalStorageService();

        static ScheduleViewModel _scheduleVM;
        /// <summary>
        /// Never null: a new, empty view model is made when none is set, so code that runs before
        /// any schedule is loaded can use it.
        /// </summary>
        public static ScheduleViewModel ScheduleVM
        {
            get
            {
                if (_scheduleVM == null)
                    _scheduleVM = new ScheduleViewModel();
                return _scheduleVM;
            }
            set { _scheduleVM = value; }
        }

        static LoginViewModel _loginVM;
        /// <summary>
        /// Restored from the stored copy that PersistLoginViewModel wrote, else a new one.
        /// </summary>
        public static LoginViewModel LoginVM
        {
            get
            {
                if (_loginVM == null)
                    _loginVM = GetStored<LoginViewModel>("LoginViewModel", null) ?? new LoginViewModel();
                return _loginVM;
            }
            set { _loginVM = value; }
        }

        /// <summary>
        /// Stores the login view model, with its login and schedule, for the next start of the app.
        /// </summary>
        public static Task PersistLoginViewModel()
        {
            SetStored("LoginViewModel", LoginVM);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ids and token come from the login response (LoginMessage.PopulateFromLoginResponse); 0 and
        /// null before a login.
        /// </summary>
        public static int EmployeeId
        {
            get
            {
                var login = LoginVM.LoginObject;
                return login != null && login.Ids != null ? login.Ids.EmployeeId : 0;
            }
        }

        public static string AuthToken
        {
            get
            {
                var login = LoginVM.LoginObject;
                return login != null && login.Ids != null ? login.Ids.AuthToken : null;
            }
        }

        /// <summary>
        /// 0 until the server hands out an id with the first schedule.
        /// </summary>
        public static int DeviceId
        {
            get { return GetStored("DeviceId", 0); }
        }

        public static Task<bool> SetDeviceId(int deviceId)
        {
            SetStored("DeviceId", deviceId);
            return Task.FromResult(true);
        }

        public static string DeviceToken
        {
            get { return GetStored<string>("DeviceToken", null); }
            set { SetStored("DeviceToken", value); }
        }

        /// <summary>
        /// Kept up to date by Reachability from the network state.
        /// </summary>
        public static bool IsConnected { get; set; } = true;

        public static bool IsFutureSchedule
        {
            get { return GetStoredBool("IsFutureSchedule", false); }
            set { SetStoredBool("IsFutureSchedule", value); }
        }

        public static bool IsVehicleInspectionEnabled
        {
            get { return GetStoredBool("IsVehicleInspectionEnabled", false); }
            set { SetStoredBool("IsVehicleInspectionEnabled", value); }
        }

        public static bool IsAssistant
        {
            get { return GetStoredBool("IsAssistant", false); }
            set { SetStoredBool("IsAssistant", value); }
        }

        public static bool IsShowWebView { get; set; }

        /// <summary>
        /// The endpoint chosen on the schedule-login screen. Informational only: the service calls
        /// go to GulpReplaced.BaseServiceUrl.
        /// </summary>
        public static string ApiRoot { get; set; }

        public static bool ServicesTest { get; set; }

        public static SiteRepo SiteRepo { get; } = new SiteRepo();

        /// <summary>
        /// The run and vehicle of the last schedule request, null before one was made.
        /// </summary>
        public static ScheduleLogin LoginInfo
        {
            get { return LoginVM.LoginObject != null ? LoginVM.LoginObject.LoginSchedule : null; }
        }

        public static XJulianDate JulianDate { get; set; }
    }
}
