using System;
using System.Collections.Generic;

namespace MelraVex.Components.Converters.EdfClasses
{
    /// <summary>
    /// One ordinary signal of an EDF file: its header fields and its samples in physical units.
    /// Samples are stored on disk as 16-bit integers, scaled linearly between the digital and
    /// physical minimum and maximum.
    /// </summary>
    public class EDFSignal
    {
        public string Label = "";
        public string TransducerType = "";
        public string PhysicalDimension = "";
        public double PhysicalMinimum = -32768;
        public double PhysicalMaximum = 32767;
        public int DigitalMinimum = -32768;
        public int DigitalMaximum = 32767;
        public string Prefiltering = "";
        public int SamplesPerRecord;
        public List<float> Samples = new List<float>();

        /// <summary>
        /// Values outside the physical range are clipped to it.
        /// </summary>
        public short ToDigital(float value)
        {
            double d = (value - PhysicalMinimum) * (DigitalMaximum - DigitalMinimum) / (PhysicalMaximum - PhysicalMinimum) + DigitalMinimum;
            d = Math.Round(d);
            if (d < DigitalMinimum)
                d = DigitalMinimum;
            if (d > DigitalMaximum)
                d = DigitalMaximum;
            return (short)d;
        }

        public float ToPhysical(short value)
        {
            return (float)((value - DigitalMinimum) * (PhysicalMaximum - PhysicalMinimum) / (DigitalMaximum - DigitalMinimum) + PhysicalMinimum);
        }
    }
}
