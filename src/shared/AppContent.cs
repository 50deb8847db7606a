/*
 * Holds the app's user-facing strings, plus small helpers that turn phone numbers, times and
 * action events into display text. Most members are constants. The helpers print shift and break
 * moments as hour, minutes and AM/PM, and pick a duration pattern by length. Logged action events
 * are printed after their stored ticks are converted to local time. The only value computed at run
 * time is the odometer message.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace galbevan.mobile3.shared
{
    public static class AppContent
    {
        public const string errorTitle = "Error";
        public const string alertScheduleChangeTitleTxt = "The schedule has been updated";
        public const string alertScheduleChangeBtnTxt = "View Changes";
        public const string copiedAddress = "Copied address to clipboard";
        /// <summary>
        /// Filled with string.Format: slot {0} takes the distance in miles and slot {1} the pickup,
        /// as the wording shows.
        /// </summary>
        public const string notCloseEnough = "You are not close enough, {0} miles away, to this pickup at {1} to mark it 'Arrived'. To ignore this message select 'Override'.";
        public const string overrideTxt = "Override";
        public const string cancel = "Cancel";
        public const string proximitiyWarning = "Proximity Warning";
        public const string performPhoneCall = "Call";
        public const string performPhoneText = "Text";
        public const string performPhoneCancel = "Cancel";
        public const string run = "Run";
        public const string vehicle = "Vehicle";
        public const string todaysSchedule = "TODAY'S SCHEDULE";
        public const string futureSchedule = "FUTURE SCHEDULE";
        public const string assistantLogin = "ASSISTANT LOGIN";
        public const string inspectionLogin = "VEHICLE INSPECTION";
        public const string scheduleRetrieval = "Login Portal";
        /// <summary>
        /// Computed once when the class is first used; the template it formats is a constant, so
        /// being declared below does not matter.
        /// </summary>
        public static string odometerOverflow = string.Format(intOverflowError, "'Odometer'");
        private const string intOverflowError = "The value you have entered for {0} is invalid.";
        public const string overflowTitle = "Invalid Number";
        public const string funkyPhoneNumberTitle = "Phone number looks wrong";
        public const string funkyPhoneNumberMsg = "Help fix this. Let someone know.";
        public const string scheduleChangeMessage = "Your schedule has been changed";
        public const string scheduleChangeTitle = "Schedule Change";
        public const string messageFromDispatchTitle = "Dispatch Message";
        public const string logoutSignatureEmpty = "Please sign your name. The signature is missing.";
        public const string logoutCallFailed = "Please retry to sign out. The internet connection prevented us from reporting your work.";
        public const string logoutFromFutureFailed = "Please retry to sign out. The internet connection prevented us from signing you out.";
        public const string homeLogout = "LOGOUT";
        public const string homeSchedule = "SCHEDULE";
        public const string homeTimekeeping = "TIME KEEPING";
        public const string homeMessages = "MESSAGES";
        public const string homePhoneNumbers = "PHONE NUMBERS";
        public const string homePictures = "PICTURES";
        public const string notConnectedTitle = "Connection Issue";
        public const string notConnectedMessage = "You are currently not connected to a network, please check your device.";
        public const string timekeepingIssues = "Report any time keeping issues";
        public const string savingFailed = "Saving Failed";

        /// <summary>
        /// Keeps only digits, takes the last ten and groups them as (xxx) xxx-xxxx; for example "+1
        /// 212-555-0100" gives digits 12125550100, last ten 2125550100, result (212) 555-0100.
        /// Fewer than ten digits gives an empty match, so an empty string comes back; a null
        /// argument makes Regex.Replace throw.
        /// </summary>
        public static string FormatPhoneNumber(string unformatted)
        {
            var numbersOnly = Regex.Replace(unformatted, @"[^\d]", "");
            Regex regex = new Regex(@".{10}$");
            Match match = regex.Match(numbersOnly);
            return Regex.Replace(match.Value, @"(\d{3})(\d{3})(\d{4})", "($1) $2-$3");
        }

        private const string formatActionEventDateTime =     @"h:mm:ss tt";
        /// <summary>
        /// Chooses a TimeSpan pattern: spans over 59 minutes get an hour field, so 1h05m30s prints
        /// 1:05:30; shorter spans print minutes and seconds, so 90 seconds prints 1:30.
        /// </summary>
        static string formatTimeSpan(TimeSpan timeSpan)
        {
            if (timeSpan > TimeSpan.FromMinutes(59))
                return @"h\:mm\:ss";
            if (timeSpan > TimeSpan.FromSeconds(59))
                return @"m\:ss";
            return @"m\:ss";
        }
        /// <summary>
        /// The argument does not change the result; every moment prints as hour, minutes and AM/PM.
        /// </summary>
        static string formatDateTime(DateTime dateTime)
        {
            return @"h:mm tt";
        }

        public static string BeginShift(DateTime now)
        {
            return $"Begin Shift at {now.ToString(formatDateTime(now))}";
        }
        public static string FinishShift(TimeSpan timeSpan)
        {
            return $"Finish Shift of {timeSpan.ToString(formatTimeSpan(timeSpan))}";
        }
        public static string StartBreak(DateTime now)
        {
            return $"Start Break at {now.ToString(formatDateTime(now))}";
        }
        public static string EndBreak(TimeSpan timeSpan)
        {
            return $"End Break of {timeSpan.ToString(formatTimeSpan(timeSpan))}";
        }

        /// <summary>
        /// Looks up the sentence for the event's type; a type other than the four break and shift
        /// kinds throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public static string ActionEventString(ActionEvent actionEvent)
        {
            var formatString = new Dictionary<ActionType, string>
            {
                { ActionType.StartBreak,    $"Started break at {{0}}" },
                { ActionType.EndBreak,      $"Ended break at {{0}}"},
                { ActionType.BeginShift,    $"Began shift at {{0}}"},
                { ActionType.FinishShift,   $"Finished shift at {{0}}"},
            }[actionEvent.Type];

            // MessageDateTime is read as ticks; the new DateTime has unspecified kind, which
            // ToLocalTime treats as UTC and shifts to the device's zone before printing with
            // seconds.
            var date = new DateTime(actionEvent.MessageDateTime);
            date = date.ToLocalTime();
            return string.Format(formatString, date.ToString(formatActionEventDateTime));
        }
    }
}
