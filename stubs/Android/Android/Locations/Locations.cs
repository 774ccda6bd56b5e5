// Stand-in for the Android host: location; fixes come from the host (Host.DeliverLocation).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;

namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);

        void OnProviderDisabled(string provider);

        void OnProviderEnabled(string provider);

        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class Location : Java.Lang.Object
    {
        private float accuracy;
        private float speed;

        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public bool HasAccuracy { get; private set; }

        public bool HasSpeed { get; private set; }

        public float Accuracy
        {
            get { return accuracy; }
            set
            {
                accuracy = value;
                HasAccuracy = true;
            }
        }

        public float Speed
        {
            get { return speed; }
            set
            {
                speed = value;
                HasSpeed = true;
            }
        }

        public float DistanceTo(Location dest)
        {
            // A spherical haversine with the mean Earth radius, so results can differ slightly
            // from Android, which uses the WGS84 ellipsoid.
            const double R = 6371008.8;
            double lat1 = Latitude * Math.PI / 180;
            double lat2 = dest.Latitude * Math.PI / 180;
            double dLat = lat2 - lat1;
            double dLon = (dest.Longitude - Longitude) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return (float)(2 * R * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }

        public override string ToString()
        {
            return "Location[" + Provider + " " + Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + ","
                + Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]";
        }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";

        internal static readonly LocationManager Instance = new LocationManager();

        private readonly List<KeyValuePair<string, ILocationListener>> listeners = new List<KeyValuePair<string, ILocationListener>>();

        public IList<string> AllProviders
        {
            get { return new List<string> { PassiveProvider, GpsProvider, NetworkProvider }; }
        }

        public bool IsLocationEnabled
        {
            // Always true here; Android reports the device's location setting.
            get { return true; }
        }

        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            lock (listeners)
            {
                // minTimeMs and minDistanceM are ignored, so every fix for the provider is passed
                // on; registering the same listener again adds a second entry, where Android
                // replaces the old request.
                listeners.Add(new KeyValuePair<string, ILocationListener>(provider, listener));
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners)
            {
                listeners.RemoveAll(l => l.Value == listener);
            }
        }

        internal void Deliver(Location location)
        {
            List<ILocationListener> targets;
            lock (listeners)
            {
                targets = listeners.Where(l => l.Key == location.Provider).Select(l => l.Value).ToList();
            }
            foreach (ILocationListener listener in targets)
            {
                Host.Post(() => listener.OnLocationChanged(location), 0);
            }
        }
    }
}
