/*
 * Holds a respiration detector event: its type, its time and its amplitude, which is zero when not
 * given. Values are set only in the constructor and can only be read afterwards.
 */
using System;

namespace MelraVex.DalvaLix.PneumoDetector
{
    public class RDEventArgs : EventArgs
    {
        RDEventType request;
        float time;
        float amplitude;
        public RDEventArgs(RDEventType request, float time, float amplitude = 0) {
            this.request = request;
            this.time = time;
            this.amplitude = amplitude;
        }
        public RDEventType EventType {
            get { return request; }
        }
        public float Time {
            get { return time; }
        }
        public float Amplitude {
            get { return amplitude; }
        }
    }
}
