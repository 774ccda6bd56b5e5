/*
 * Keeps eight named lead impedances for one measurement and lets callers fill, accumulate or look
 * them up by name. The constructor names the leads in a fixed order: Com1n, Com1p, Com2n, Com2p,
 * D1n, D1p, D2n, D2p. Callers that copy coefficients by index rely on this order. Set and Add
 * write each lead from the matching field of HSImpedanceData.
 */
using ECGSmartTrainer;
using System;

namespace ECGSmartTrainer
{
    class ImpedanceValues
    {
        ImpedanceValue[] values;
        public ImpedanceValue[] Values
        {
            get
            {
                // Creates eight blank entries on first use. A new array has no names until SetZero
                // runs, which the constructor does.
                if (values == null || 8 != values.Length)
                {
                    values = new ImpedanceValue[8];
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = new ImpedanceValue();
                    }
                }

                return values;
            }
        }

        const double IMPEDANCE_BROKEN = 999;

        public ImpedanceValues()
        {
            SetZero();
        }

        /// <summary>
        /// Exact, case-sensitive linear search over the eight names.
        /// </summary>
        public ImpedanceValue GetByName(string name)
        {
            for (int i = 0; i < Values.Length; i++)
                if (name.Equals(Values[i].Name))
                    return Values[i];

            // An unknown name gets a fresh 999 kOhm entry that reads as broken. It is not stored,
            // so changes to it are lost.
            return new ImpedanceValue(IMPEDANCE_BROKEN, "Unknown lead " + name);
        }

        /// <summary>
        /// Overwrites each value with the measured magnitude.
        /// </summary>
        public void Set(HSImpedanceData v)
        {
            Values[0].SetValue(v.Com1n, "Com1n");
            Values[1].SetValue(v.Com1p, "Com1p");
            Values[2].SetValue(v.Com2n, "Com2n");
            Values[3].SetValue(v.Com2p, "Com2p");
            Values[4].SetValue(v.D1n, "D1n");
            Values[5].SetValue(v.D1p, "D1p");
            Values[6].SetValue(v.D2n, "D2n");
            Values[7].SetValue(v.D2p, "D2p");
        }

        public void SetZero()
        {
            Values[0].Name = "Com1n";
            Values[1].Name = "Com1p";
            Values[2].Name = "Com2n";
            Values[3].Name = "Com2p";
            Values[4].Name = "D1n";
            Values[5].Name = "D1p";
            Values[6].Name = "D2n";
            Values[7].Name = "D2p";

            Values[0].KOhm = 0;
            Values[1].KOhm = 0;
            Values[2].KOhm = 0;
            Values[3].KOhm = 0;
            Values[4].KOhm = 0;
            Values[5].KOhm = 0;
            Values[6].KOhm = 0;
            Values[7].KOhm = 0;
        }

        /// <summary>
        /// Accumulates onto the current values, for example summing several measurements after
        /// SetZero. The lookup depends on the names that SetZero assigned.
        /// </summary>
        public void Add(HSImpedanceData v)
        {
            GetByName("Com1n").Add(v.Com1n);
            GetByName("Com1p").Add(v.Com1p);
            GetByName("Com2n").Add(v.Com2n);
            GetByName("Com2p").Add(v.Com2p);
            GetByName("D1n").Add(v.D1n);
            GetByName("D1p").Add(v.D1p);
            GetByName("D2n").Add(v.D2n);
            GetByName("D2p").Add(v.D2p);
        }
    }
}
