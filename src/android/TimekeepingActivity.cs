/*
 * The time keeping screen's Android side. It owns the two buttons and the action list, and it
 * hands every control event, view-model notice and lifecycle step to TimekeepingViewModel's static
 * methods, passing itself as the ITimeKeepingView they call back into. On resume it builds the
 * controls and hooks the events before the view model runs; on pause it unhooks them first. The
 * view model's timer calls UpdateClocks every second, so list and clock updates are posted through
 * RunOnUiThread. The error indicator is rebuilt each time the options menu is created.
 */
using System;
using System.Linq;
using System.Threading;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using galbevan.mobile3.shared;

namespace galbevan.mobile3.android
{
    /// <summary>
    /// The time keeping screen: a shift button, a break button whose texts tick every second, and
    /// the log of shift and break actions, newest first. TimekeepingViewModel's handlers drive it.
    /// </summary>
    [Activity(Label = "Time Keeping", Icon = "@drawable/app_icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class TimekeepingActivity : BaseActivity, IHandlers, ITimeKeepingView
    {
        #region Properties

        public Button toggle_shift_btn { get; private set; }
        public Button toggle_break_btn { get; private set; }
        public ListView actionEventList { get; private set; }

        /// <summary>
        /// Set in OnCreateOptionsMenu from the menu's error item; the getter always passes the
        /// stored action through Helpers.MakeIndicateBogus.
        /// </summary>
        Action<Activity> _indicateError;
        Action<Activity> IndicateError
        {
            get { return Helpers.MakeIndicateBogus(_indicateError); }
            set { _indicateError = value; }
        }

        public TimekeepingViewModel VM
        {
            get { return TimekeepingData.TimeKeepingVM; }
        }

        public ScheduleViewModel ScheduleVM
        {
            get { return AppData.ScheduleVM; }
        }

        public Timer Timer { get; set; }
        public TimerCallback TimerDelegate { get; set; }

        #endregion

        #region Lifecycle

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.Timekeeping);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        protected override void OnResume()
        {
            try
            {
                // base.OnResume runs first, so BaseActivity.Current already points at this screen
                // while the view model handles the resume.
                base.OnResume();
                this.CreateControls();
                this.RegisterEvents();
                TimekeepingViewModel.OnResumeThen(this);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        protected override void OnPause()
        {
            try
            {
                // Events are unhooked before the view model's pause step, and base.OnPause comes
                // last, so Current still holds this screen during OnPauseThen.
                this.UnRegisterEvents();
                TimekeepingViewModel.OnPauseThen(this);
                base.OnPause();
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        #endregion

        #region Event Handling

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                MenuInflater.Inflate(Resource.Menu.generic_menu, menu);
                IndicateError = Helpers.MakeIndicateError(menu.FindItem(Resource.Id.menu_item_error));
                // Called at once so the icon shows the current error state. The IndicateError
                // notice in BaseActivity invalidates the menu, which brings the code back here.
                IndicateError(this);
                return base.OnCreateOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
            return false;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                Helpers.OnOptionsItemSelected(this, item, null);
                return true;
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
            return false;
        }

        /// <summary>
        /// BaseActivity.ViewEventHandler is not virtual, so this method hides it. Calls made
        /// through IHandlers or through this type come here and go to the view model, not to the
        /// base switch.
        /// </summary>
        public void ViewEventHandler(object e, EventArgs args)
        {
            TimekeepingViewModel.ViewEventHandler(this, e, args);
        }

        public void ControlsHandler(object sender, EventArgs args)
        {
            TimekeepingViewModel.ControlsHandler(this, sender, args);
        }

        public void ControlsHandlerLongClick(object sender, EventArgs args)
        {
        }

        #endregion

        #region ITimeKeepingView

        public void UpdateView()
        {
            UpdateClocks();
            UpdateDataSource();
        }

        /// <summary>
        /// Runs each second from the view model's timer, so the texts are set on the UI thread.
        /// </summary>
        public void UpdateClocks()
        {
            RunOnUiThread(() =>
            {
                // While on shift, the text carries the time since ShiftBeganTime, measured with
                // UtcNow; off shift, it carries the local time now. The null checks make a tick
                // that comes before the controls are set do nothing.
                if (toggle_shift_btn != null)
                    toggle_shift_btn.Text = TimekeepingData.IsOnShift ? AppContent.FinishShift(DateTime.UtcNow - TimekeepingData.ShiftBeganTime) : AppContent.BeginShift(DateTime.Now);
                if (toggle_break_btn != null)
                    toggle_break_btn.Text = TimekeepingData.IsOnBreak ? AppContent.EndBreak(DateTime.UtcNow - TimekeepingData.BreakBeganTime) : AppContent.StartBreak(DateTime.Now);
            });
        }

        public void UpdateDataSource()
        {
            RunOnUiThread(() =>
            {
                // A new adapter is built on each call from the whole log, with each entry turned
                // into a line by AppContent.ActionEventString.
                if (actionEventList != null)
                    actionEventList.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, VM.ActionEventLog.Select(AppContent.ActionEventString).ToArray());
            });
        }

        public void ShowIfPollError()
        {
            IndicateError(this);
        }

        public void NotificationMessageView(ScheduleViewModel vm)
        {
            // false, because this screen is not the message log; BaseActivity sets this flag with
            // its MessageLogActivity check.
            MyNotification.NotificationMessage(this, vm, false);
        }

        public void ScheduleDifferenceView(ScheduleViewModel vm)
        {
            MyNotification.ScheduleDifference(this, vm, false, false);
        }

        public bool IsBeginShiftButton(object sender, EventArgs args)
        {
            // A reference comparison: only that exact button object counts as the shift button.
            return sender == toggle_shift_btn;
        }

        public bool IsStartBreakButton(object sender, EventArgs args)
        {
            return sender == toggle_break_btn;
        }

        public void ShowViewMessage(string title, string message)
        {
            this.ShowMessage2(title, message);
        }

        public void ShowViewMessage4(string title, string message, string buttonText, Action button)
        {
            // Unlike ShowViewMessage, this is posted to the UI thread, so it can be called from
            // any thread.
            RunOnUiThread(() => this.ShowMessage4(title, message, buttonText, button));
        }

        public void ViewEnterShiftOdometer(Action<string> enterShiftOdometer)
        {
            this.EnterShiftOdometer(enterShiftOdometer);
        }

        public void AgreeToShift(ActionType type, Action<bool> uponSaveAction, ActionEvent action)
        {
            // Gives the shared agreement flow this screen's confirm dialog and its signature
            // screen.
            SharedEventDetailView.AgreeToShiftRecord(type, uponSaveAction, this.ShowConfirmEditText, this.DisplaySignatureActivity, action);
        }

        #endregion
    }
}
