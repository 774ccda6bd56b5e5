/*
 * Detects QRS complexes in a 200 Hz integer signal, one sample per Analyse call. Each sample
 * passes through integer recurrences into a moving sum of absolute values. Peaks of that sum are
 * found and merged, then read 60 samples late and compared with a threshold set between median
 * noise height and median QRS height. A missed beat can be recovered by search-back over the
 * largest sub-threshold peak, and a long stretch without detections rebuilds the estimates. The
 * result is how many samples back the detected peak lies, or -1.
 */
using System;

namespace MelraVex.DalvaLix.QRSDetector
{
  public class QRSDetector_200Hz
  {
    internal int length;
    internal int mask;
    internal int pos;
    internal int[] sigBuf;
    internal int[] lowBuf;
    internal int[] bandBuf;
    internal int[] derBuf;
    internal int[] funcBuf;
    internal int[] hBuf;
    internal int[] thrBuf;

    internal int begin;            // QRS detector initialization phase

    internal int sBufLen;
    internal int sBufMask;
    internal int sPos;
    internal int[] sBuf;
    internal int sMedian;
    //
    internal int nPos;
    internal int[] nBuf;
    internal int nMedian;
    //
    internal int rrPos;
    internal int[] rrBuf;
    internal int rrMedian;
    //
    internal int[] rsetBuf;
    internal int rsetCount;

    internal int thresh;
    internal int count;
    internal int sbPeak;
    internal int sbLoc;
    internal int sbCount;
    internal int initMax;

    internal int newPeak;
    internal int qrsDelay;
    internal int initBlank;

    internal bool firstPeak;

    /// <summary>
    /// Sorts a copy and returns the element at index dataLength / 2, the upper middle for even
    /// lengths: with 8 entries it is the 5th smallest. An empty array gives 0.
    /// </summary>
    int GetMedian(int[] data, int dataLength)
    {
      int[] copy = new int[dataLength];
      Array.Copy(data, copy, dataLength);
      Array.Sort(copy);
      if (dataLength == 0)
        return 0;
      else
        return copy[dataLength >> 1];
    }

    /// <summary>
    /// The threshold lies th/512 of the way from nMedian to sMedian: with nMedian 50000 and sMedian
    /// 250000, thresh = 50000 + (230 * 200000 &gt;&gt; 9) = 139843.
    /// </summary>
    int th = 230;
    int pkH_min = 20000; //амплитудный параметр детектора (при увеличении amp -> Ventricular Tachycardia +- (шоб аварийно её отличать, если шо))
    //начальное значение для оценки амплитуды QRS волн
    int sMedian_init = 250000;
    //начальное значение для оценки амплитуды шумов
    int nMedian_init = 50000;
    //начальное значение для оценки RR-интервала
    int rrMedian_init = 200;
    int sbCount_init = 300;          //1500 мсек
                              
    public QRSDetector_200Hz()
    {
      // length is a power of two so that & mask wraps indices; pos starts at length so offsets as
      // low as pos - 60 stay nonnegative.
      length = 4096;
      mask = length - 1;
      pos = length;

      sigBuf = new int[length];
      lowBuf = new int[length];
      bandBuf = new int[length];
      derBuf = new int[length];
      funcBuf = new int[length];
      hBuf = new int[length];
      thrBuf = new int[length];

      xa = xb = xc = xd = xe = xf = xg = xh = 0;

      lastMax = maxTime = prevValue = 0;
      maxTime = -1;

      pkH = pkP = peakH = peakP = tempPeakH = tempPeakP = tempPeakTime = 0;

      // begin lies 75 samples after the starting pos, so peaks found in the first 75 samples are
      // ignored.
      begin = length + 75;

      thresh = sbPeak = newPeak = rsetCount = 0;

      sbCount = sbCount_init;

      count = initBlank = qrsDelay = rrMedian = nMedian = sMedian = 0;

      // The signal, noise, RR and reinitialization rings hold 8 entries each, indexed with &
      // sBufMask.
      sBufLen = 8;
      sBufMask = sBufLen - 1;
      rrPos = sPos = nPos = sBufLen;
      sBuf = new int[sBufLen];
      nBuf = new int[sBufLen];
      rrBuf = new int[sBufLen];
      rsetBuf = new int[sBufLen];
      firstPeak = true;

    }

    internal int xa, xb, xc, xd, xe, xf, xg, xh;
    internal int lastMax, maxTime, prevValue;

    internal int pkH, pkP;
    internal int peakH, peakP;
    internal int tempPeakH, tempPeakP, tempPeakTime;

    public int Analyse(int value) // Вход программы   Основной цикл Обработки
    // value - входной сигнал, очищенный от шумов
    {
      //Сохраняем введенные данные в буфер
      sigBuf[(pos + 25) & mask] = value;

      //ПФ +-11 Гц
      lowBuf[(pos + 21) & mask] = xc = ((xb << 1) - xa + value - (sigBuf[(pos + 20) & mask] << 1) + sigBuf[(pos + 15) & mask]);
      // xa and xb hold the last two low-pass outputs; inputs sit 25 slots ahead of pos, so sigBuf
      // at pos + 20 and pos + 15 holds the inputs 5 and 10 samples back.
      xa = xb;
      xb = xc;

      // xd is the low-pass output minus the one two samples earlier; xe keeps a running sum of the
      // last 25 such differences by dropping the one stored 25 slots back.
      derBuf[(pos + 20) & mask] = xd = xc - lowBuf[(pos + 19) & mask];
      xe += xd - derBuf[(pos - 5) & mask];

      xf = derBuf[(pos + 8) & mask];
      // xf is 25 times (16 + 8 + 1) the difference from 12 samples back, minus that 25-sample sum.
      bandBuf[(pos + 8) & mask] = xf = (xf << 4) + (xf << 3) + xf - xe;
      xg = bandBuf[(pos - 8) & mask];
      // xh is a running sum of |xf| over the last 16 samples, stored in funcBuf at pos.
      funcBuf[pos & mask] = xh = xh + ((xf >= 0) ? xf : -xf) - ((xg >= 0) ? xg : -xg);


      pkH = 0;

      //счетчик времени после перехода через порог
      if (maxTime >= 0) maxTime++;

      // lastMax follows the rise of xh and maxTime counts samples since its latest maximum; the
      // peak closes when xh falls below half of it or 20 samples pass.
      if (xh > prevValue && xh > lastMax) //find peak height
      {
        lastMax = xh;
        maxTime = 0;
      }
      else if ((xh < lastMax >> 1) || (maxTime > 19))
      {
        pkH = lastMax;
        pkP = pos - maxTime;

        //сброс переменных
        lastMax = 0;
        maxTime = -1;
        // A closed peak is kept only if it reaches pkH_min, lies at or after begin, and no funcBuf
        // value in the 10 samples before pos exceeds it.
        if ((pkH >= pkH_min) && (pkP >= begin))
        {
          int i, j;
          i = pos - 1;
          j = pos - 10;
          while ((pkH > 0) && (i >= j))
          {
            if (funcBuf[i & mask] > pkH)
            {
              pkH = 0;
            }
            i--;
          }
        }
        else
          pkH = 0;

      }

      peakP = peakH = 0;
      if (pkH > 0)
      {
        // Candidates within 40 samples of the held one are merged, keeping the larger; a candidate
        // further away releases the held one. Without a new candidate, the held one is released
        // after 59 samples.
        if (pkP - tempPeakP > 40)
        {
          peakH = tempPeakH;
          peakP = tempPeakP;
          tempPeakH = pkH;
          tempPeakP = pkP;
        }
        else
          if (pkH > tempPeakH)
          {
            tempPeakH = pkH;
            tempPeakP = pkP;
          }
      }
      else
      {
        if ((tempPeakH > 0) && (pos - tempPeakP >= 59))
        {
          peakH = tempPeakH;
          peakP = tempPeakP;
          tempPeakH = 0;
        }
      }

      //ответ
      hBuf[pos & mask] = 0;
      if (peakH > 0)
        hBuf[peakP & mask] = peakH;

      // Reading 60 samples back leaves room for the 59-sample release delay.
      newPeak = hBuf[(pos - 60) & mask];

      int t;

      count++;
      // count is the number of samples since the last accepted QRS; a candidate within 12 samples
      // of the median RR is raised by a quarter, e.g. 40000 becomes 50000.
      t = (count - rrMedian);

      if (t < 0) t = -t;
      if (t < 12) newPeak += newPeak >> 2;            // artifact filtering
      qrsDelay = 0;
      // Classify found peak
      if (newPeak > 0)
      {
        // The first candidate seeds the signal and RR rings with their starting values before it
        // is classified.
        if (firstPeak)
        {
          for (int i = 0; i < sBufLen; i++)
            sBuf[i] = sMedian_init;
          sMedian = GetMedian(sBuf, sBufLen);
          thresh = nMedian + ((th * (sMedian - nMedian)) >> 9);
          //
          for (int i = 0; i < sBufLen; i++)
            rrBuf[i] = rrMedian_init;
          nMedian = nMedian_init;
          count = rrMedian_init;
          firstPeak = false;
        }

        // Above threshold the candidate is a QRS: its height and RR enter the rings, the
        // search-back window becomes 1.5 times the median RR, and qrsDelay is 60 for the late
        // read.
        if (newPeak > thresh)
        {
          //
          sBuf[sPos & sBufMask] = newPeak;
          sMedian = GetMedian(sBuf, sBufLen);
          //
          rrBuf[sPos & sBufMask] = count;
          rrMedian = GetMedian(rrBuf, sBufLen);
          sbCount = rrMedian + (rrMedian >> 1);
          //
          qrsDelay = 60;
          rsetCount = count = sbPeak = initBlank = initMax = 0;
          sPos++;
          rrPos++;

          thresh = nMedian + (th * (sMedian - nMedian) >> 9);
        }
        else
        {
          // Below threshold the candidate is noise, and nMedian is kept at least nMedian_init. The
          // largest such peak arriving once count is at least a third of the median RR is held for
          // search-back.
          nBuf[nPos & sBufMask] = newPeak;
          nMedian = GetMedian(nBuf, sBufLen);
          if (nMedian < nMedian_init)
            nMedian = nMedian_init;

          if (newPeak > sbPeak && count + (count << 1) >= rrMedian)
          {
            sbPeak = newPeak;
            sbLoc = count;
          }
          nPos++;

          thresh = nMedian + (th * (sMedian - nMedian) >> 9);
        }
      }

      // Once count passes the window with no QRS, a held peak above half the threshold is
      // accepted, and count restarts from the samples since that peak.
      if (count > sbCount && sbPeak > thresh >> 1)
      {
        sBuf[sPos & sBufMask] = sbPeak;
        sMedian = GetMedian(sBuf, sBufLen);
        //
        rrBuf[rrPos & sBufMask] = sbLoc;
        rrMedian = GetMedian(rrBuf, sBufLen);
        sbCount = rrMedian + (rrMedian >> 1);
        //
        qrsDelay = count = count - sbLoc;

        rsetCount = sbPeak = initBlank = initMax = 0;
        qrsDelay += 60;
        sPos++;
        rrPos++;

        thresh = nMedian + (th * (sMedian - nMedian) >> 9);
      }

      // Repeated Initialization Sequence

      initBlank++;
      // Each detection clears initBlank, so it reaches 200 only after 200 samples with no
      // detection. Each such block stores its largest candidate. After 8 blocks the signal ring is
      // rebuilt from them and the other estimates return to their starting values.
      if (initBlank == rrMedian_init)
      {
        rsetBuf[rsetCount] = initMax;
        initBlank = initMax = 0;

        rsetCount++;
        if (rsetCount == sBufLen)
        {
          for (int i = 0; i < sBufLen; i++)
          {
            sBuf[i] = rsetBuf[i];
            nBuf[i] = 0;
          }
          sMedian = GetMedian(rsetBuf, sBufLen);
          nMedian = nMedian_init;
          rrMedian = rrMedian_init;
          sbCount = sbCount_init;
          thresh = nMedian + (th * (sMedian - nMedian) >> 9);
          sbPeak = rsetCount = initBlank = initMax = 0;
        }
      }

      if (newPeak > initMax) initMax = newPeak;
      // Stores the threshold at the same delayed position as the candidate just classified.
      thrBuf[(pos - 60) & mask] = thresh;

      //Next cycle ...
      prevValue = xh;
      pos++;

      // Adding 25 turns qrsDelay, counted on funcBuf positions, into samples before the newest
      // input, which was written 25 slots ahead of pos.
      return qrsDelay > 0 ? (qrsDelay + 25) : -1;
    }
  }
}
