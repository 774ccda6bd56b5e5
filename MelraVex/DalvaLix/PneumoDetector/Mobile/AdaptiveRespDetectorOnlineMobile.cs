/*
 * Estimates breath rate from a respiration signal, choosing between a static and a dynamic
 * respiration detector according to motion seen in the accelerometer. Each package first feeds
 * band-pass filtered acceleration magnitudes to the activity detector, then gives the same
 * respiration samples to both detectors. A detector's events are kept only when the activity mode
 * at the event's time matches that detector. Kept events are thinned by timing and amplitude
 * rules, feed a sliding breath list and are re-raised with the current rates. The constructor must
 * set SamplingRate and both detectors before Init, which subscribes to them and builds the
 * filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.MathLib.Filters;
using MelraVex.DalvaLix.PneumoDetector;
using MelraVex.DalvaLix.PneumoDetector.Mobile.Common.Detectors;

namespace MelraVex.DalvaLix.PneumoDetector.Mobile
{
    /// <summary>
    /// Base Breath Rate implementation
    /// </summary>
    public class AdaptiveRespDetectorOnlineMobile
    {
        /// <summary>
        /// Time of the newest breath at the last recomputation; Init resets it to 0, so the first
        /// recomputation needs a breath with Time above 5.
        /// </summary>
        double lastBrRecalcTime = -1;
        /// <summary>
        /// Holds only breath events, oldest first, trimmed to a window that ends at the newest
        /// breath.
        /// </summary>
        List<RDEventArgs> brList;
        RespDetectorStaticMode respDetectorStatic;
        RespDetectorDynamicMode respDetectorDynamic;
        ActivityDetector activityDetector;
        OnlineIIRFilter_Float aXFilter;
        OnlineIIRFilter_Float aYFilter;
        OnlineIIRFilter_Float aZFilter;
        double _activityThresholdValue;
        /// <summary>
        /// Decaying peak of static-mode amplitudes, used to reject breaths that are too weak.
        /// </summary>
        double maxAmpStatic;
        public double BreathRate { get; private set; }
        public double BreathRateMomentum { get; private set; }
        protected float[][] AccBuffer { get; private set; }
        public event AdaptiveRespDetectEvent OnRespDetectEvent;
        public double SamplingRate { get; }
        protected double ActivityThreshold {
            // Replaces the activity detector, so its history is lost; it reads SamplingRate, which
            // must already be set.
            set
            {
                _activityThresholdValue = value;
                activityDetector = new ActivityDetector(SamplingRate, 25, _activityThresholdValue, 1, 60);

            }
        }
        protected void Init()
        {
            BreathRate = 0;
            lastBrRecalcTime = 0;
            maxAmpStatic = 0;
            brList = new List<RDEventArgs>();

            // Goes through the setter, which creates the activity detector.
            ActivityThreshold = 0.05;

            AccBuffer = new float[3][];

            for (int i = 0; i < AccBuffer.Length; i++)
                AccBuffer[i] = new float[4096];

            // Handlers are attached here, so calling Init again would attach them a second time
            // and each event would be handled twice.
            respDetectorStatic.OnRespDetectEvent += new RespDetectEvent(RespDetectorStatic_OnRespDetectEvent);
            respDetectorDynamic.OnRespDetectEvent += new RespDetectEvent(RespDetectorDynamic_OnRespDetectEvent);

            double[][] coeff;
            coeff = ButterworthIIRF_Designing.GetCoefficients_1_Standard(FilterType.Bandpass, 2, 2, SamplingRate, 0.1);

            // Each axis has its own filter instance, so the state carried between packages stays
            // separate for each axis.
            aXFilter = new OnlineIIRFilter_Float(coeff, 0);
            aYFilter = new OnlineIIRFilter_Float(coeff, 0);
            aZFilter = new OnlineIIRFilter_Float(coeff, 0);
        }

        protected virtual void UpdateBreathRate(RDEventArgs e)
        {
            if (e.EventType == RDEventType.breath)
            {
                brList.Add(e);
                // Rates are recomputed only when at least two breaths are stored and the newest is
                // more than 5 past the previous recomputation, e.g. a breath at 12 after one at 6.
                if (brList.Count > 1 && brList.Last().Time - lastBrRecalcTime > 5)
                {
                    lastBrRecalcTime = brList.Last().Time;

                    if (brList.Count == 0)
                        return;

                    double currTime = brList.Last().Time;

                    // Drops breaths more than 50 before the newest, but always keeps at least one
                    // entry.
                    double startTime = currTime - 50;
                    while (brList.Count > 1)
                    {
                        if (brList[0].Time < startTime)
                            brList.RemoveAt(0);
                        else
                            break;
                    }

                    if (brList.Count > 1)
                    {
                        double average = 0;
                        for (int i = 1; i < brList.Count; i++)
                        {
                            average += brList[i].Time - brList[i - 1].Time;
                        }
                        average /= brList.Count - 1;

                        // Mean interval gives the rate per minute if Time is in seconds: breaths
                        // at 0, 4, 8 and 12 give intervals of 4, an average of 4 and a rate of 15.
                        double currentBR = 60 / average;
                        {
                            BreathRate = currentBR;
                            // Momentum uses only the last interval, e.g. breaths at 12 and 15 give
                            // 20.
                            BreathRateMomentum = 60 / (brList[brList.Count - 1].Time - brList[brList.Count - 2].Time);
                        }
                    }
                }
            }
        }

        void RespDetectorStatic_OnRespDetectEvent(object sender, RDEventArgs e)
        {
            // Both detectors see every sample; only events whose time falls in static mode pass
            // here.
            if (activityDetector.GetMode(e.Time) == ActivityType.Static)
            {
                double lastMaxAmpStatic = maxAmpStatic;
                // The peak rises to a larger positive amplitude, otherwise decays by a quarter,
                // even for events rejected below.
                if (e.Amplitude > maxAmpStatic && e.Amplitude > 0)
                    maxAmpStatic = e.Amplitude;
                else
                    maxAmpStatic *= 0.75;
                // Rejects events within 0.75 of the newest stored breath, and breaths below half
                // the previous peak: with a peak of 2.0, a breath of 0.9 is dropped and the peak
                // becomes 1.5.
                if ((brList.Count > 0 && Math.Abs(brList.Last().Time - e.Time) < 0.75)
                    || (e.EventType == RDEventType.breath && e.Amplitude < 0.5 * lastMaxAmpStatic))
                    return;
                UpdateBreathRate(e);
                if (OnRespDetectEvent != null)
                {
                    OnRespDetectEvent(sender, new AdaptiveRDEventArgs(e, ActivityType.Static, BreathRate, BreathRateMomentum));
                }
            }
        }

        void RespDetectorDynamic_OnRespDetectEvent(object sender, RDEventArgs e)
        {
            if (activityDetector.GetMode(e.Time) == ActivityType.Dynamic)
            {
                {
                    // Dynamic mode applies only the timing rule, with no amplitude check.
                    if (brList.Count > 0 && Math.Abs(brList.Last().Time - e.Time) < 0.75)
                        return;
                    UpdateBreathRate(e);
                    if (OnRespDetectEvent != null)
                    {
                        OnRespDetectEvent(sender, new AdaptiveRDEventArgs(e, ActivityType.Dynamic, BreathRate, BreathRateMomentum));
                    }
                }
            }
        }

        public AdaptiveRespDetectorOnlineMobile(float frequency, int respDelay, RespirationDetectorType type)
        {
            SamplingRate = frequency;
            respDetectorStatic = new RespDetectorStaticMode(frequency, respDelay, type);
            respDetectorDynamic = new RespDetectorDynamicMode(frequency, respDelay, type);
            Init();
        }

        float GetMagnitude(float[] aX, float[] aY, float[] aZ, int index)
        {
            return (float)Math.Sqrt(aX[index] * aX[index] + aY[index] * aY[index] + aZ[index] * aZ[index]);
        }

        /// <summary>  
        /// computes magnitude of vectors with components given in <param name="accX"/>, <param name="accY"/>
        /// and <param name="accZ"/>  
        /// </summary>  
        protected float[] GetMagnitudeVector(float[] accX, float[] accY, float[] accZ)
        {
            // Buffers only grow to fit a longer package and are never shrunk.
            if (accX.Length > AccBuffer[0].Length)
            {
                Array.Resize(ref AccBuffer[0], accX.Length);
            }
            if (accY.Length > AccBuffer[1].Length)
            {
                Array.Resize(ref AccBuffer[1], accY.Length);
            }
            if (accZ.Length > AccBuffer[2].Length)
            {
                Array.Resize(ref AccBuffer[2], accZ.Length);
            }
            aXFilter.DoFilter(accX, AccBuffer[0], 0, 0, accX.Length);
            aYFilter.DoFilter(accY, AccBuffer[1], 0, 0, accY.Length);
            // The magnitude count comes from the Z filter's result alone.
            int totalFiltered = aZFilter.DoFilter(accZ, AccBuffer[2], 0, 0, accZ.Length);

            float[] magnitudes = new float[totalFiltered];
            for (int i = 0; i < totalFiltered; i++)
            {
                magnitudes[i] = GetMagnitude(AccBuffer[0], AccBuffer[1], AccBuffer[2], i);
            }
            return magnitudes;
        }

        protected void UpdateActivityMode(float[] aX, float[] aY, float[] aZ)
        {
            float[] magnitudes = GetMagnitudeVector(aX, aY, aZ);
            activityDetector.AppendPackage(magnitudes);
        }


        /// <summary>  
        /// processes new packages of respiration signal and acceleration components in X, Y and Z directions  
        /// </summary>  
        public void AppendPackage(float[] resp, float[] aX, float[] aY, float[] aZ)
        {
            // Activity is updated before the detectors run, so their events are judged against the
            // mode that includes this package's motion.
            UpdateActivityMode(aX, aY, aZ);
            respDetectorStatic.AppendPackage(resp);
            respDetectorDynamic.AppendPackage(resp);
        }

        public virtual void Stop()
        {
            // Stops the activity detector and both respiration detectors.
            activityDetector.Stop();
            respDetectorStatic.Stop();
            respDetectorDynamic.Stop();
        }
    }
}
