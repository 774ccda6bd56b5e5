// Stand-in for the two Bluetooth ECG recorders: the two-way byte stream of one Bluetooth link.
using System;
using System.Collections.Concurrent;
using System.IO;

namespace RecorderStandIn
{
    /// <summary>
    /// What the app reads is what the recorder sent; what the app writes goes to the recorder.
    /// Closing it ends the link for both sides.
    /// </summary>
    internal sealed class RecorderLink : Stream
    {
        private readonly BlockingCollection<byte[]> toApp = new BlockingCollection<byte[]>();
        private byte[] pending;
        private int pendingPos;

        public event Action<byte[]> Received;
        public event Action Closed;

        public bool IsClosed { get; private set; }

        public void Send(byte[] data)
        {
            if (!IsClosed)
            {
                try
                {
                    toApp.Add(data);
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (pending == null || pendingPos >= pending.Length)
            {
                try
                {
                    pending = toApp.Take();
                }
                catch (InvalidOperationException)
                {
                    return 0;
                }
                pendingPos = 0;
            }
            int n = Math.Min(count, pending.Length - pendingPos);
            Array.Copy(pending, pendingPos, buffer, offset, n);
            pendingPos += n;
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (IsClosed)
                throw new IOException("link closed");
            byte[] data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            Received?.Invoke(data);
        }

        /// <summary>
        /// Closing completes the queue, but chunks already sent stay readable: Read hands them out
        /// and then returns 0, and Write throws IOException, where a disposed .NET stream throws
        /// ObjectDisposedException from both.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsClosed)
            {
                IsClosed = true;
                toApp.CompleteAdding();
                Closed?.Invoke();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
