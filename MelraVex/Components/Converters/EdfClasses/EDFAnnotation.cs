using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MelraVex.Components.Converters.EdfClasses
{
    /// <summary>
    /// One EDF+ annotation: onset and duration in seconds from the file start, and a text. On disk
    /// it is a TAL: "+onset[\x15duration]\x14text\x14\0", UTF-8.
    /// </summary>
    public class EDFAnnotation
    {
        public double Onset;
        public double Duration;
        public string Text;

        public EDFAnnotation(double onset, double duration, string text)
        {
            Onset = onset;
            Duration = duration;
            Text = text;
        }

        private static string FormatTime(double seconds, bool signed)
        {
            string s = seconds.ToString("0.######", CultureInfo.InvariantCulture);
            return signed && seconds >= 0 ? "+" + s : s;
        }

        /// <summary>
        /// The separators 0, 20 and 21 may not occur in a text, so they are replaced by spaces.
        /// </summary>
        public byte[] ToTAL()
        {
            StringBuilder sb = new StringBuilder(FormatTime(Onset, true));
            if (Duration > 0)
                sb.Append('\x15').Append(FormatTime(Duration, false));
            sb.Append('\x14');
            sb.Append((Text ?? "").Replace('\0', ' ').Replace('\x14', ' ').Replace('\x15', ' '));
            sb.Append('\x14').Append('\0');
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        /// <summary>
        /// The time-keeping TAL that opens the annotation signal of every data record.
        /// </summary>
        public static byte[] TimeKeepingTAL(double recordOnset)
        {
            return Encoding.UTF8.GetBytes(FormatTime(recordOnset, true) + "\x14\x14\0");
        }

        /// <summary>
        /// Reads the TALs of one record's annotation signal. The first TAL's empty annotation is
        /// the record's time stamp; empty texts are skipped, every other text becomes an annotation.
        /// </summary>
        public static List<EDFAnnotation> ParseRecord(byte[] block)
        {
            List<EDFAnnotation> result = new List<EDFAnnotation>();
            int start = 0;
            while (start < block.Length && block[start] != 0)
            {
                int end = Array.IndexOf(block, (byte)0, start);
                if (end < 0)
                    end = block.Length;
                string tal = Encoding.UTF8.GetString(block, start, end - start);
                start = end + 1;

                string[] parts = tal.Split('\x14');
                string[] times = parts[0].Split('\x15');
                double onset = double.Parse(times[0], CultureInfo.InvariantCulture);
                double duration = times.Length > 1 && times[1].Length > 0 ? double.Parse(times[1], CultureInfo.InvariantCulture) : 0;
                for (int i = 1; i < parts.Length; i++)
                {
                    if (parts[i].Length == 0)
                        continue;
                    result.Add(new EDFAnnotation(onset, duration, parts[i]));
                }
            }
            return result;
        }
    }
}
