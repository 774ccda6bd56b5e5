/*
 * Finds extrasystoles in the shared beat list one RR interval at a time. Each new beat adds its RR
 * to rrList, and once nine beats exist, the interval ending four beats back is compared with the
 * eight latest intervals. That beat is reported when enough of those intervals are markedly
 * longer, in a required pattern.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public class ExtrasystoleAnalyzer
    {
        private IReadOnlyList<QRSEventArgs> qrsList;
        private List<double> rrList = new List<double>();
        
        private int qrsIndex = 0;

        private List<int> extrasystoleIndecies = new List<int>();        

        public ExtrasystoleAnalyzer(IReadOnlyList<QRSEventArgs> qrsList)
        {
            this.qrsList = qrsList;            
        }

        public List<QRSEventArgs> Analyze()
        {
            List<int> r = new List<int>();            
            int n = qrsList.Count;
            // qrsIndex persists across calls, so each call handles only beats added since the
            // previous one.
            while (qrsIndex < n)
            {
                r.AddRange(AnalyzeNextRR());
            }

            extrasystoleIndecies.AddRange(r);

            return r.Select(x => qrsList[x]).ToList();
        }
                
        private List<int> AnalyzeNextRR()
        {
            double kRRMulThreshold = 0.75;

            List<int> extr = new List<int>();
            int i = qrsIndex;//Индекс первого R-пика по которому идет анализ.
            // rrList[k] holds the interval ending at beat k+1, so lastRRIndex is the interval
            // ending at beat i.
            int lastRRIndex = qrsIndex - 1;// Индекс последнего RR-интервала

            if (i > 0)
                rrList.Add(qrsList[i].Time - qrsList[i - 1].Time);

            qrsIndex++;//Так как анализ идет по одному интервалу, то следующий такт нужно анализировать со следующего пика

            if (i < 9)
                return extr;

            

            if ((qrsList[i - 5].First) || (qrsList[i - 4].First) || (qrsList[i - 3].First))
                return extr;

            // prevRR is the interval ending at beat i−4, the beat that may be flagged; if it is
            // longer than 0.8 s, nothing is checked.
            double prevRR = rrList[lastRRIndex - 4];
            if (prevRR > 0.8)
                return extr;
            
            int[] Mi = new int[9];

            int Ni = 0;

            //Вычисляем значения видов экстрасистолы для 8-ми предыдущих R-интервалов
            for (int l = 0; l < 8; l++)
            {
                var rr = rrList[lastRRIndex - l];
                // Mi is 1 when an interval is at least prevRR/0.75, −1 when it is at most
                // 0.75·prevRR, else 0: with prevRR 0.6 s these bounds are 0.8 s and 0.45 s. Mi[4]
                // is prevRR itself and is always 0, so Ni is at most 7.
                if ((rr * kRRMulThreshold) >= prevRR)
                {
                    Mi[l] = 1;
                    Ni++;
                }
                else
                    Mi[l] = (rr <= kRRMulThreshold * prevRR) ? -1 : 0;
            }


            //Вычисляем какого вида экстрасистола
            if (Ni < 3)
                return extr;

            // Seven long intervals flag beat i−4 at once; otherwise each of the pairs (6,5), (5,3)
            // and (3,2) needs a long interval, and Ni must reach 5.
            if (Ni >= 7)
            {
                extr.Add(i - 4);
                return extr;
            }

            if ((Mi[6] < 1) && (Mi[5] < 1))
                return extr;

            if ((Mi[5] < 1) && (Mi[3] < 1))
                return extr;

            if ((Mi[3] < 1) && (Mi[2] < 1))
                return extr;

            if (Ni >= 5)
            {
                extr.Add(i - 4);
                return extr;
            }

            return extr;
        }


    }
}
