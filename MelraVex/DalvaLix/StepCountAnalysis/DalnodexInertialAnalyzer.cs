/*
 * Routes each accelerometer sample to three analyzers and re-raises their results as its own
 * events. The analyzers are a step counter, a horizontal/vertical pose analyzer and a double-kick
 * detector, all built from one settings object. AppendPackage feeds the pose analyzer first, then
 * the kick detector, then the step counter. The step counter's history is shared state for the
 * kick filter. Because of this order, a step completed by the current sample is not yet in the
 * history when a kick raised by that same sample is checked.
 */
using System;

namespace MelraVex.DalvaLix.StepCountAnalysis
{
    public class DalnodexInertialAnalyzer
    {
        /// <summary>
        /// Kept after construction only so AppendPackage can read StepCounter_UseZAxis on every
        /// sample.
        /// </summary>
        private DalnodexInertialAnalyzerSettings settings;

        public StepCounter StepCounterAnalyzer { get; private set; }
        public HVPoseOrientationAnalyzer PoseOrientationAnalyzer { get; private set; }
        public DoubleKickAnalyzer KickAnalyzer { get; private set; }

        public event StepCounter.StepDetectionHandler OnStepDetected;
        public event StepCounter.PauseHandler OnPauseDetected;
        public event OnPoseChangedEventHandler OnPoseChanged;
        public event OnDoubleKickEventHandler OnDoubleKick;
        public event CalibrationFailedEventHandler CalibrationFailed;

        /// <summary>
        /// The step counter takes the SamplingFrequency enum, while the pose and kick analyzers
        /// take its float value. The handlers subscribed here stay attached for the lifetime of the
        /// sub-analyzers.
        /// </summary>
        public DalnodexInertialAnalyzer(DalnodexInertialAnalyzerSettings settings)
        {
            this.settings = settings;
            StepCounterAnalyzer = new StepCounter(
                settings.SamplingRate, 
                settings.StepCounter_PauseTimeout, 
                settings.StepCounter_HistoryBufferSize, 
                settings.StepCounter_RhythmLwndSize);
            PoseOrientationAnalyzer = new HVPoseOrientationAnalyzer(
                settings.SamplingRateFloat, 
                settings.HVPoseOrientationAnalyzer_CalibrationTime, 
                settings.HVPoseOrientationAnalyzer_Timeout, 
                settings.HVPoseOrientationAnalyzer_AngleThresholdH, 
                settings.HVPoseOrientationAnalyzer_AngleThresholdV,
                settings.HVPoseOrientationAnalyzer_CalibrationMovementDispersion,
                settings.HVPoseOrientationAnalyzer_CalibrationMaxAngleDispersion);
            KickAnalyzer = new DoubleKickAnalyzer(
                settings.SamplingRateFloat,
                settings.DoubleKickAnalyzer_ValueThreshold,
                settings.DoubleKickAnalyzer_EventTimeWindow,
                settings.DoubleKickAnalyzer_MinEventTimeWindow);

            StepCounterAnalyzer.OnStepDetected += StepCounterAnalyzer_OnStepDetected;
            StepCounterAnalyzer.OnPauseDetected += StepCounterAnalyzer_OnPauseDetected;
            PoseOrientationAnalyzer.OnPoseChanged += PoseOrientationAnalyzer_OnPoseChanged;
            PoseOrientationAnalyzer.CalibrationFailed += PoseOrientationAnalyzer_CalibrationFailed;
            KickAnalyzer.OnDoubleKick += KickAnalyzer_OnDoubleKick;
        }

        private void PoseOrientationAnalyzer_CalibrationFailed(object sender, CalibrationFailedEventArgs e)
        {
            CalibrationFailed?.Invoke(this, e);
        }

        /// <summary>
        /// A double kick is forwarded only if no step is recorded or its start is more than 2 s
        /// from the start of the newest recorded step, in either direction. For example, a step
        /// beginning at 10.0 s suppresses a kick beginning at 11.5 s (difference 1.5) but not one
        /// at 12.5 s. Both timestamps are seconds counted from the first sample fed to the
        /// respective analyzer.
        /// </summary>
        private void KickAnalyzer_OnDoubleKick(object sender, DoubleKickEventArgs args)
        {
            var h = StepCounterAnalyzer.GetHistory();
            if ((h.Last == null) || 
                (Math.Abs(args.BeginTimestamp - h.Last.Value.BeginTimestamp) > 2))
            {
                OnDoubleKick?.Invoke(this, args);
            }
        }

        private void PoseOrientationAnalyzer_OnPoseChanged(object sender, PoseChangedEventArgs args)
        {
            OnPoseChanged?.Invoke(this, args);
        }

        private void StepCounterAnalyzer_OnPauseDetected(object sender)
        {
            OnPauseDetected?.Invoke(this);
        }

        private void StepCounterAnalyzer_OnStepDetected(object sender, StepDetectedEventArgs args)
        {
            OnStepDetected?.Invoke(sender, args);
        }

        /// <summary>
        /// Every sample goes to all three analyzers. When StepCounter_UseZAxis is false, the Y
        /// reading is passed both as Y and in the Z slot.
        /// </summary>
        public void AppendPackage(float accX, float accY, float accZ)
        {
            PoseOrientationAnalyzer.AppendPackage(accX, accY, accZ);
            KickAnalyzer.AppendPackage(accX, accY, accZ);
            if(settings.StepCounter_UseZAxis)
                StepCounterAnalyzer.AppendPackage(accX, accY, accZ);
            else
                StepCounterAnalyzer.AppendPackage(accX, accY, accY);

            count++;
        }

        int count = 0;
    }
}
