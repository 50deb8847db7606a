/*
 * Links an activity to GoogleTimerService in the same process. The service returns a
 * TimerServiceBinder holding itself. TimerServiceConnection receives that binder, marks it bound,
 * raises ServiceConnected and starts the service's timer. Disposing the connection disposes its
 * binder, and that disposes the service.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using galbevan.mobile3.shared;

namespace galbevan.mobile3.android
{
    public class TimerServiceBinder : Binder
    {
        bool disposed = false;
        protected GoogleTimerService service;

        public GoogleTimerService Service
        {
            get { return service; }
        }

        public bool IsBound { get; set; }

        public TimerServiceBinder(GoogleTimerService service)
        {
            this.service = service;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
                service.Dispose();

            disposed = true;
            base.Dispose(disposing);
        }
    }

    public class TimerServiceConnection : Java.Lang.Object, IServiceConnection
    {
        bool disposed = false;
        public TimerServiceBinder Binder { get; set; }

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event EventHandler<ServiceConnectedEventArgs> ServiceConnected = ((a, b) => { });

        public TimerServiceConnection(TimerServiceBinder binder)
        {
            if (binder != null)
                Binder = binder;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
                Binder?.Dispose();

            disposed = true;
            base.Dispose(disposing);
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            try
            {
                // The cast succeeds only for a binder from this process; for any other binder
                // nothing happens.
                var mBinder = service as TimerServiceBinder;

                if (mBinder != null)
                {
                    Binder = mBinder;
                    Binder.IsBound = true;
                    ServiceConnected(this, new ServiceConnectedEventArgs { Binder = service });

                    // The timer starts only after ServiceConnected subscribers have received the
                    // binder.
                    mBinder.Service.StartTimerUpdates();
                }
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            try
            {
                // IsBound is cleared but Binder is kept, so its Service stays reachable. If no
                // binder was ever set, the null access is caught and reported.
                Binder.IsBound = false;
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }
    }

    public class ServiceConnectedEventArgs : EventArgs
    {
        public IBinder Binder { get; set; }
    }
}
