/*
 * Derives step counts and step rate from three accelerometer curves of device data by feeding them
 * to an inertial analyzer and re-raising its step, pose and double-kick events.
 * Device_onDataParsed buffers the samples, resamples them and appends them to the analyzer. Start
 * hooks the analyzer's events and starts a five-second timer that stores the analyzer's rhythm in
 * stepRateData, so steps found before Start are not counted. Stop only unhooks and halts that
 * timer.
 */
using MelraVex.MathLib.Resampling;
using MelraVex.DalvaLix.StepCountAnalysis;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace ECGSmartTrainer
{
    public class StepAnalyzer
    {
        private const string TAG = "StepAnalyzer";
        public delegate void StepDetectedHandler(int stepCount);
        public event StepDetectedHandler StepDetected;

        public delegate void StepRateCalculatedHandler(int stepRate);
        public event StepRateCalculatedHandler StepRateCalculated;

        public delegate void PoseChangedHandler(PoseChangedEventArgs args);
        public event PoseChangedHandler PoseChanged;

        public delegate void DoubleKickEventHandler();
        public event DoubleKickEventHandler DoubleKickDetected;

        private DalnodexInertialAnalyzer inertialAnalyzer;

        private int counter;

        public int StepsCount
        {
            get { return counter;  }
        }

        private List<DateTime> stepsTimeList;

        public int StepsRate
        {
            get { return stepRateData.GetLastRate(); }
        }

        private const int CALC_RATE_PERIOD = 5; //секунд
        private Timer calcRateTimer;
        private StepRateData stepRateData;

        public StepAnalyzer()
        {
            stepsTimeList = new List<DateTime>();
            var settings = DalnodexInertialAnalyzerSettings.GetDefault(SamplingFrequency._50Hz);
            settings.HVPoseOrientationAnalyzer_Timeout = 4;
            inertialAnalyzer = new DalnodexInertialAnalyzer(settings);
            stepRateData = new StepRateData();
        }

        /// <summary>
        /// Resumes a saved training by restoring its step count and stored rate samples. It also
        /// uses the training's Duration as the offset added to the times of new rate samples.
        /// </summary>
        public StepAnalyzer(Training training) : this()
        {
            timeOffset = training.Duration ?? 0;
            // Replaces the empty StepRateData created by the chained constructor.
            stepRateData = JsonConvert.DeserializeObject<StepRateData>(training.StepRates);
            counter = training.StepCount ?? 0;
        }

        private DateTime dateStart;
        private int timeOffset;

        /// <summary>
        /// Sets which data curve starts the x, y, z triple and then starts; the other overload
        /// keeps the default index 2.
        /// </summary>
        public void Start(DateTime dateStart, byte firstAccelCurve)
        {
            firstAccelCurveIndex = firstAccelCurve;
            Start(dateStart);
        }

        public void Start(DateTime dateStart)
        {
            this.dateStart = dateStart;
            inertialAnalyzer.OnStepDetected += StepCounter_OnStepDetected;
            inertialAnalyzer.OnPoseChanged += InertialAnalyzer_OnPoseChanged;
            inertialAnalyzer.OnDoubleKick += InertialAnalyzer_OnDoubleKick;
            calcRateTimer = new Timer(CALC_RATE_PERIOD * 1000);
            calcRateTimer.Elapsed += CalcRateTimer_Elapsed;
            calcRateTimer.Start();
        }

        private void InertialAnalyzer_OnDoubleKick(object sender, DoubleKickEventArgs args)
        {
            DoubleKickDetected?.Invoke();
        }

        private void InertialAnalyzer_OnPoseChanged(object sender, PoseChangedEventArgs args)
        {
            PoseChanged?.Invoke(args);
        }

        public void Stop()
        {
            calcRateTimer.Elapsed -= CalcRateTimer_Elapsed;
            calcRateTimer.Stop();
        }

        /// <summary>
        /// These fields are static, so every instance shares them. Each resampler is built with 250
        /// and 50, and its output feeds an analyzer configured for 50 Hz. resampler_x also serves
        /// as the lock for the three buffers below.
        /// </summary>
        private static OnLineStepwiseSignalResampler resampler_x = new OnLineStepwiseSignalResampler(250, 50);
        private static OnLineStepwiseSignalResampler resampler_y = new OnLineStepwiseSignalResampler(250, 50);
        private static OnLineStepwiseSignalResampler resampler_z = new OnLineStepwiseSignalResampler(250, 50);
        private static float[] acc_x;
        private static float[] acc_y;
        private static float[] acc_z;

        private byte firstAccelCurveIndex = 2;

        public void Device_onDataParsed(float[][] data)
        {
            if(firstAccelCurveIndex < 0)
            {
                return;
            }

            // Needs three consecutive curves starting at firstAccelCurveIndex. With the default
            // index of 2, a packet must hold at least 5 curves, and shorter packets are ignored.
            if(data.Length >= firstAccelCurveIndex + 3)
            {
                lock(resampler_x)
                {
                    if(acc_x == null || acc_y == null || acc_z == null)
                    {
                        acc_x = data[firstAccelCurveIndex];
                        acc_y = data[firstAccelCurveIndex + 1];
                        acc_z = data[firstAccelCurveIndex + 2];
                    }
                    else if(acc_x.Length < 20)
                    {
                        acc_x = acc_x.Concat(data[firstAccelCurveIndex]).ToArray();
                        acc_y = acc_y.Concat(data[firstAccelCurveIndex + 1]).ToArray();
                        acc_z = acc_z.Concat(data[firstAccelCurveIndex + 2]).ToArray();
                    }

                    if(acc_x.Length >= 20)
                    {
                        // Each axis uses its own resampler so their streaming state stays
                        // separate. The three outputs are then read with one shared index.
                        acc_x = resampler_x.Resample(acc_x, acc_x.Length);
                        acc_y = resampler_y.Resample(acc_y, acc_y.Length);
                        acc_z = resampler_z.Resample(acc_z, acc_z.Length);

                        for(int i = 0; i < acc_x.Length; i++)
                        {                    
                            inertialAnalyzer.AppendPackage(acc_x[i], acc_y[i], acc_z[i]);
                        }

                        // Clearing the buffers makes the next packet start a new batch.
                        acc_x = null;
                        acc_y = null;
                        acc_z = null;
                    }
                    
                }                
            }
        }

        private void StepCounter_OnStepDetected(object sender, StepDetectedEventArgs args)
        {
            counter++;
            stepsTimeList.Add(DateTime.Now);
            StepDetected?.Invoke(StepsCount);
        }

        /// <summary>
        /// Runs on a timer thread every CALC_RATE_PERIOD seconds. The sample time is the whole
        /// seconds since Start plus timeOffset. Example: with offset 0 and 12.4 s elapsed, it
        /// stores 12 together with the rounded analyzer rhythm.
        /// </summary>
        private void CalcRateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            int rate = (int)Math.Round(inertialAnalyzer.StepCounterAnalyzer.GetRhythm());
            stepRateData.Add(timeOffset + (int)Math.Round((DateTime.Now - dateStart).TotalSeconds), rate);
            StepRateCalculated?.Invoke(rate);
        }
        
        public string GetSerializedRates()
        {
            return stepRateData.Serialize();
        }
    }
}
