using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Util;
using MelraVex.Common;
using MelraVex.Components.Converters.EdfClasses;
using MelraVex.DataMgr.FileClasses;

namespace ECGSmartTrainer
{
    /// <summary>
    /// A session recording kept in memory as an EDF+ file: one signal per recorder channel, all at
    /// one sampling rate, and annotations for breaks, comments, episodes and notifications.
    /// ECG is stored in mV (±20), accelerometer axes in g (±16), other channels as raw values.
    /// </summary>
    public class EDFObject
    {
        private const string TAG = "EDFObject";
        private const string EcgLabelPrefix = "ECG ";

        /// <summary>
        /// Guards the samples and annotations: data arrives on the recorder thread while the
        /// autosave and the UI read them.
        /// </summary>
        internal readonly object Sync = new object();
        internal EDFFile File { get; private set; }
        private List<Curve> curves;

        public float SamplingRate { get; private set; }

        public int ChanelsCount
        {
            get { return curves.Count; }
        }

        public int ECGChanelsCount
        {
            get { return curves.Count(c => c.Type == CurveType.Dii || c.Type == CurveType.Filtered_ECG_Curve); }
        }

        /// <summary>
        /// Seconds of signal recorded so far.
        /// </summary>
        public double LastSampleTime
        {
            get
            {
                lock (Sync)
                {
                    return File.Signals.Count > 0 ? File.Signals[0].Samples.Count / (double)SamplingRate : 0;
                }
            }
        }

        /// <summary>
        /// An empty recording of what the device streams.
        /// </summary>
        public EDFObject(ECGDevice device)
        {
            curves = new List<Curve>();
            for (int i = 0; i < device.GetChannelsCount(); i++)
            {
                CurveSubType subType = device.GetChannelState(i).CurveSubType;
                curves.Add(MakeCurve(subType, device.SamplingFrequency));
            }
            Init(device.SamplingFrequency);
        }

        /// <summary>
        /// An empty recording with the channels of source, as a recorder replaying source streams
        /// them: its ECG is already filtered.
        /// </summary>
        public EDFObject(EDFObject source)
        {
            curves = source.curves.Select(c => MakeCurve(c.SubType, source.SamplingRate)).ToList();
            Init(source.SamplingRate);
        }

        /// <summary>
        /// Reads an EDF or EDF+ file. Its ECG channels become Dii curves; ECG in uV is turned into
        /// mV.
        /// </summary>
        public EDFObject(string filePath)
        {
            File = EDFFile.Load(filePath);
            SamplingRate = File.Signals.Count > 0 ? (float)(File.Signals[0].SamplesPerRecord / File.RecordDuration) : 0;
            curves = new List<Curve>();
            foreach (var s in File.Signals)
            {
                string name = s.Label.StartsWith(EcgLabelPrefix) ? s.Label.Substring(EcgLabelPrefix.Length) : s.Label;
                CurveSubType subType;
                if (!Enum.TryParse(name, out subType) || !Enum.IsDefined(typeof(CurveSubType), subType))
                    subType = CurveSubType.Unknown;

                string dimension = s.PhysicalDimension.Trim();
                if (dimension == "uV")
                {
                    for (int i = 0; i < s.Samples.Count; i++)
                        s.Samples[i] *= 0.001f;
                    s.PhysicalDimension = "mV";
                    s.PhysicalMinimum *= 0.001;
                    s.PhysicalMaximum *= 0.001;
                }
                bool ecg = IsEcg(subType) || (subType == CurveSubType.Unknown && (dimension == "mV" || dimension == "uV"));
                CurveType type = ecg ? CurveType.Dii : TypeOf(subType);
                CurveUnits units = ecg ? CurveUnits.CURVE_YUNITS_MV : dimension == "g" ? CurveUnits.CURVE_YUNITS_G : CurveUnits.CURVE_YUNITS_NONE;
                curves.Add(new Curve(type, subType, units, SamplingRate, s.Label));
            }
        }

        private static bool IsEcg(CurveSubType subType)
        {
            return subType >= CurveSubType.I && (int)subType < 7000;
        }

        private static CurveType TypeOf(CurveSubType subType)
        {
            switch (subType)
            {
                case CurveSubType.Resp:
                    return CurveType.Breath;
                case CurveSubType.AccelX:
                    return CurveType.HorizontalAccel;
                case CurveSubType.AccelY:
                case CurveSubType.AccelZ:
                    return CurveType.Accel;
                default:
                    return IsEcg(subType) ? CurveType.Filtered_ECG_Curve : CurveType.Unknown;
            }
        }

        private static Curve MakeCurve(CurveSubType subType, float frequency)
        {
            if (IsEcg(subType))
                return new Curve(CurveType.Filtered_ECG_Curve, subType, CurveUnits.CURVE_YUNITS_MV, frequency, EcgLabelPrefix + subType);
            CurveType type = TypeOf(subType);
            CurveUnits units = type == CurveType.HorizontalAccel || type == CurveType.Accel ? CurveUnits.CURVE_YUNITS_G : CurveUnits.CURVE_YUNITS_NONE;
            return new Curve(type, subType, units, frequency, subType.ToString());
        }

        /// <summary>
        /// A data record lasts the fewest whole seconds (up to 10) that hold a whole number of
        /// samples, e.g. 1 s at 250 Hz, 2 s at 62.5 Hz.
        /// </summary>
        private void Init(float samplingRate)
        {
            SamplingRate = samplingRate;
            int duration = 1;
            for (int d = 1; d <= 10; d++)
            {
                if (Math.Abs(samplingRate * d - Math.Round(samplingRate * d)) < 1e-3)
                {
                    duration = d;
                    break;
                }
            }
            int samplesPerRecord = (int)Math.Round(samplingRate * duration);

            File = new EDFFile { RecordDuration = duration };
            foreach (var c in curves)
            {
                EDFSignal s = new EDFSignal { Label = c.Name, SamplesPerRecord = samplesPerRecord };
                if (c.Units == CurveUnits.CURVE_YUNITS_MV)
                {
                    s.PhysicalDimension = "mV";
                    s.PhysicalMinimum = -20;
                    s.PhysicalMaximum = 20;
                }
                else if (c.Units == CurveUnits.CURVE_YUNITS_G)
                {
                    s.PhysicalDimension = "g";
                    s.PhysicalMinimum = -16;
                    s.PhysicalMaximum = 16;
                }
                File.Signals.Add(s);
            }
        }

        public List<Curve> GetBlankCurves()
        {
            return new List<Curve>(curves);
        }

        /// <summary>
        /// A copy of every channel's samples.
        /// </summary>
        public float[][] GetRawData()
        {
            lock (Sync)
            {
                return File.Signals.Select(s => s.Samples.ToArray()).ToArray();
            }
        }

        public void Device_onDataParsed(float[][] data)
        {
            lock (Sync)
            {
                for (int i = 0; i < File.Signals.Count && i < data.Length; i++)
                    File.Signals[i].Samples.AddRange(data[i]);
            }
        }

        private void AddAnnotation(double time, double duration, string text)
        {
            lock (Sync)
            {
                File.Annotations.Add(new EDFAnnotation(time, duration, text));
            }
        }

        /// <summary>
        /// A gap in the stream reported by the recorder: its duration and the packet numbers on
        /// both sides.
        /// </summary>
        public void AddBreakPoint(double time, float duration, uint lastPacketBeforeBreak, uint firstPacketAfterBreak)
        {
            AddAnnotation(time, duration, String.Format(CultureInfo.InvariantCulture, "BREAK {0} {1}", lastPacketBeforeBreak, firstPacketAfterBreak));
        }

        /// <summary>
        /// A lost connection of the given duration in seconds.
        /// </summary>
        public void AddBreakPoint(double time, double duration)
        {
            AddAnnotation(time, duration, "BREAK");
        }

        public void AddCommentPoint(double time, string text)
        {
            AddAnnotation(time, 0, text);
        }

        public void AddEpisodePoint(ECGEpisodeListItem episode, double time)
        {
            string text;
            if (episode.PointType == ECGPointType.Moment)
                text = String.Format("MOMENT {0} {1}", episode.MomentType, episode.Value).TrimEnd();
            else if (episode.NonECGEpisodeType != NonECGEpisodeEnum.None)
                text = String.Format("{0} {1} {2}", episode.NonECGEpisodeType, episode.PointType, episode.Value).TrimEnd();
            else
                text = String.Format("EPISODE {0} {1}", episode.EpisodeType, episode.PointType);
            AddAnnotation(time, 0, text);
        }

        public void AddNotificationPoint(TrainingEvent trainingEvent, double time)
        {
            AddAnnotation(time, 0, "NOTIFICATION " + trainingEvent);
        }

        /// <summary>
        /// EDF+ recording field: start date, admin code (the training id), technician, equipment,
        /// then "Emulation" and "BackToBase" when they apply.
        /// </summary>
        internal static string MakeRecordingId(int trainingId, DateTime start, bool isEmulation, bool backToBase)
        {
            string id = String.Format(CultureInfo.InvariantCulture, "Startdate {0} {1} X ECGSmartTrainer",
                start.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture).ToUpperInvariant(), trainingId);
            if (isEmulation)
                id += " Emulation";
            if (backToBase)
                id += " BackToBase";
            return id;
        }

        /// <summary>
        /// Folder of the app's EDF files, created on demand.
        /// </summary>
        internal static string GetFolder(string name)
        {
            string dir = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Writes the recording to the app's edf folder and returns the full path, or an empty
        /// string when it could not be written.
        /// </summary>
        public string Save(int? courseId, int trainingId, DateTime start, bool isEmulation, bool backToBase)
        {
            string name = String.Format(CultureInfo.InvariantCulture, "{0}{1}_{2}_{3:yyyyMMdd_HHmmss}.edf",
                isEmulation ? "emulation_" : "", courseId ?? 0, trainingId, start);
            try
            {
                string path = Path.Combine(GetFolder("edf"), name);
                lock (Sync)
                {
                    File.StartDateTime = start;
                    File.RecordingId = MakeRecordingId(trainingId, start, isEmulation, backToBase);
                    File.Save(path);
                }
                return path;
            }
            catch (IOException e)
            {
                Log.Error(TAG, "EDF save failed: " + e.Message);
                return "";
            }
        }
    }
}
