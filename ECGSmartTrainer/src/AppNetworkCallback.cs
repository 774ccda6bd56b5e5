using Android.Content;
using Android.Net;
using Xamarin.Essentials;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Keeps the "connectivity" preference that MainActivity sets at creation up to date while the
    /// app runs. Screens that listen to preference changes (the settings' offline label and the
    /// course link rows) follow it.
    /// </summary>
    public class AppNetworkCallback : ConnectivityManager.NetworkCallback
    {
        private readonly Context _context;

        public AppNetworkCallback(Context context)
        {
            _context = context;
        }

        public override void OnAvailable(Network network)
        {
            base.OnAvailable(network);
            Preferences.Set(_context.Resources.GetString(Resource.String.connectivity), true);
        }

        public override void OnLost(Network network)
        {
            base.OnLost(network);
            Preferences.Set(_context.Resources.GetString(Resource.String.connectivity), false);
        }
    }
}
