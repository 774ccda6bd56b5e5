using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MelraVex.Components.Converters.EdfClasses;

namespace MelraVex.DataMgr.FileClasses
{
    /// <summary>
    /// An EDF/EDF+ file: a 256-byte header, 256 bytes per signal, then data records of 16-bit
    /// little-endian samples. With annotations it is written as EDF+C with an "EDF Annotations"
    /// signal in every record.
    /// </summary>
    public class EDFFile
    {
        public const string AnnotationsLabel = "EDF Annotations";

        public string PatientId = "X X X X";
        public string RecordingId = "Startdate X X X X";
        public DateTime StartDateTime = DateTime.Now;
        /// <summary>
        /// Seconds per data record.
        /// </summary>
        public double RecordDuration = 1;
        /// <summary>
        /// The ordinary signals; the annotation signal is not among them.
        /// </summary>
        public List<EDFSignal> Signals = new List<EDFSignal>();
        public List<EDFAnnotation> Annotations = new List<EDFAnnotation>();
        /// <summary>
        /// Size of the annotation signal in each record, in bytes (even). 0 writes plain EDF.
        /// </summary>
        public int AnnotationBytesPerRecord;

        /// <summary>
        /// Position of the "number of data records" field in the header.
        /// </summary>
        public const int RecordCountOffset = 236;

        private int SignalCount
        {
            get { return Signals.Count + (AnnotationBytesPerRecord > 0 ? 1 : 0); }
        }

        /// <summary>
        /// Number of whole records the samples fill; a shorter tail gives one more record.
        /// </summary>
        public int GetRecordCount()
        {
            int count = 0;
            foreach (var s in Signals)
            {
                if (s.SamplesPerRecord > 0)
                    count = Math.Max(count, (s.Samples.Count + s.SamplesPerRecord - 1) / s.SamplesPerRecord);
            }
            return count;
        }

        private static string Field(string value, int length)
        {
            value = value ?? "";
            if (value.Length > length)
                value = value.Substring(0, length);
            return value.PadRight(length);
        }

        /// <summary>
        /// A number in at most 8 characters, dropping decimals as needed.
        /// </summary>
        private static string Number(double value)
        {
            for (int decimals = 6; decimals >= 0; decimals--)
            {
                string s = Math.Round(value, decimals).ToString("0." + new string('#', decimals), CultureInfo.InvariantCulture);
                if (s.Length <= 8)
                    return s;
            }
            return ((long)value).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the header at the start of stream. recordCount -1 marks a file still being
        /// recorded.
        /// </summary>
        public void WriteHeader(Stream stream, long recordCount)
        {
            int ns = SignalCount;
            StringBuilder sb = new StringBuilder();
            sb.Append(Field("0", 8));
            sb.Append(Field(PatientId, 80));
            sb.Append(Field(RecordingId, 80));
            sb.Append(Field(StartDateTime.ToString("dd.MM.yy", CultureInfo.InvariantCulture), 8));
            sb.Append(Field(StartDateTime.ToString("HH.mm.ss", CultureInfo.InvariantCulture), 8));
            sb.Append(Field(((ns + 1) * 256).ToString(CultureInfo.InvariantCulture), 8));
            sb.Append(Field(AnnotationBytesPerRecord > 0 ? "EDF+C" : "", 44));
            sb.Append(Field(recordCount.ToString(CultureInfo.InvariantCulture), 8));
            sb.Append(Field(Number(RecordDuration), 8));
            sb.Append(Field(ns.ToString(CultureInfo.InvariantCulture), 4));

            List<EDFSignal> all = new List<EDFSignal>(Signals);
            if (AnnotationBytesPerRecord > 0)
            {
                all.Add(new EDFSignal
                {
                    Label = AnnotationsLabel,
                    PhysicalMinimum = -1,
                    PhysicalMaximum = 1,
                    SamplesPerRecord = AnnotationBytesPerRecord / 2
                });
            }
            foreach (var s in all) sb.Append(Field(s.Label, 16));
            foreach (var s in all) sb.Append(Field(s.TransducerType, 80));
            foreach (var s in all) sb.Append(Field(s.PhysicalDimension, 8));
            foreach (var s in all) sb.Append(Field(Number(s.PhysicalMinimum), 8));
            foreach (var s in all) sb.Append(Field(Number(s.PhysicalMaximum), 8));
            foreach (var s in all) sb.Append(Field(s.DigitalMinimum.ToString(CultureInfo.InvariantCulture), 8));
            foreach (var s in all) sb.Append(Field(s.DigitalMaximum.ToString(CultureInfo.InvariantCulture), 8));
            foreach (var s in all) sb.Append(Field(s.Prefiltering, 80));
            foreach (var s in all) sb.Append(Field(s.SamplesPerRecord.ToString(CultureInfo.InvariantCulture), 8));
            foreach (var s in all) sb.Append(Field("", 32));

            byte[] bytes = Encoding.ASCII.GetBytes(sb.ToString());
            stream.Seek(0, SeekOrigin.Begin);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Rewrites only the record count of a header already written.
        /// </summary>
        public static void UpdateRecordCount(Stream stream, long recordCount)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(Field(recordCount.ToString(CultureInfo.InvariantCulture), 8));
            stream.Seek(RecordCountOffset, SeekOrigin.Begin);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Writes data record recordIndex at its place in the file. Samples missing at the end
        /// are written as the digital value of 0. The annotations must fit AnnotationBytesPerRecord
        /// after the time-keeping TAL.
        /// </summary>
        public void WriteRecord(Stream stream, int recordIndex, IEnumerable<EDFAnnotation> annotations)
        {
            long recordSize = Signals.Sum(s => (long)s.SamplesPerRecord * 2) + AnnotationBytesPerRecord;
            stream.Seek((SignalCount + 1) * 256 + recordIndex * recordSize, SeekOrigin.Begin);

            byte[] record = new byte[recordSize];
            int pos = 0;
            foreach (var s in Signals)
            {
                int first = recordIndex * s.SamplesPerRecord;
                for (int i = 0; i < s.SamplesPerRecord; i++)
                {
                    float value = first + i < s.Samples.Count ? s.Samples[first + i] : 0f;
                    short d = s.ToDigital(value);
                    record[pos++] = (byte)(d & 0xff);
                    record[pos++] = (byte)((d >> 8) & 0xff);
                }
            }
            if (AnnotationBytesPerRecord > 0)
            {
                byte[] tk = EDFAnnotation.TimeKeepingTAL(recordIndex * RecordDuration);
                Array.Copy(tk, 0, record, pos, tk.Length);
                int apos = pos + tk.Length;
                foreach (var a in annotations)
                {
                    byte[] tal = a.ToTAL();
                    Array.Copy(tal, 0, record, apos, tal.Length);
                    apos += tal.Length;
                }
            }
            stream.Write(record, 0, record.Length);
        }

        /// <summary>
        /// Bytes needed by the annotation signal of one record holding the given annotations.
        /// </summary>
        public static int AnnotationBytes(double recordOnset, IEnumerable<EDFAnnotation> annotations)
        {
            int n = EDFAnnotation.TimeKeepingTAL(recordOnset).Length + annotations.Sum(a => a.ToTAL().Length);
            return n + (n % 2);
        }

        /// <summary>
        /// Writes the whole file. Each annotation goes into the record that holds its onset (the
        /// first or last record when it lies outside), and the annotation signal is sized to the
        /// fullest record.
        /// </summary>
        public void Save(string path)
        {
            int records = Math.Max(1, GetRecordCount());
            List<EDFAnnotation>[] perRecord = new List<EDFAnnotation>[records];
            for (int i = 0; i < records; i++)
                perRecord[i] = new List<EDFAnnotation>();
            foreach (var a in Annotations)
            {
                int idx = (int)Math.Floor(a.Onset / RecordDuration);
                perRecord[Math.Min(records - 1, Math.Max(0, idx))].Add(a);
            }

            AnnotationBytesPerRecord = 0;
            if (Annotations.Count > 0)
            {
                for (int i = 0; i < records; i++)
                    AnnotationBytesPerRecord = Math.Max(AnnotationBytesPerRecord, AnnotationBytes(i * RecordDuration, perRecord[i]));
            }

            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                WriteHeader(fs, records);
                for (int i = 0; i < records; i++)
                    WriteRecord(fs, i, perRecord[i]);
            }
        }

        private static string Read(byte[] header, ref int pos, int length)
        {
            string s = Encoding.ASCII.GetString(header, pos, length).Trim();
            pos += length;
            return s;
        }

        private static double ReadNumber(byte[] header, ref int pos, int length)
        {
            return double.Parse(Read(header, ref pos, length), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a file written to the EDF or EDF+ spec. Samples are returned in physical units,
        /// annotations without the time-keeping ones. A record count of -1 is taken from the
        /// file length.
        /// </summary>
        public static EDFFile Load(string path)
        {
            EDFFile edf = new EDFFile();
            byte[] data = System.IO.File.ReadAllBytes(path);

            int pos = 8;
            edf.PatientId = Read(data, ref pos, 80);
            edf.RecordingId = Read(data, ref pos, 80);
            string date = Read(data, ref pos, 8);
            string time = Read(data, ref pos, 8);
            DateTime start;
            if (DateTime.TryParseExact(date + " " + time, "dd.MM.yy HH.mm.ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
                edf.StartDateTime = start;
            int headerBytes = (int)ReadNumber(data, ref pos, 8);
            Read(data, ref pos, 44);
            long records = (long)ReadNumber(data, ref pos, 8);
            edf.RecordDuration = ReadNumber(data, ref pos, 8);
            int ns = (int)ReadNumber(data, ref pos, 4);

            EDFSignal[] all = new EDFSignal[ns];
            for (int i = 0; i < ns; i++) all[i] = new EDFSignal();
            for (int i = 0; i < ns; i++) all[i].Label = Read(data, ref pos, 16);
            for (int i = 0; i < ns; i++) all[i].TransducerType = Read(data, ref pos, 80);
            for (int i = 0; i < ns; i++) all[i].PhysicalDimension = Read(data, ref pos, 8);
            for (int i = 0; i < ns; i++) all[i].PhysicalMinimum = ReadNumber(data, ref pos, 8);
            for (int i = 0; i < ns; i++) all[i].PhysicalMaximum = ReadNumber(data, ref pos, 8);
            for (int i = 0; i < ns; i++) all[i].DigitalMinimum = (int)ReadNumber(data, ref pos, 8);
            for (int i = 0; i < ns; i++) all[i].DigitalMaximum = (int)ReadNumber(data, ref pos, 8);
            for (int i = 0; i < ns; i++) all[i].Prefiltering = Read(data, ref pos, 80);
            for (int i = 0; i < ns; i++) all[i].SamplesPerRecord = (int)ReadNumber(data, ref pos, 8);

            long recordSize = all.Sum(s => (long)s.SamplesPerRecord * 2);
            if (records < 0 && recordSize > 0)
                records = (data.Length - headerBytes) / recordSize;

            int offset = headerBytes;
            for (long r = 0; r < records && offset + recordSize <= data.Length; r++)
            {
                foreach (var s in all)
                {
                    int bytes = s.SamplesPerRecord * 2;
                    if (s.Label == AnnotationsLabel)
                    {
                        byte[] block = new byte[bytes];
                        Array.Copy(data, offset, block, 0, bytes);
                        edf.Annotations.AddRange(EDFAnnotation.ParseRecord(block));
                        edf.AnnotationBytesPerRecord = bytes;
                    }
                    else
                    {
                        for (int i = 0; i < s.SamplesPerRecord; i++)
                            s.Samples.Add(s.ToPhysical((short)(data[offset + 2 * i] | (data[offset + 2 * i + 1] << 8))));
                    }
                    offset += bytes;
                }
            }

            edf.Signals.AddRange(all.Where(s => s.Label != AnnotationsLabel));
            return edf;
        }
    }
}
