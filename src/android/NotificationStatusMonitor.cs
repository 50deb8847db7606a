/*
 * Reports the device's network state from Android's connectivity service and relays connectivity
 * broadcasts as a plain .NET event. The state is kept in one static field. Every read of State
 * refreshes that field first, so a read is never stale.
 */
using System;
using Android.Net;
using Android.App;
using Android.Content;
using galbevan.mobile3.shared;

namespace galbevan.mobile3.android
{
    public class NetworkStatusMonitor
    {
        private static NetworkState _state;

        public NetworkStatusMonitor()
        {
        }

        public static NetworkState State
        {
            get { UpdateNetworkStatus();
                return _state; }
        }

        public static void UpdateNetworkStatus()
        {
            // Unknown is set first and is replaced on every path that finishes, so it remains only
            // if the connectivity lookup throws.
            _state = NetworkState.Unknown;
            var connectivityManager  = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            var activeConnection = connectivityManager.ActiveNetworkInfo;
            if (activeConnection != null)
            {               
                if (activeConnection.IsConnectedOrConnecting)
                {
                    // Any connected or connecting type other than Wi-Fi, such as ethernet, is
                    // reported as Mobile.
                    _state = activeConnection.Type == ConnectivityType.Wifi ? NetworkState.Wifi : NetworkState.Mobile;
                }
                else
                {
                    _state = NetworkState.Disconnected;
                }
            }
            else
            {
                _state = NetworkState.Disconnected;
            }
        }
    }

    [BroadcastReceiver]
    public class NetworkStatusBroadcastReceiver : BroadcastReceiver
    {
        public event EventHandler ConnectionStatusChanged;

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                if (this.ConnectionStatusChanged != null)
                {
                    // The event carries EventArgs.Empty, so a handler must query the state itself,
                    // for example through NetworkStatusMonitor.State.
                    this.ConnectionStatusChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }
    }
}
