/*
 * Shows diagnostic values as one labelled line per TextView, read from TroubleshootData's
 * reportable dictionary each time the screen resumes. It hooks widget events while in front. It
 * also reacts to view model property changes by updating the disconnect indicator or raising the
 * message and schedule notices. It shares the app-wide login and schedule view models through
 * AppData.
 */
using System;

using Android.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using Java.IO;
using galbevan.mobile3.shared;

namespace galbevan.mobile3.android
{
    [Activity(Label = "Troubleshoot", Icon = "@drawable/app_icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation)]
    public class TroubleshootActivity : BaseActivity, IHandlers
    {
        /// <summary>
        /// Set from the menu's disconnect item when the options menu is created. The getter passes
        /// the stored action through MakeIndicateBogus on every read.
        /// </summary>
        private Action<Activity> _indicateError;
        private Action<Activity> IndicateError { get { return _indicateError.MakeIndicateBogus(); } set { this._indicateError = value; } }

        /// <summary>
        /// These TextViews are assigned nowhere in this class, yet OnResume writes to each one
        /// right after CreateControls. If any is still null, the exception stops the remaining
        /// lines from being filled and is reported.
        /// </summary>
        public TextView poll_timer { get; private set; }
        public TextView last_poll_time { get; private set; }
        public TextView current_position { get; private set; }
        public TextView poll_error_message { get; private set; }
        public TextView pre_poll_coordinates { get; private set; }
        public TextView post_poll_coordinates { get; private set; }
        public TextView all_post_poll_coordinates { get; private set; }
        public TextView pre_poll_actions { get; private set; }
        public TextView post_poll_actions { get; private set; }
        public TextView all_post_poll_actions { get; private set; }
        public TextView last_request { get; private set; }
        public TextView last_response { get; private set; }
        public TextView last_report { get; private set; }
        public TextView last_track { get; private set; }
        public TextView auth_token { get; private set; }
        public TextView device_id { get; private set; }
        public TextView employee_id { get; private set; }
        public TextView is_connected { get; private set; }
        public TextView is_future_schedule { get; private set; }
        public TextView login_message { get; private set; }
        public TextView run_info { get; private set; }
        public TextView login_run_info { get; private set; }
        public TextView version { get; private set; }

        /// <summary>
        /// Backed by AppData, so setting it replaces the login view model for the whole app.
        /// </summary>
        public LoginViewModel VM
        {
            get { return AppData.LoginVM; }
            set { AppData.LoginVM = value; }
        }

        /// <summary>
        /// The same AppData schedule view model the message log uses; the notices raised in
        /// ViewEventHandler receive it.
        /// </summary>
        public ScheduleViewModel ScheduleVM
        {
            get { return AppData.ScheduleVM; }
            set { AppData.ScheduleVM = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.Troubleshoot);
                this.CreateBridge();
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }

        }

        /// <summary>
        /// Fetches the dictionary anew on each call, so one resume reads it 23 times. For key
        /// Version mapped to 1.0 the result is "Version: 1.0". A missing key gives a not-available
        /// line instead of throwing.
        /// </summary>
        private string ReportableString(string key)
        {
            var dic = TroubleshootData.Reportable();
            if (dic.ContainsKey(key))
            {
                return key + ": " + dic[key];
            }
            else
            {
                return "Key \"" + key + "\" not available.";
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                this.CreateControls<TroubleshootActivity>();
                this.RegisterEvents<TroubleshootActivity>();
				
                // Some labels read differently named keys: poll_timer shows TimerCounter,
                // login_message shows LoginObject, and run_info shows DriverSchedule.
                this.version.Text = this.ReportableString("Version");
                this.poll_timer.Text = this.ReportableString("TimerCounter");
                this.last_poll_time.Text = this.ReportableString("LastPollTime");
                this.current_position.Text = this.ReportableString("CurrentPosition");
                this.poll_error_message.Text = this.ReportableString("PollErrorMessage");
                this.pre_poll_coordinates.Text = this.ReportableString("PrePollCoordinates");
                this.post_poll_coordinates.Text = this.ReportableString("PostPollCoordinates");
                this.all_post_poll_coordinates.Text = this.ReportableString("AllPostPollCoordinates");
                this.pre_poll_actions.Text = this.ReportableString("PrePollActions");
                this.post_poll_actions.Text = this.ReportableString("PostPollActions");
                this.all_post_poll_actions.Text = this.ReportableString("AllPostPollActions");
                this.last_request.Text = this.ReportableString("LastRequest");
                this.last_response.Text = this.ReportableString("LastResponse");
                this.last_report.Text = this.ReportableString("LastReport");
                this.last_track.Text = this.ReportableString("LastTrack");
                this.auth_token.Text = this.ReportableString("AuthToken");
                this.device_id.Text = this.ReportableString("DeviceId");
                this.employee_id.Text = this.ReportableString("EmployeeId");
                this.is_connected.Text = this.ReportableString("IsConnected");
                this.is_future_schedule.Text = this.ReportableString("IsFutureSchedule");
                this.login_message.Text = this.ReportableString("LoginObject");
                this.run_info.Text = this.ReportableString("DriverSchedule");
                this.login_run_info.Text = this.ReportableString("LoginDriverSchedule");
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
                // Undoes the RegisterEvents call from OnResume before the base pause runs.
                this.UnRegisterEvents<TroubleshootActivity>();
                base.OnPause();
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        public override void OnBackPressed()
        {
            try
            {
                // Finish ends this activity first, and the base back handling then runs as well.
                this.Finish();
                base.OnBackPressed();
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        public void ViewEventHandler(Object e, EventArgs args)
        {
            try
            {
                // Only property-change events are handled. Any other argument type, and any
                // property name not listed below, is ignored.
                if (args is System.ComponentModel.PropertyChangedEventArgs)
                {
                    switch (((System.ComponentModel.PropertyChangedEventArgs)args).PropertyName)
                    {
                        case "IndicateError":
                            // Uses the indicator action captured from the options menu, as wrapped
                            // by the IndicateError getter.
                            IndicateError(this);
                            break;
                        case "NotificationMessage":
                            // Both notices pass false for isAlreadyNavigated. ScheduleDifference
                            // keeps isRedirectToSchedule at its default of false.
                            MyNotification.NotificationMessage(this, this.ScheduleVM, false);
                            break;
                        case "ScheduleDifference":
                            MyNotification.ScheduleDifference(this, this.ScheduleVM, false);
                            break;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        /// <summary>
        /// Empty, so controls hooked through IHandlers on this screen trigger no action.
        /// </summary>
        public void ControlsHandler(Object sender, EventArgs args)
        {
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                this.MenuInflater.Inflate(Resource.Menu.Menu, menu);
                // The disconnect indicator item becomes the IndicateError action and is applied
                // once right away. An exception anywhere here is reported, and false keeps the
                // menu from showing.
                this.IndicateError = menu.FindItem(Resource.Id.menu_indicate_disconnect).MakeIndicateError();
                this.IndicateError(this);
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
                // Every item the helper handles without throwing is reported as handled.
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
        /// Long presses are likewise ignored on this screen.
        /// </summary>
        public void ControlsHandlerLongClick(Object sender, EventArgs args)
        {
        }

    }
}
