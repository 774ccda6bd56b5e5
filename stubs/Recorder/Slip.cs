// Stand-in for the two Bluetooth ECG recorders: RFC1055 (SLIP) framing of the CR2 link.
using System.Collections.Generic;

namespace RecorderStandIn
{
    internal sealed class Slip
    {
        private const byte End = 0xC0;
        private const byte Esc = 0xDB;
        private const byte EscEnd = 0xDC;
        private const byte EscEsc = 0xDD;

        private readonly List<byte> current = new List<byte>();
        private bool escaped;

        public static byte[] Encode(IList<byte> payload)
        {
            List<byte> buf = new List<byte> { End };
            foreach (byte b in payload)
            {
                if (b == End)
                {
                    buf.Add(Esc);
                    buf.Add(EscEnd);
                }
                else if (b == Esc)
                {
                    buf.Add(Esc);
                    buf.Add(EscEsc);
                }
                else
                {
                    buf.Add(b);
                }
            }
            buf.Add(End);
            return buf.ToArray();
        }

        /// <summary>
        /// Feeds received bytes; returns the packets they complete.
        /// </summary>
        public List<byte[]> Feed(byte[] data)
        {
            List<byte[]> packets = new List<byte[]>();
            foreach (byte b in data)
            {
                if (b == End)
                {
                    if (current.Count > 0)
                        packets.Add(current.ToArray());
                    current.Clear();
                    escaped = false;
                }
                else if (escaped)
                {
                    current.Add(b == EscEnd ? End : b == EscEsc ? Esc : b);
                    escaped = false;
                }
                else if (b == Esc)
                {
                    escaped = true;
                }
                else
                {
                    current.Add(b);
                }
            }
            return packets;
        }
    }
}
