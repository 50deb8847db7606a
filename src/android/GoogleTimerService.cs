/*
 * Runs a sticky Android service that keeps a one-second timer and a Google Play services location
 * client. OnStartCommand builds both but leaves the timer disabled. Ticks begin only when a client
 * binds through TimerServiceBinder and the connection calls StartTimerUpdates. Once the location
 * client connects, OnConnected asks for high-accuracy fixes, and each fix is copied into the
 * shared CoordinateUtility.CurrentPosition through LocationExtension. Every tick passes the
 * service to SharedTimerLogic.OnTick and repairs the location client if the connection was lost.
 */
using System;
using Android.App;
using Android.Locations;
using Android.OS;
using Android.Gms.Common;
using Android.Gms.Location;
using Android.Gms.Maps.Model;
using galbevan.mobile3.shared;
using Android.Content;
using galbevan.mobile3.android;
using System.Timers;
using AndroidLocation = Android.Locations.Location;

namespace galbevan.mobile3.android
{
    [Service]
    public class GoogleTimerService : Service,
                                        IGooglePlayServicesClientConnectionCallbacks,
                                        IGooglePlayServicesClientOnConnectionFailedListener,
                                        ILocationListener
    {
        /// <summary>
        /// Holds the binder from the latest OnBind; each bind replaces it.
        /// </summary>
        IBinder binder;
        LocationClient locClient;
        /// <summary>
        /// Lets Dispose release the timer, binder and location client only once, however often it
        /// is called.
        /// </summary>
        bool disposed = false;
        /// <summary>
        /// Null after UnHookTimer until OnStartCommand or StartTimerUpdates builds a new one.
        /// </summary>
        private Timer ServiceTimer { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                ServiceTimer?.Dispose();
                binder?.Dispose();
                locClient?.Dispose();
            }

            disposed = true;
            base.Dispose(disposing);
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                // FinishedLoading is a one-shot callback: the first start after it is set passes
                // this service to it, then clears it so later starts do not call it again.
                if (ActivityBridge.FinishedLoading != null)
                {
                    ActivityBridge.FinishedLoading(this);
                    ActivityBridge.FinishedLoading = null;
                }

                // On a repeated start command the earlier timer is stopped and unsubscribed and
                // the old location client disconnected, so ticks and location callbacks are not
                // doubled.
                if (ServiceTimer != null)
                    UnHookTimer();

                locClient = new LocationClient(Android.App.Application.Context, this, this);
                locClient.Connect();

                // Created disabled, so ticks begin only when StartTimerUpdates runs from the bound
                // connection.
                ServiceTimer = new Timer(1000) {Enabled = false};
                ServiceTimer.Elapsed += TimerEvent;
            }
            catch (Exception e)
            {
                Insightful.Report(e);
            }
            // Sticky asks Android to recreate the service after it is killed, which runs
            // OnStartCommand again.
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            try
            {
                binder = new TimerServiceBinder(this);
                return binder;
            }
            catch (Exception e)
            {
                Insightful.Report(e);
            }
            return null;
        }

        public void OnConnectionFailed(ConnectionResult result) { }

        /// <summary>
        /// Updates are requested here, once Connect has succeeded, because a client that is not
        /// connected cannot accept the request.
        /// </summary>
        public void OnConnected(Bundle connectionHint)
        {
            try
            {
                using (var locReq = new LocationRequest())
                {
                    locReq.SetPriority(LocationRequest.PriorityHighAccuracy);
                    // Fixes come at most every 500 ms, aiming for one per second to match the
                    // timer period.
                    locReq.SetFastestInterval(500);
                    locReq.SetInterval(1000);
                    locClient.RequestLocationUpdates(locReq, this);
                }
            }
            catch (Exception e)
            {
                Insightful.Report(e);
            }
        }

        public void OnDisconnected() {}

        public void OnLocationChanged(AndroidLocation location)
        {
            try
            {
                // The shared position is created on the first fix and then updated in place, so
                // every holder of that XPosition sees the new values.
                if (CoordinateUtility.CurrentPosition == null)
                    CoordinateUtility.CurrentPosition = new XPosition();

                CoordinateUtility.CurrentPosition.UpdateProperties(location);
            }
            catch (Exception e)
            {
                Insightful.Report(e);
            }
        }

        public void StartTimerUpdates()
        {
            try
            {
                // If ServiceTimer is null, for example after UnHookTimer, this line throws. The
                // catch then logs the event and builds a running timer with the same handler.
                ServiceTimer.Enabled = true;
                ServiceTimer.Start();
            }
            catch
            {
                Insightful.Track("StartTimerUpdatesStartError");
                ServiceTimer = new Timer(1000) { Enabled = true };
                ServiceTimer.Elapsed += TimerEvent;
                ServiceTimer.Start();
            }
        }

        /// <summary>
        /// Expects ServiceTimer to be non-null, since Stop is called on it unguarded. After this
        /// runs no ticks fire until a new timer is built.
        /// </summary>
        public void UnHookTimer()
        {
            ServiceTimer.Stop();
            ServiceTimer.Enabled = false;
            ServiceTimer.Elapsed -= TimerEvent;
            ServiceTimer = null;

            // Updates are removed only from a connected client; a client that is still connecting
            // is left alone.
            if (locClient.IsConnected)          
            {
                locClient.RemoveLocationUpdates(this);
                locClient.Disconnect();         
            }
        }

        /// <summary>
        /// Raised by System.Timers.Timer on a thread-pool thread, not the UI thread.
        /// </summary>
        void TimerEvent(object sender, ElapsedEventArgs e) 
        {
            try
            {
                SharedTimerLogic.OnTick(this);

                // Each tick repairs the location client: one is made if missing and connected if
                // it dropped. A successful connection runs OnConnected, which requests updates
                // again.
                if (locClient == null)
                {
                    locClient = new LocationClient(Android.App.Application.Context, this, this);
                }

                if (!locClient.IsConnected)
                {
                    locClient.Connect();
                }
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }
    }

    public static class LocationExtension
    {
        /// <summary>
        /// TimeStamp is the device's UTC clock in ticks at the moment of copying, not the time
        /// carried by the fix.
        /// </summary>
        public static void UpdateProperties(this XPosition position, AndroidLocation loc)
        {
            position.Latitude = loc.Latitude;
            position.Longitude = loc.Longitude;
            position.Accuracy = loc.Accuracy;
            position.Altitude = loc.Altitude;
            position.Bearing = loc.Bearing;
            position.Speed = loc.Speed;
            position.TimeStamp = DateTime.UtcNow.Ticks;
        }
    }
}
