/*
 * Defines the event data, enums and delegates shared by the pose analyzer and the step counter.
 * PoseChangedEventArgs reads its values from the analyzer at the moment it is built and converts
 * the angle to degrees and the sample index to seconds.
 */
using System;

namespace MelraVex.DalvaLix.StepCountAnalysis
{
    public class PoseChangedEventArgs : EventArgs
    {
        public OrientationType Orientation { get; private set; }
        public float RollAngleFromInit { get; private set; }
        public float BeginTimestamp { get; private set; }

        public PoseChangedEventArgs(HVPoseOrientationAnalyzer analyzer)
        {
            Orientation = analyzer.IsHorizontalOrientation ? OrientationType.Horizontal : OrientationType.Vertical;
            // CurrentAngle is in radians; this stores degrees.
            RollAngleFromInit = (float)(180 * analyzer.CurrentAngle / Math.PI);
            // CurrentSamples has not yet been incremented for the triggering sample. For a
            // horizontal change, the timeout is subtracted to point back to where the tilt began.
            // For example, sample 500 at 50 Hz gives 10 s, minus 3 s gives 7 s.
            BeginTimestamp = analyzer.CurrentSamples / analyzer.SamplingFrequency;

            if (analyzer.IsHorizontalOrientation)
                BeginTimestamp -= analyzer.EventTimeout;
        }

        public override string ToString()
        {
            return String.Format("BeginTimestamp:{0}; Orientation:{1}; RollAngleFromInit:{2}", BeginTimestamp, Orientation, RollAngleFromInit);
        }
    }

    public class CalibrationFailedEventArgs : EventArgs
    {
        public bool IncorrectSensorMountError { get; private set; }
        public bool MovementDuringCalibrationError { get; private set; }

        private float SensorAngleY { set; get; }
        private float SensorMovementDispersion { set; get; }

        public CalibrationFailedEventArgs(bool incorrectSensorMountError, bool movementDuringCalibrationError, float sensorAngleY, float sensorMovementDispersion)
        {
            IncorrectSensorMountError = incorrectSensorMountError;
            MovementDuringCalibrationError = movementDuringCalibrationError;
            // Kept in degrees. ToString reports only the two flags.
            SensorAngleY = (float)(180.0 * sensorAngleY / Math.PI);
            SensorMovementDispersion = sensorMovementDispersion;
        }

        public override string ToString()
        {
            return String.Format("IncorrectSensorMountError:{0} MovementDuringCalibrationError:{1}", IncorrectSensorMountError, MovementDuringCalibrationError);
        }
    }

    public enum OrientationType
    {
        Vertical = 0,       // "неподвижный" режим
        Horizontal = 1      // "подвижный" режим
    }

    /// <summary>
    /// The values equal the rate in Hz, which StepCounter.Init casts to int.
    /// </summary>
    public enum SamplingFrequency
    {
        _50Hz = 50,
        _100Hz = 100,
        _200Hz = 200

    }

    public delegate void OnPoseChangedEventHandler(object sender, PoseChangedEventArgs args);
    public delegate void CalibrationFailedEventHandler(object sender, CalibrationFailedEventArgs args);
}
