// Stand-in for the Android host: Bluetooth; bonded devices are the ones the host registers, and a socket talks to the stream the host's device gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Android.Bluetooth
{
    public enum State
    {
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13
    }

    public sealed class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter
        {
            get { return BluetoothAdapter.DefaultAdapter; }
        }
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        private static readonly BluetoothAdapter adapter = new BluetoothAdapter();
        private readonly List<BluetoothDevice> bonded = new List<BluetoothDevice>();

        public static BluetoothAdapter DefaultAdapter
        {
            get { return adapter; }
        }

        public bool IsEnabled
        {
            // Always on here, where Android reports the adapter's actual state.
            get { return true; }
        }

        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                lock (bonded)
                {
                    return bonded.ToList();
                }
            }
        }

        public BluetoothDevice GetRemoteDevice(string address)
        {
            lock (bonded)
            {
                // Any string is accepted, where Android throws on a malformed address; an address
                // not bonded yields a device whose sockets throw on Connect.
                return bonded.FirstOrDefault(d => string.Equals(d.Address, address, StringComparison.OrdinalIgnoreCase))
                    ?? new BluetoothDevice(null, address, null);
            }
        }

        public bool CancelDiscovery()
        {
            return true;
        }

        internal static void AddBonded(BluetoothDevice device)
        {
            lock (adapter.bonded)
            {
                adapter.bonded.RemoveAll(d => d.Address == device.Address);
                adapter.bonded.Add(device);
            }
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        private readonly Func<Stream> connect;

        internal BluetoothDevice(string name, string address, Func<Stream> connect)
        {
            Name = name;
            Address = address;
            this.connect = connect;
        }

        public string Name { get; }

        public string Address { get; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid)
        {
            // The UUID is ignored, and the input and output streams of the socket are one and the
            // same stream, where Android gives two.
            return new BluetoothSocket(this, connect);
        }

        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid)
        {
            return new BluetoothSocket(this, connect);
        }
    }

    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private readonly Func<Stream> connect;
        private Stream stream;

        internal BluetoothSocket(BluetoothDevice device, Func<Stream> connect)
        {
            RemoteDevice = device;
            this.connect = connect;
        }

        public BluetoothDevice RemoteDevice { get; }

        public bool IsConnected
        {
            get { return stream != null; }
        }

        public Stream InputStream
        {
            get { return stream; }
        }

        public Stream OutputStream
        {
            get { return stream; }
        }

        public void Connect()
        {
            if (connect == null)
            {
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            }
            stream = connect();
        }

        public Task ConnectAsync()
        {
            return Task.Run(() => Connect());
        }

        public void Close()
        {
            stream?.Dispose();
            stream = null;
        }

        protected override void Dispose(bool disposing)
        {
            Close();
        }
    }
}
