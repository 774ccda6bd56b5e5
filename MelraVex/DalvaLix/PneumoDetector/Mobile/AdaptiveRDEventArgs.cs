/*
 * Wraps a respiration event with the activity mode whose detector reported it and the breath rates
 * current when it was re-raised. The event type, time and amplitude are copied from the source
 * event.
 */
using MelraVex.DalvaLix.PneumoDetector.Mobile.Common.Detectors;

namespace MelraVex.DalvaLix.PneumoDetector.Mobile
{
    public class AdaptiveRDEventArgs : RDEventArgs
    {
        ActivityType detectorType;
        double breathRateMomentum;
        public AdaptiveRDEventArgs(RDEventArgs respEventArgs, ActivityType activityType, double breathRate, double momentumBreathRate)
            : base(respEventArgs.EventType, respEventArgs.Time, respEventArgs.Amplitude)
        {
            DetectorType = activityType;
            BreathRate = breathRate;
            BreathRateMomentum = momentumBreathRate;
        }
        public ActivityType DetectorType { set { detectorType = value; } }
        public double BreathRate { get; set; }
        public double BreathRateMomentum { set { breathRateMomentum = value; } }
    }
}
