/*
 * Holds one lead's impedance magnitude and name, and decides when that lead counts as broken.
 */
using ECGSmartTrainer;
using System;

namespace ECGSmartTrainer
{
    class ImpedanceValue
    {
        public const double BrokenTreshold = 75;

        public double KOhm { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// SetBroken writes BrokenTreshold itself, so a lead marked broken always tests true here.
        /// </summary>
        public bool IsBroken => KOhm < 0 || KOhm >= BrokenTreshold || double.IsNaN(KOhm);

        /// <summary>
        /// Returns float value, negative value means that electrode is not connected
        /// </summary>
        public float Value => Convert.ToSingle(IsBroken ? -1d : KOhm);

        public ImpedanceValue() { }

        public ImpedanceValue(double value, string name)
        {
            this.KOhm = value;
            this.Name = name;
        }

        /// <summary>
        /// Adds the magnitude of the cos/sin pair, so repeated calls accumulate. Cos 3 and sin 4
        /// add 5.
        /// </summary>
        public void Add(ImpedanceMeasureData r)
        {
            KOhm += Math.Sqrt(r.Cos * r.Cos + r.Sin * r.Sin);
        }

        public void SetValue(ImpedanceMeasureData v, string name)
        {
            KOhm = Math.Sqrt(v.Sin * v.Sin + v.Cos * v.Cos);
            Name = name;
        }

        /// <summary>
        /// Raises the value to the threshold only when it is lower or NaN. A larger existing
        /// reading is kept, and either way the lead reads as broken.
        /// </summary>
        public void SetBroken()
        {
            if (KOhm < BrokenTreshold || double.IsNaN(KOhm))
                KOhm = BrokenTreshold;
        }

        /// <summary>
        /// Rounds to one decimal with invariant culture, so the decimal separator is always a dot.
        /// </summary>
        public override string ToString()
        {
            if (!IsBroken)
                return Math.Round(KOhm, 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
            else
                return "broken";
        }
    }
}
