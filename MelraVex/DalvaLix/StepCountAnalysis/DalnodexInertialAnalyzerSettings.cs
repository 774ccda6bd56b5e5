/*
 * Holds the tuning values that DalnodexInertialAnalyzer passes to its three sub-analyzers. The
 * private constructor means instances come only from GetDefault, and callers can then change any
 * property before building the analyzer. SamplingRateFloat turns the SamplingRate enum into the
 * numeric rate that the pose and kick analyzers need.
 */
namespace MelraVex.DalvaLix.StepCountAnalysis
{
    public class DalnodexInertialAnalyzerSettings
    {
        public SamplingFrequency SamplingRate { get; set; }

        /// <summary>
        /// значение в с.
        /// </summary>
        public float StepCounter_PauseTimeout { get; set; }
        /// <summary>
        /// кол-во
        /// </summary>
        public int StepCounter_HistoryBufferSize { get; set; }
        /// <summary>
        /// ширина интервала в с для учета ритма шагания
        /// </summary>
        public float StepCounter_RhythmLwndSize { get; set; }
        /// <summary>
        /// использовать ли для счета шагов ось Z. True - использовать, False - не использовать
        /// </summary>
        public bool StepCounter_UseZAxis { get; set; }

        /// <summary>
        /// Calibration time and timeout are in seconds and are multiplied by the sampling rate into
        /// sample counts. The two angle thresholds and the maximum angle dispersion are in degrees,
        /// which the pose analyzer converts to radians. Movement dispersion is compared with the
        /// mean squared deviation of the raw calibration samples.
        /// </summary>
        public float HVPoseOrientationAnalyzer_CalibrationTime { get; set; }
        public float HVPoseOrientationAnalyzer_Timeout { get; set; }
        public float HVPoseOrientationAnalyzer_AngleThresholdH { get; set; }
        public float HVPoseOrientationAnalyzer_AngleThresholdV { get; set; }
        public float HVPoseOrientationAnalyzer_CalibrationMovementDispersion { get; set; }
        public float HVPoseOrientationAnalyzer_CalibrationMaxAngleDispersion { get; set; }


        /// <summary>
        /// Threshold is the minimum per-sample rise on Z. EventTimeWindow, in seconds, sets the
        /// detector's buffer length. MinEventTimeWindow is the span in seconds that the first and
        /// last marked samples must exceed.
        /// </summary>
        public float DoubleKickAnalyzer_ValueThreshold { get; set; }
        public float DoubleKickAnalyzer_EventTimeWindow { get; set; }
        public float DoubleKickAnalyzer_MinEventTimeWindow { get; set; }

        /// <summary>
        /// Yields 0 for any enum value other than the three named ones. A rate of 0 would make
        /// every sample count derived from it 0.
        /// </summary>
        public float SamplingRateFloat
        {
            get
            {
                switch (SamplingRate)
                {
                    case SamplingFrequency._50Hz:
                        {
                            return (float)50;
                        }
                    case SamplingFrequency._100Hz:
                        {
                            return (float)100;
                        }
                    case SamplingFrequency._200Hz:
                        {
                            return (float)200;
                        }
                }
                return 0;
            }
        }

        private DalnodexInertialAnalyzerSettings() { }

        /// <summary>
        /// At 50 Hz these defaults give a 25-sample calibration, a 150-sample pose timeout and a
        /// 25-sample kick buffer.
        /// </summary>
        public static DalnodexInertialAnalyzerSettings GetDefault(SamplingFrequency samplingFrequency)
        {
            return new DalnodexInertialAnalyzerSettings()
            {
                SamplingRate = samplingFrequency,
                HVPoseOrientationAnalyzer_Timeout = 3.0f,
                HVPoseOrientationAnalyzer_AngleThresholdH = 60,
                HVPoseOrientationAnalyzer_AngleThresholdV = 20,
                HVPoseOrientationAnalyzer_CalibrationMovementDispersion = 0.03f,
                HVPoseOrientationAnalyzer_CalibrationMaxAngleDispersion = 30,
                HVPoseOrientationAnalyzer_CalibrationTime = 0.5f,
                StepCounter_PauseTimeout = 3.0f,
                StepCounter_HistoryBufferSize = 64,
                StepCounter_RhythmLwndSize = 5.0f,
                StepCounter_UseZAxis = true,
                DoubleKickAnalyzer_ValueThreshold = 0.5f,
                DoubleKickAnalyzer_EventTimeWindow = 0.5f,
                DoubleKickAnalyzer_MinEventTimeWindow = 0.1f
            };
        }
    }
}
