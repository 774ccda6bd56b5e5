using System.Collections.Generic;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Turns what happens during a session into alerts. The heart rate and load alerts are raised
    /// on every analysed beat while the condition lasts, so one of them fires again only after
    /// REPEAT_INTERVAL seconds of session time (less than the 11 s a rate header stays on
    /// screen). Every other event fires each time.
    /// </summary>
    public class Notificator
    {
        private const double REPEAT_INTERVAL = 10;

        public delegate void NotificationFiredHandler(TrainingEvent trainingEvent, string data);
        public event NotificationFiredHandler NotificationFired;

        private readonly Dictionary<TrainingEvent, double> lastFired = new Dictionary<TrainingEvent, double>();
        private readonly object locker = new object();

        private static bool IsRepeating(TrainingEvent trainingEvent)
        {
            return trainingEvent == TrainingEvent.HR_TOO_HIGH
                || trainingEvent == TrainingEvent.HR_TOO_LOW
                || trainingEvent == TrainingEvent.HIGH_LOAD;
        }

        /// <summary>
        /// time is in seconds of the session; data goes with the alert (an episode name, the
        /// electrodes' state).
        /// </summary>
        public void ProcessEvent(double time, TrainingEvent trainingEvent, string data = null)
        {
            if (IsRepeating(trainingEvent))
            {
                lock (locker)
                {
                    double last;
                    if (lastFired.TryGetValue(trainingEvent, out last) && time - last < REPEAT_INTERVAL)
                        return;
                    lastFired[trainingEvent] = time;
                }
            }
            NotificationFired?.Invoke(trainingEvent, data);
        }
    }
}
