using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace galbevan.mobile3.shared
{
    /// <summary>
    /// A dispatch site: its short name and the root of its services.
    /// </summary>
    public struct SiteInfo
    {
        public string ShortName { get; set; }
        public string ServiceUrl { get; set; }
    }

    /// <summary>
    /// The known sites, one per endpoint the build names.
    /// </summary>
    public class SiteRepo
    {
        readonly Dictionary<string, SiteInfo> sites = new Dictionary<string, SiteInfo>(StringComparer.OrdinalIgnoreCase);

        public SiteRepo()
        {
            add("PROD", GulpReplaced.PROD_ENDPOINT);
            add("TEST", GulpReplaced.TEST_ENDPOINT);
            add("DEV", GulpReplaced.DEV_ENDPOINT);
        }

        void add(string shortName, string endpoint)
        {
            // The endpoint with an empty method path, e.g. "https://api.example/MediDrive5/".
            sites[shortName] = new SiteInfo { ShortName = shortName, ServiceUrl = string.Format(endpoint, "") };
        }

        /// <summary>
        /// Null when the name is empty or unknown.
        /// </summary>
        public Task<SiteInfo?> GetSiteByShortName(string shortName)
        {
            SiteInfo site;
            if (shortName != null && sites.TryGetValue(shortName, out site))
                return Task.FromResult<SiteInfo?>(site);
            return Task.FromResult<SiteInfo?>(null);
        }
    }

    /// <summary>
    /// Service paths below a site's root.
    /// </summary>
    public static class ApiServices
    {
        public const string Run = "Service1/RunMobileService.svc/";
    }

    /// <summary>
    /// The run typed on the schedule-login screen.
    /// </summary>
    public class RunInputs
    {
        public string Run { get; set; }
        public bool IsAlreadyLoggedIn { get; set; }

        /// <summary>
        /// Takes the typed run, trimmed, and returns true: the run itself is checked by
        /// ScheduleCommand.
        /// </summary>
        public bool ApplyPropertiesFromRunInputs(bool isAlreadyLoggedIn, string run)
        {
            IsAlreadyLoggedIn = isAlreadyLoggedIn;
            Run = run == null ? null : run.Trim();
            return true;
        }
    }

    public static class LoginUtility
    {
        public static RunInputs CurrentRun { get; } = new RunInputs();
    }

    /// <summary>
    /// A date as day of the year (JulianDays), day of the month and month.
    /// </summary>
    public class XJulianDate
    {
        public int JulianDays { get; set; }
        public int Day { get; set; }
        public int Month { get; set; }
    }

    public class ScheduleJulianDate : XJulianDate
    {
        /// <summary>
        /// Fills in today's local date.
        /// </summary>
        public Task GetJulianDateForToday()
        {
            var today = DateTime.Today;
            JulianDays = today.DayOfYear;
            Day = today.Day;
            Month = today.Month;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// One line of the session log: who logged in to which run.
    /// </summary>
    public class SessionLogAdd
    {
        public string RunNumber { get; set; }
        public string UserName { get; set; }

        /// <summary>
        /// Records the login with the analytics events.
        /// </summary>
        public Task<bool> AddSessionLog(bool isRunLogin)
        {
            Insightful.Track("SessionLog", new Dictionary<string, string>
            {
                { "RunNumber", RunNumber },
                { "UserName", UserName },
                { "IsRunLogin", isRunLogin.ToString() }
            });
            return Task.FromResult(true);
        }
    }
}
