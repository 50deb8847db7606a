/*
 * Raises notices about schedule changes, dispatch messages and failed saves.
 * BackgroundNotification posts a system notification that opens the matching screen. The two
 * in-app methods pass Android actions (running on the UI thread, checking whether the app is
 * backgrounded, playing the alert sound, navigating and showing dialogs) as delegates to the
 * shared SharedViews code.
 */
using System;

using Android.App;
using Android.Content;
using Android.Media;
using galbevan.mobile3.android.Location;
using Activity = Android.App.Activity;

namespace galbevan.mobile3.android
{
    //http://developer.xamarin.com/guides/android/user_interface/notifications/
    public static class MyNotification
    {
        private static object notificationLock;

        private static void HandleAction()
        {
        }

        public static void BackgroundNotification(shared.NotificationType notificationType, string msg)
        {
            Type inType;
            string title;
            string message;

            // Any type other than ScheduleChange or IncomingMessage is treated as a failed save
            // and opens the timekeeping screen. Only the schedule change ignores msg and uses
            // fixed text.
            if (notificationType == shared.NotificationType.ScheduleChange)
            {
                inType = typeof (ScheduleDifferencesActivity);
                title = "Schedule Change";
                message = "Your schedule has been changed";
            }
            else if(notificationType == shared.NotificationType.IncomingMessage)
            {
                inType = typeof (MessageLogActivity);
                title = "Dispatch Message";
                message = msg;
            }
            else
            {
                inType = typeof(TimekeepingActivity);
                title = "Saving Failed";
                message = msg;
            }

            var intent = new Intent(Application.Context, inType);
            // The same id is both the pending intent's request code and the notification id. Each
            // notification therefore gets its own tap intent and does not replace an earlier one.
            var pendingIntent = PendingIntent.GetActivity(Application.Context, notificationId, intent,PendingIntentFlags.UpdateCurrent);
            // The notification dismisses itself when tapped and plays the default notification
            // sound.
            var builder = new Notification.Builder(Application.Context)
                .SetContentTitle(title)
                .SetContentIntent(pendingIntent)
                .SetSmallIcon(Resource.Drawable.ic_stat_name)
                .SetContentText(message)
                .SetAutoCancel(true)
                .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
            Notification notification = builder.Build();
            var manager = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;
            manager.Notify(notificationId, notification);
            // Counting down from int.MaxValue gives each call a new id. For example, the first
            // notification uses 2147483647 and the second 2147483646.
            notificationId--;
        }

        //Here initiate a notification value second so that it can show each notification when it arrives 
        private  static int notificationId = int.MaxValue;

        /// <summary>
        /// The in-app notice of a dispatch message: an alert sound and a dialog whose Message Log
        /// button opens the conversation. On the message log itself only Continue is offered.
        /// </summary>
        public static void NotificationMessage(Activity that, shared.ScheduleViewModel VM, bool isAlreadyNavigated = false)
        {
            // The backgrounded check and the alert sound are passed as delegates, so they are
            // evaluated only when the shared code calls them, not now.
            shared.SharedViews.NotificationMessage(action => that.RunOnUiThread(action),
                () => BaseActivity.IsBackgrounded,
                () => that.PlaySoundFile(Resource.Raw.alert),
                () => that.NavigateActivity<MessageLogActivity>("IsAllMessages", true, false),
                VM,
                that.ShowMessage4,
                that.ShowMessage6,
                isAlreadyNavigated);
        }

        /// <summary>
        /// The in-app notice of a schedule change; View Changes opens the list of differences, or
        /// the schedule when isRedirectToSchedule is set.
        /// </summary>
        public static void ScheduleDifference(Activity that, shared.ScheduleViewModel VM, bool isAlreadyNavigated = false, bool isRedirectToSchedule = false)
        {
            // Two navigation targets are passed: the differences list first and the schedule list
            // second. isRedirectToSchedule goes to the shared routine with them.
            shared.SharedViews.ScheduleDifference(action => that.RunOnUiThread(action),
                () => BaseActivity.IsBackgrounded,
                () => that.PlaySoundFile(Resource.Raw.alert),
                () => that.NavigateActivity<ScheduleDifferencesActivity>(true),
                () => that.NavigateActivity<ScheduleListActivity>(true),
                that.ShowMessage2,
                that.ShowMessage4,
                that.ShowMessage6,
                isAlreadyNavigated,
                isRedirectToSchedule);
        }

    }
}
