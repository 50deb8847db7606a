using System;
using System.ComponentModel;
using Android.App;
using galbevan.mobile3.shared;

namespace galbevan.mobile3.android
{
    /// <summary>
    /// Every screen derives from this. It keeps the screen that is on display, for shared callbacks
    /// that finish after the screen has changed, and handles the view-model notices of screens
    /// that have no ViewEventHandler of their own.
    /// </summary>
    public class BaseActivity : Activity
    {
        /// <summary>
        /// The screen last resumed and not yet paused; null while the app is in the background.
        /// </summary>
        public static Activity Current { get; private set; }

        public static bool IsBackgrounded
        {
            get { return Current == null; }
        }

        protected override void OnResume()
        {
            base.OnResume();
            Current = this;
        }

        protected override void OnPause()
        {
            // Another screen may already have resumed; only this screen clears itself.
            if (Current == this)
                Current = null;
            base.OnPause();
        }

        public void ViewEventHandler(object e, EventArgs args)
        {
            try
            {
                var eventArgument = args as PropertyChangedEventArgs;
                if (eventArgument != null)
                {
                    switch (eventArgument.PropertyName)
                    {
                        case "NotificationMessage":
                            MyNotification.NotificationMessage(this, AppData.ScheduleVM, this is MessageLogActivity);
                            break;
                        case "ScheduleDifference":
                            MyNotification.ScheduleDifference(this, AppData.ScheduleVM, this is ScheduleDifferencesActivity);
                            break;
                        case "IndicateError":
                            // These screens set up and run their indicator in OnCreateOptionsMenu.
                            InvalidateOptionsMenu();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }
    }
}
