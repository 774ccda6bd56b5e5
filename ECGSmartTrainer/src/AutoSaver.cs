using System.Collections.Generic;
using System.IO;
using Android.Util;
using MelraVex.Components.Converters.EdfClasses;
using MelraVex.DataMgr.FileClasses;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Keeps an EDF+ copy of an unfinished session on disk, so it can be restored if the app dies.
    /// Each Append adds the whole data records recorded since the last one and rewrites the
    /// record count, so the file is a valid EDF+ file after every Append. Annotations go into the
    /// next records written, as many as fit.
    /// </summary>
    public class AutoSaver
    {
        private const string TAG = "AutoSaver";

        /// <summary>
        /// Bytes for annotations in each data record of the autosave file.
        /// </summary>
        private const int ANNOTATION_BYTES_PER_RECORD = 512;

        private readonly EDFObject edf;
        private readonly EDFFile file;
        private readonly string path;
        private FileStream stream;
        private int writtenRecords;
        private int writtenAnnotations;

        public static string GetFilePath(int trainingId)
        {
            return Path.Combine(EDFObject.GetFolder("autosave"), trainingId + ".edf");
        }

        public AutoSaver(EDFObject edf, int trainingId, System.DateTime start, bool isEmulation)
        {
            this.edf = edf;
            path = GetFilePath(trainingId);
            // Shares the recording's signals, with its own annotation layout.
            file = new EDFFile
            {
                StartDateTime = start,
                RecordingId = EDFObject.MakeRecordingId(trainingId, start, isEmulation, false),
                RecordDuration = edf.File.RecordDuration,
                Signals = edf.File.Signals,
                AnnotationBytesPerRecord = ANNOTATION_BYTES_PER_RECORD
            };
        }

        /// <summary>
        /// Writes the records that end at or before sample lastSample. Returns false when the file
        /// could not be written, e.g. the storage is full.
        /// </summary>
        public bool Append(long lastSample)
        {
            lock (edf.Sync)
            {
                try
                {
                    if (stream == null)
                    {
                        stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
                        file.WriteHeader(stream, -1);
                    }

                    int samplesPerRecord = file.Signals.Count > 0 ? file.Signals[0].SamplesPerRecord : 0;
                    long complete = samplesPerRecord > 0 ? lastSample / samplesPerRecord : 0;
                    List<EDFAnnotation> all = edf.File.Annotations;
                    while (writtenRecords < complete)
                    {
                        double onset = writtenRecords * file.RecordDuration;
                        List<EDFAnnotation> taken = new List<EDFAnnotation>();
                        while (writtenAnnotations < all.Count)
                        {
                            taken.Add(all[writtenAnnotations]);
                            if (EDFFile.AnnotationBytes(onset, taken) > ANNOTATION_BYTES_PER_RECORD)
                            {
                                taken.RemoveAt(taken.Count - 1);
                                // One that does not fit even an empty record is left out.
                                if (taken.Count == 0)
                                    writtenAnnotations++;
                                break;
                            }
                            writtenAnnotations++;
                        }
                        file.WriteRecord(stream, writtenRecords, taken);
                        writtenRecords++;
                    }
                    EDFFile.UpdateRecordCount(stream, writtenRecords);
                    stream.Flush();
                    return true;
                }
                catch (IOException e)
                {
                    Log.Error(TAG, "autosave failed: " + e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Closes the file. After a successful final save it is deleted; otherwise it is kept for
        /// restoring the session.
        /// </summary>
        public void Finish(bool success)
        {
            lock (edf.Sync)
            {
                stream?.Dispose();
                stream = null;
                if (success && File.Exists(path))
                    File.Delete(path);
            }
        }
    }
}
