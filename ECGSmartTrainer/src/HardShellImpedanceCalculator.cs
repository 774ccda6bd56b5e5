/*
 * Turns one set of raw lead impedance readings into per-electrode values with broken flags. The
 * constructor loads calibration readings taken at zero and at the 100k point. Calculate rescales
 * each lead between its two calibration readings and spreads a break on one D lead to its whole
 * pair. It then folds the Com leads into one averaged value, which it reports for electrode G.
 */
using System;
using System.Collections.Generic;

namespace ECGSmartTrainer
{
    class HardShellImpedanceCalculator
    {
        ImpedanceValues calibZero;
        ImpedanceValues calib100k;

        public HardShellImpedanceCalculator(HSImpedanceCalibrationData calibration)
        {
            calibZero = new ImpedanceValues();
            calib100k = new ImpedanceValues();

            // Copies by index, so coefficient i belongs to the lead that ImpedanceValues names at
            // position i. Both arrays need at least eight entries.
            for (int i = 0; i < calibZero.Values.Length; i++)
            {
                calibZero.Values[i].KOhm = calibration.CoeffsZero[i];
                calib100k.Values[i].KOhm = calibration.Coeffs100k[i];
            }
        }

        public Dictionary<ECGElectrode, (double, bool)> Calculate(HSImpedanceData e)
        {
            ImpedanceValues impedance = new ImpedanceValues();
            impedance.Set(e);

            for (int i = 0; i < impedance.Values.Length; i++)
            {
                string name = impedance.Values[i].Name;
                double low = calibZero.GetByName(name).KOhm;
                double hight = calib100k.GetByName(name).KOhm;

                // Maps the zero reading to 0 and the 100k reading to 100. With low 10, hight 60
                // and a reading of 35, ret is 100*25/50 = 50. When hight is not above low, the raw
                // magnitude is kept.
                if (hight > low)
                {
                    double ret = 100.0 * (impedance.Values[i].KOhm - low) / (hight - low);

                    // Undershoot down to -5 counts as zero. Anything lower stays negative and so
                    // reads as broken.
                    if (ret < 0 && ret > -5)
                        ret = 0;

                    if (name.StartsWith("Com"))
                        ret *= 2;

                    impedance.Values[i].KOhm = ret;
                }
            }

            // A break on either D lead of a pair marks all four leads of that pair broken. Those
            // Com leads then drop out of the G average without setting bipBrok.
            if (impedance.GetByName("D1p").IsBroken || impedance.GetByName("D1n").IsBroken)
            {
                impedance.GetByName("Com1p").SetBroken();
                impedance.GetByName("Com1n").SetBroken();
                impedance.GetByName("D1p").SetBroken();
                impedance.GetByName("D1n").SetBroken();
            }
            if (impedance.GetByName("D2p").IsBroken || impedance.GetByName("D2n").IsBroken)
            {
                impedance.GetByName("Com2p").SetBroken();
                impedance.GetByName("Com2n").SetBroken();
                impedance.GetByName("D2p").SetBroken();
                impedance.GetByName("D2n").SetBroken();
            }

            double bip = 0;
            int bipn = 0;
            bool bipBrok = false;

            // G is the mean of each Com minus its matching D lead. Com1n 40, D1n 10, Com1p 30 and
            // D1p 20 give (30+10)/2 = 20. A broken Com whose D lead is fine marks G broken.
            for (int i = 0; i < impedance.Values.Length; i++)
            {
                string name = impedance.Values[i].Name;
                if (!name.StartsWith("Com")) continue;

                if (!impedance.Values[i].IsBroken)
                {
                    bip += impedance.Values[i].KOhm;
                    bip -= impedance.GetByName(name.Replace("Com", "D")).KOhm;
                    bipn++;
                }
                else
                {
                    if (!impedance.GetByName(name.Replace("Com", "D")).IsBroken)
                        bipBrok = true;
                }
            }

            if (bip < 0) bip = 0;

            // G is -1 when no Com lead was usable. Otherwise every Com entry is overwritten with
            // the average.
            if (bipn == 0 || bipBrok)
                bip = -1;
            else
            {
                bip /= bipn;
                if (bip > -5 && bip < 0) bip = 0;

                for (int i = 0; i < impedance.Values.Length; i++)
                {
                    if (impedance.Values[i].Name.StartsWith("Com"))
                        impedance.Values[i].KOhm = bip;
                }
            }

            // R, W, Br and B come from D1p, D1n, D2p and D2n. Each tuple holds the value and
            // whether it counts as broken.
            var result = new Dictionary<ECGElectrode, (double, bool)>();
            result.Add(ECGElectrode.R, ((double, bool))(impedance.GetByName("D1p").KOhm, impedance.GetByName("D1p").IsBroken));
            result.Add(ECGElectrode.W, ((double, bool))(impedance.GetByName("D1n").KOhm, impedance.GetByName("D1n").IsBroken));
            result.Add(ECGElectrode.Br, ((double, bool))(impedance.GetByName("D2p").KOhm, impedance.GetByName("D2p").IsBroken));
            result.Add(ECGElectrode.B, ((double, bool))(impedance.GetByName("D2n").KOhm, impedance.GetByName("D2n").IsBroken));
            result.Add(ECGElectrode.G, ((double, bool))(bip, bipBrok));

            return result;
        }
    }
}
