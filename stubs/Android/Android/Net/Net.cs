// Stand-in for the Android host: connectivity; the network is there unless the host takes it away.
using System.Collections.Generic;
using Android.App;

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri FromParts(string scheme, string ssp, string fragment)
        {
            // Parts are joined without encoding, unlike Android, which encodes the ssp and
            // fragment.
            return new Uri(scheme + ":" + ssp + (fragment == null ? string.Empty : "#" + fragment));
        }

        internal static Uri Parse(string text)
        {
            return new Uri(text);
        }

        public override string ToString()
        {
            return text;
        }
    }

    public enum TransportType
    {
        Cellular = 0,
        Wifi = 1
    }

    public enum NetCapability
    {
        Internet = 12
    }

    public class NetworkRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// Capability and transport are ignored, so every request hears of every change of the
            /// one simulated network.
            /// </summary>
            public Builder AddCapability(NetCapability capability)
            {
                return this;
            }

            public Builder AddTransportType(TransportType transportType)
            {
                return this;
            }

            public NetworkRequest Build()
            {
                return new NetworkRequest();
            }
        }
    }

    public class Network : Java.Lang.Object
    {
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal static bool Connected = true;

        public bool IsConnected
        {
            get { return Connected; }
        }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo
        {
            // Never null here: when disconnected IsConnected is false, whereas Android returns
            // null for no active network.
            get { return new NetworkInfo(); }
        }

        private static readonly List<NetworkCallback> callbacks = new List<NetworkCallback>();

        public void RequestNetwork(NetworkRequest request, NetworkCallback networkCallback)
        {
            lock (callbacks)
            {
                callbacks.Add(networkCallback);
            }
            if (NetworkInfo.Connected)
            {
                Host.Post(() => networkCallback.OnAvailable(new Network()), 0);
            }
        }

        /// <summary>The network comes or goes: every callback the app requested hears of it.</summary>
        internal static void SetConnected(bool connected)
        {
            NetworkInfo.Connected = connected;
            List<NetworkCallback> targets;
            lock (callbacks)
            {
                targets = new List<NetworkCallback>(callbacks);
            }
            foreach (NetworkCallback callback in targets)
            {
                if (connected)
                {
                    Host.Post(() => callback.OnAvailable(new Network()), 0);
                }
                else
                {
                    Host.Post(() => callback.OnLost(new Network()), 0);
                }
            }
        }

        public class NetworkCallback : Java.Lang.Object
        {
            public virtual void OnAvailable(Network network)
            {
            }

            public virtual void OnLost(Network network)
            {
            }
        }
    }
}
