/*
 * Classifies the sensor as vertical or horizontal from the angle between each sample and a
 * reference gravity direction. The first calibrationSamplesCount samples are stored; the next
 * sample triggers CalcInitGVector. That averages the stored samples into a unit reference vector
 * and raises CalibrationFailed if the sensor moved or was mounted too far from the Y axis. Later
 * samples are compared with that reference. The pose changes to horizontal after the tilt exceeds
 * the H threshold for more than eventSamplesCount consecutive samples, and back to vertical on any
 * sample below the V threshold. Each change raises OnPoseChanged.
 */
using System;

namespace MelraVex.DalvaLix.StepCountAnalysis
{
    public class HVPoseOrientationAnalyzer
    {
        public float SamplingFrequency { get; private set; }

        private float calibrationTime;

        private float CalibrationTime
        {
            set
            {
                calibrationTime = value;
            }
        }

        readonly public float EventTimeout;
        readonly public float AngleThresholdH;
        readonly public float AngleThresholdV;

        readonly public float CalibrationMovementDispersion;
        readonly public float CalibrationMaxAngleDisperion;

        /// <summary>
        /// Counts every sample, including calibration samples. PoseChangedEventArgs reads it as the
        /// time base before it is incremented.
        /// </summary>
        public int CurrentSamples { get; private set; }

        public bool IsHorizontalOrientation { get; private set; }
        public float CurrentAngle { get; private set; }

        /// <summary>
        /// Counts tilted samples. In the vertical pose it resets on any sample not above
        /// AngleThresholdH; in the horizontal pose it is reset only when the pose returns to
        /// vertical.
        /// </summary>
        protected int binCount;
        private int calibrationSamplesCount;
        private int eventSamplesCount;

        private float[,] calibBuffer;
        private float[] initG;

        public event OnPoseChangedEventHandler OnPoseChanged;
        public event CalibrationFailedEventHandler CalibrationFailed;

        public HVPoseOrientationAnalyzer(float samplingFrequency, float calibrationTime = 0.5f, float timeout = 1.0f, float angleThresholdH = 60, float angleThresholdV = 20, float calibrationMovementDispersion = 0.03f, float calibrationMaxAngleDisperion = 20)
        {
            this.SamplingFrequency = samplingFrequency;
            CalibrationTime = calibrationTime;
            // For example, 50 Hz × 0.5 s gives 25 calibration samples, which also sizes
            // calibBuffer.
            calibrationSamplesCount = Convert.ToInt32(Math.Round(samplingFrequency * calibrationTime));
            
            CurrentSamples = 0;
            calibBuffer = new float[3, calibrationSamplesCount];
            initG = new float[3];

            binCount = 0;
            IsHorizontalOrientation = false;

            EventTimeout = timeout;
            AngleThresholdH = (float)(Math.PI * angleThresholdH / 180);
            AngleThresholdV = (float)(Math.PI * angleThresholdV / 180);
            CalibrationMovementDispersion = calibrationMovementDispersion;
            // Convert.ToInt32 on a float rounds to the nearest integer; 50 Hz × 3 s gives 150
            // samples.
            eventSamplesCount = Convert.ToInt32(this.SamplingFrequency * EventTimeout);

            CalibrationMaxAngleDisperion = (float)(Math.PI * calibrationMaxAngleDisperion / 180);
        }

        private float Norm(float x, float y, float z) => (float)Math.Sqrt(x * x + y * y + z * z);

        /// <summary>
        /// Returns an angle in radians from 0 (aligned with the calibrated gravity) to π
        /// (opposite). This relies on initG already being a unit vector. A zero-length sample gives
        /// NaN, and NaN fails every comparison in AppendPackage.
        /// </summary>
        private float CalcCurrentAngle(float accX, float accY, float accZ)
        {
            float norm = Norm(accX, accY, accZ);
            accX = accX / norm;
            accY = accY / norm;
            accZ = accZ / norm;
            return (float)Math.Acos(accX * initG[0] + accY * initG[1] + accZ * initG[2]);
        }

        /// <summary>
        /// initG is first the per-axis mean. The dispersion is the mean squared deviation over all
        /// three axes together, divided by 3 × sample count.
        /// </summary>
        private void CalcInitGVector()
        {   
            for (int dim = 0; dim < 3; dim++)
            {
                for (int i = 0; i < calibrationSamplesCount; i++)
                {
                    initG[dim] += calibBuffer[dim, i];
                }
                initG[dim] /= calibrationSamplesCount;
            }

            var disperion = 0.0;
            for (int dim = 0; dim < 3; dim++)
            {
                for (int i = 0; i < calibrationSamplesCount; i++)
                {
                    disperion += (calibBuffer[dim, i] - initG[dim]) * (calibBuffer[dim, i] - initG[dim]);
                }
            }
            disperion /= 3 * calibrationSamplesCount;

            // The angle between the mean gravity and the Y axis, ignoring the sign of Y. For
            // example, a mean of (0, 0.98, 0.17) gives acos(0.985) ≈ 0.17 rad ≈ 10°, within the
            // 30° default.
            var sensorAngleY = Math.Acos(Math.Abs(initG[1]) / Norm(initG[0], initG[1], initG[2]));

            // A failed calibration only raises the event. The reference vector is still normalised
            // and used for all later samples.
            if ((disperion > CalibrationMovementDispersion) || (sensorAngleY > CalibrationMaxAngleDisperion))
            {
                var args = new CalibrationFailedEventArgs(sensorAngleY > CalibrationMaxAngleDisperion, disperion > CalibrationMovementDispersion, (float)sensorAngleY, (float)disperion);
                CalibrationFailed?.Invoke(this, args);
            }

            // Normalising comes after the checks because the dispersion and the Y angle are
            // measured on the raw mean.
            var norm = Norm(initG[0], initG[1], initG[2]);
            for (int i = 0; i < 3; i++)
                initG[i] /= norm;
        }

        public void AppendPackage(float accX, float accY, float accZ)
        {
            if (CurrentSamples < calibrationSamplesCount)
            {
                calibBuffer[0, CurrentSamples] = accX;
                calibBuffer[1, CurrentSamples] = accY;
                calibBuffer[2, CurrentSamples] = accZ;
            }
            else 
            {
                // The sample whose index equals calibrationSamplesCount only triggers calibration.
                // It is neither stored nor classified.
                if (CurrentSamples == calibrationSamplesCount)
                {
                    CalcInitGVector();
                }
                else 
                {
                    CurrentAngle = CalcCurrentAngle(accX, accY, accZ);

                    // binCount grows while tilted and, in the vertical pose, is reset by any
                    // sample that is not tilted, so only a continuous tilt adds up.
                    if (CurrentAngle > AngleThresholdH)
                        binCount++;
                    else if (!IsHorizontalOrientation)
                        binCount = 0;

                    // This holds throughout the horizontal pose, because binCount is not reset
                    // there. So in that pose every sample reaches the V check below.
                    if (binCount > eventSamplesCount)
                    {
                        if (!IsHorizontalOrientation)
                        {
                            IsHorizontalOrientation = true;
                            OnPoseChanged?.Invoke(this, new PoseChangedEventArgs(this));
                        }
                        else
                        {
                            // With the defaults of 60° and 20°, a horizontal pose holds at 40° and
                            // turns vertical on the first sample under 20°.
                            if (CurrentAngle < AngleThresholdV)
                            {
                                binCount = 0;
                                if (IsHorizontalOrientation)
                                {
                                    IsHorizontalOrientation = false;
                                    OnPoseChanged?.Invoke(this, new PoseChangedEventArgs(this));
                                }
                            }
                        }
                    }
                }
            }
            CurrentSamples++;
        }
    }
}
