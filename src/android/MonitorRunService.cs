/*
 * A background service with no work of its own other than stopping services when the app's task is
 * removed. It cannot be bound.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using galbevan.mobile3.shared;
using Activity = Android.App.Activity;
using Service = Android.App.Service;

namespace galbevan.mobile3.android
{
    public class MonitorRunService : Service 
    {
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Sticky asks Android to recreate the service after the system kills it.
            return StartCommandResult.Sticky;
        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            try
            {
                this.StopServices<MonitorRunService>(true);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
