using System;
using Android.App;
using Android.Content;
using galbevan.mobile3.shared;

namespace galbevan.mobile3.android.Location
{
    /// <summary>
    /// Starts and stops the timer service that ticks the sync and follows the location.
    /// </summary>
    public static class AppLocations
    {
        static TimerServiceConnection connection;

        /// <summary>
        /// The service is started and then bound; the connection starts its timer once bound.
        /// </summary>
        public static void ServiceStart(Context context)
        {
            context.StartService(new Intent(context, typeof(GoogleTimerService)));
            connection = new TimerServiceConnection(null);
            context.BindService(new Intent(context, typeof(GoogleTimerService)), connection, Bind.AutoCreate);
        }

        public static void ServiceStop(Context context)
        {
            if (connection != null)
            {
                try
                {
                    // The timer and the location updates outlive the service unless unhooked.
                    if (connection.Binder != null && connection.Binder.IsBound)
                        connection.Binder.Service.UnHookTimer();
                    context.UnbindService(connection);
                }
                catch (Exception ex)
                {
                    Insightful.Report(ex);
                }
                connection = null;
            }
            context.StopService(new Intent(context, typeof(GoogleTimerService)));
        }
    }
}
