using System;
using Android.App;
using Android.Content;
using Android.Net;
using galbevan.mobile3.shared;

namespace galbevan.mobile3.android
{
    /// <summary>
    /// Keeps AppData.IsConnected in step with the network: read once at start, then again on each
    /// connectivity broadcast.
    /// </summary>
    public static class Reachability
    {
        static NetworkStatusBroadcastReceiver receiver;

        public static void Start()
        {
            update(null, EventArgs.Empty);
            receiver = new NetworkStatusBroadcastReceiver();
            receiver.ConnectionStatusChanged += update;
            Application.Context.RegisterReceiver(receiver, new IntentFilter(ConnectivityManager.ConnectivityAction));
        }

        static void update(object sender, EventArgs e)
        {
            AppData.IsConnected = NetworkStatusMonitor.State != NetworkState.Disconnected;
        }
    }
}
