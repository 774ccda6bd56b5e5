/*
 * Feeds a decoded EDF recording through the ECG analyzer on a background task, one second of
 * samples per call, while a one-second timer reports elapsed time through the messenger.
 * StartProcessing builds the analyzer, starts the timer and launches the task; RunProcessing sends
 * RECORD_ANALYSIS_FINISHED once every sample has been fed; Stop then halts the timer and analyzer
 * and writes the detected QRS complexes to an annotation file. Stop relies on StartProcessing
 * having run first for its QRS list to contain results.
 */
using System.Threading.Tasks;
using MelraVex.DalvaLix.AnalysisOfECGEpisodes;
using System;
using Android.Util;
using System.Collections.Generic;
using System.Timers;
using Java.IO;

namespace ECGSmartTrainer
{
    public class AnalysisVerificationController
    {
        private const string TAG = "AnalysisVerificationController";

        private AnalysisVerificationSettrings analysisSettings;

        private EDFObject edfObject;
        private ECGAnalyzer ecgAnalyzer;
        private EpisodesStorage episodesStorage;
        private DateTime dateStart;
        private int startDuration;
        private Timer durationTimer;
        private IAnalysisMessenger messenger;
        private List<ECGEpisodeListItem> episodesList;

        private float[][] rawData;
        private int currentIndex;

        /// <summary>
        /// Seconds since StartProcessing set dateStart, plus startDuration; DurationTimer_Elapsed
        /// truncates it to whole seconds.
        /// </summary>
        private double AnalysisTime
        {
            get { return startDuration + (DateTime.Now - dateStart).TotalSeconds; }
        }

        public AnalysisVerificationController(IAnalysisMessenger messenger, EDFObject baseObject, AnalysisVerificationSettrings analysisSettings)
        {
            this.messenger = messenger;
            edfObject = baseObject;
            this.analysisSettings = analysisSettings;

            // System.Timers.Timer raises Elapsed on a thread-pool thread every 1000 ms until
            // stopped.
            durationTimer = new Timer() { Interval = 1000 };
            durationTimer.Elapsed += DurationTimer_Elapsed;
        }

        public void StartProcessing()
        {
            episodesList = new List<ECGEpisodeListItem>();
            episodesStorage = new EpisodesStorage();
            var blankCurves = edfObject.GetBlankCurves();
            // The index of the Dii curve among the blank curves is passed as a byte, and the two
            // settings flags turn arrhythmia and ST calculation on or off.
            ecgAnalyzer = new ECGAnalyzer(episodesStorage, ECGMontages.Emulation, edfObject.SamplingRate,
                            (byte)blankCurves.FindIndex(c => c.Type == MelraVex.Common.CurveType.Dii), analysisSettings.CalculateArrythmias, analysisSettings.CalculateST, edfObject.ECGChanelsCount, blankCurves);
            dateStart = DateTime.Now;

            durationTimer.Start();

            ecgAnalyzer.EpisodeDetected += EcgAnalyzer_EpisodeDetected;
            ecgAnalyzer.Start();

            // Processing runs on a thread-pool task, so StartProcessing returns straight away.
            Task.Run(() => { RunProcessing(); });

        }

        public async Task<string> Stop(Java.IO.File resultsPath, string filename = null)
        {
            string retPath = "";

            try
            {
                durationTimer.Stop();

                List<QRSEventArgs> qrsList;
                if (ecgAnalyzer != null)
                {
                    ecgAnalyzer.Stop();
                    ecgAnalyzer.EpisodeDetected -= EcgAnalyzer_EpisodeDetected;
                    qrsList = ecgAnalyzer.DetectedQRSList;
                }
                else
                {
                    qrsList = new List<QRSEventArgs>(); 
                }

                if (filename != null)
                {
                    // Keeps only the base name, e.g. "records/100.edf": the text after the last
                    // "/" is "100.edf", and cutting at the last "." leaves "100", which names the
                    // annotation file.
                    filename = filename.Substring(filename.LastIndexOf("/") + 1, filename.Length - (filename.LastIndexOf("/") + 1));
                    filename = filename.Substring(0, filename.LastIndexOf("."));
                }
                else
                {
                    Guid guid = Guid.NewGuid();
                    filename = guid.ToString();
                }

                // The helper throws when no QRS complex was detected; that exception is logged
                // below and the method then returns an empty string.
                retPath = AnalysisVerificationHelper.WritePhysioNetBaseAnnotationsFile(filename, qrsList, edfObject.SamplingRate, resultsPath);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex.Message);
            }

            return retPath;
        }

        private void RunProcessing()
        {
            currentIndex = 0;
            rawData = edfObject.GetRawData();
            var chanelsCount = edfObject.ChanelsCount;
            // Each pass copies up to SamplingRate samples per channel (one second) into freshly
            // allocated, zero-filled arrays, using channel 0's length as the remaining count.
            // Example: 2500 samples at 1000 Hz give chunks of 1000, 1000 and 500, the last one
            // padded with 500 zeros.
            while (rawData[0].Length - currentIndex > 0)
            {
                {
                    float[][] data = new float[chanelsCount][];
                    for (int i = 0; i < chanelsCount; i++)
                        data[i] = new float[(int)edfObject.SamplingRate];

                    int copyLength = Math.Min((int)edfObject.SamplingRate, rawData[0].Length - currentIndex);
                    for (int indexChanel = 0; indexChanel < chanelsCount; indexChanel++)
                        Array.Copy(rawData[indexChanel], currentIndex, data[indexChanel], 0, copyLength);

                    currentIndex += copyLength;

                    try
                    {
                        // An analyzer error on one chunk is logged and the loop continues with the
                        // next chunk.
                        ecgAnalyzer?.AnalyseData(data);
                    }
                    catch (Exception ex)
                    {
                        Android.Util.Log.Debug(TAG, "Exception while processing emulation data: " + ex.Message);
                    }
                }
            }

            messenger.SendMessage(AnalysisVerificationMessage.RECORD_ANALYSIS_FINISHED);
        }

        private void EcgAnalyzer_EpisodeDetected(ECGEpisodeListItem episodeArgs)
        {
            episodesList.Add(episodeArgs);
        }

        private void DurationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            messenger.SendMessage(AnalysisVerificationMessage.DURATION_UPDATED, (int)AnalysisTime);
        }
    }

}
