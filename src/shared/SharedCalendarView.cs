/*
 * Holds the calendar screen's actions, with the UI supplied as delegates. They show a login error,
 * open the chosen schedule, and check a picked date before asking the view model for that day's
 * schedule.
 */
using System;
using System.Timers;
using System.Linq;

namespace galbevan.mobile3.shared
{
    public static class SharedCalendarView
    {
        public static void ErrorMessage(LoginViewModel VM, Action<string, string> showMessage)
        {
            var title = AppContent.errorTitle;
            // Case-sensitive match on "missing" switches the title to Validation; a null
            // ErrorMessage throws here.
            if (VM.ErrorMessage.Contains("missing"))
                title = "Validation";
            showMessage(title, VM.ErrorMessage);
        }
        public static void DriverSchedule(LoginViewModel VM, Action popView)
        {
            AppData.IsFutureSchedule = true;
            AppData.ScheduleVM = new ScheduleViewModel
            {
				DriverSchedule = VM.DriverSchedule
            };


            popView();
        }
        public static void ApproveDate(
            bool isLogBackIn, 
            Action<bool> isLoading, 
            LoginViewModel VM,
            Action<LoginViewModel, Action<bool>> driverSchedule,
			DateTime? selectedDate,
            Func<bool> isConnected,
			Action<string, string> showMessage)
        {
            // Connectivity is checked first, so an offline user gets that message even for a past
            // date.
            if (!isConnected())
            {
                showMessage(AppContent.notConnectedTitle, AppContent.notConnectedMessage);
                return;
            }
            
            // The date must be later than the current moment, so a date picked as today at
            // midnight fails; an accepted date is passed on as UTC ticks.
            if (selectedDate != null && selectedDate > DateTime.Now)
            {
                VM.ScheduleCommand(
                    isLogBackIn,
                    showMessage,
                    isLoading, 
                    VM,
                    driverSchedule,
                    false, 
                    true, 
                    selectedDate.Value.ToUniversalTime().Ticks);
            }
            else
            {
                showMessage("Sorry", "You must select a future day.");
            }

        }
    }
}
