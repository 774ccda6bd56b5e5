/*
 * Keeps one serial link to a recorder and restores it when it drops. ConnectAsync opens a socket
 * and starts a read loop on a pool thread; when that loop's stream ends without Disconnect having
 * been called, ReconnectAsync runs up to 20 timed trials of the same open path. The socket and
 * stream fields are shared by the connect, read, write and close paths, and Close nulls both,
 * which is how an old read loop and Write tell that their link is gone. Disconnect sets a flag
 * before closing so that neither the ending read loop nor a waiting reconnect brings the link
 * back.
 */
using Android.Bluetooth;
using Java.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Serial (RFCOMM) link to a recorder by its address. Reads run in a loop on a pool thread and
    /// are handed on as DataReceived. Every state change appends to a history list that is passed
    /// to StateChanged, so listeners can read transitions:
    /// connect IDLE, CONNECTING, CONNECTED; a lost link CONNECTED, RECONNECTING; each reconnect trial
    /// DISCONNECTING, IDLE, CONNECTING and then CONNECTED, or RECONNECTING again when it fails.
    /// </summary>
    public class BluetoothWrapper
    {
        private const string TAG = "BluetoothWrapper";
        private static readonly UUID SPP_UUID = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
        private const int READ_BUFFER_SIZE = 1024;
        private const int RECONNECT_TRIALS = 20;
        private const int RECONNECT_DELAY_MS = 3000;

        private string address;
        private BluetoothSocket socket;
        private Stream stream;
        private readonly object sync = new object();
        /// <summary>
        /// Starts with IDLE, so the first history a listener sees already shows IDLE followed by
        /// CONNECTING.
        /// </summary>
        private readonly List<BluetoothWrapperState> states = new List<BluetoothWrapperState> { BluetoothWrapperState.IDLE };
        private bool disconnectRequested;

        public event Action<byte[]> DataReceived;
        public event Action<List<BluetoothWrapperState>> StateChanged;
        public event Action ReconnectTrialFailed;
        public event Action ReconnectStopped;

        public void SetAddress(string address)
        {
            this.address = address;
        }

        /// <summary>
        /// Returns 0 when connected, 1 when the socket could not be opened.
        /// </summary>
        public async Task<int> ConnectAsync()
        {
            disconnectRequested = false;
            if (await OpenAsync())
            {
                return 0;
            }
            // OpenAsync has already added CONNECTING, so a failed connect leaves the history
            // ending CONNECTING, IDLE.
            SetState(BluetoothWrapperState.IDLE);
            return 1;
        }

        public void Disconnect()
        {
            // Set before Close, because closing the socket ends the read loop, which checks this
            // flag before reconnecting.
            disconnectRequested = true;
            SetState(BluetoothWrapperState.DISCONNECTING);
            Close();
            SetState(BluetoothWrapperState.IDLE);
        }

        /// <summary>
        /// Sends bytes to the recorder. Returns false when there is no link.
        /// </summary>
        public bool Write(byte[] data)
        {
            // Read once into a local, so a Close on another thread that nulls the field cannot
            // break the write; the lock keeps writers from interleaving bytes.
            Stream s = stream;
            if (s == null)
                return false;
            try
            {
                lock (s)
                {
                    s.Write(data, 0, data.Length);
                    s.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error(TAG, "write error: " + ex.Message);
                return false;
            }
        }

        private async Task<bool> OpenAsync()
        {
            SetState(BluetoothWrapperState.CONNECTING);
            try
            {
                BluetoothAdapter adapter = BluetoothAdapter.DefaultAdapter;
                BluetoothDevice device = adapter.GetRemoteDevice(address);
                // Discovery is cancelled before connecting because a running discovery slows down
                // Bluetooth connections.
                adapter.CancelDiscovery();
                BluetoothSocket newSocket = device.CreateRfcommSocketToServiceRecord(SPP_UUID);
                await newSocket.ConnectAsync();
                // Assigned only after ConnectAsync succeeds, so a failed open never leaves a
                // half-open socket in the fields.
                socket = newSocket;
                stream = newSocket.InputStream;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error(TAG, "connection error: " + ex.Message);
                Close();
                return false;
            }
            SetState(BluetoothWrapperState.CONNECTED);
            // The loop gets this exact stream so that, when it ends, it can compare it with the
            // current field and see whether it has been replaced.
            Stream readStream = stream;
            _ = Task.Run(() => ReadLoop(readStream));
            return true;
        }

        private void ReadLoop(Stream readStream)
        {
            byte[] buffer = new byte[READ_BUFFER_SIZE];
            while (true)
            {
                int count;
                try
                {
                    count = readStream.Read(buffer, 0, buffer.Length);
                }
                catch (Exception)
                {
                    // A read error ends the loop in the same way as end of stream, which returns 0
                    // or less.
                    count = -1;
                }
                if (count <= 0)
                    break;
                byte[] data = new byte[count];
                // Copied because the buffer is reused by the next read; DataReceived runs on this
                // pool thread.
                Array.Copy(buffer, data, count);
                DataReceived?.Invoke(data);
            }

            // The loop of a replaced stream ends quietly; only the current link reconnects.
            if (!disconnectRequested && readStream == stream)
            {
                _ = ReconnectAsync();
            }
        }

        private async Task ReconnectAsync()
        {
            SetState(BluetoothWrapperState.RECONNECTING);
            // With 20 trials and a 3000 ms wait before each, the link is given up after at least
            // 60 s.
            for (int trial = 0; trial < RECONNECT_TRIALS; trial++)
            {
                SetState(BluetoothWrapperState.DISCONNECTING);
                Close();
                SetState(BluetoothWrapperState.IDLE);
                await Task.Delay(RECONNECT_DELAY_MS);
                // A Disconnect made during the wait ends the trials without raising
                // ReconnectStopped.
                if (disconnectRequested)
                    return;
                // A successful open starts a new read loop, which starts its own reconnect if that
                // link drops too.
                if (await OpenAsync())
                    return;
                SetState(BluetoothWrapperState.RECONNECTING);
                ReconnectTrialFailed?.Invoke();
            }
            SetState(BluetoothWrapperState.IDLE);
            ReconnectStopped?.Invoke();
        }

        private void Close()
        {
            try
            {
                socket?.Close();
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error(TAG, "close error: " + ex.Message);
            }
            // Nulled even when Close throws, so Write returns false and an old read loop sees that
            // its stream is no longer current.
            socket = null;
            stream = null;
        }

        private void SetState(BluetoothWrapperState state)
        {
            List<BluetoothWrapperState> history;
            lock (sync)
            {
                states.Add(state);
                history = new List<BluetoothWrapperState>(states);
            }
            // Raised outside the lock with a copy, so listeners can keep the list and can call
            // back into this class without deadlocking.
            StateChanged?.Invoke(history);
        }
    }
}
