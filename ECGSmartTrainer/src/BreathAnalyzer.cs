/*
 * Feeds device sample packets into an adaptive respiration detector and turns its outbreath events
 * into breath-rate reports. Device_onDataParsed passes the breath channel and three accelerometer
 * channels, or zeros, to the detector under a lock shared with Stop. The detector's events are
 * relayed through BreathEvent, and outbreaths are thinned to BRCalculated reports more than 5 time
 * units apart, each also stored in brData for GetSerializedRates. Start must be called before any
 * events flow.
 */
using System.Collections.Generic;
using System.Linq;
using MelraVex.DalvaLix.PneumoDetector.Mobile;
namespace ECGSmartTrainer
{
    internal class BreathAnalyzer
    {
        private const float BRPeriod = 50.0f;
        public delegate void BRCalculatedHandler(double hrTime, double brValue);
        public event BRCalculatedHandler BRCalculated;

        public delegate void BreathEventHandler(double time, AdaptiveRDEventArgs eventArgs);
        public event BreathEventHandler BreathEvent;

        /// <summary>
        /// Time of the last BRCalculated report; starting at -1 lets the first eligible outbreath
        /// report at any time above 4.
        /// </summary>
        double lastBRRecalcTime = -1;
        /// <summary>
        /// Indexes into the per-channel arrays passed to Device_onDataParsed; an aXChannelIndex of
        /// 255 means no accelerometer, otherwise X, Y and Z are taken from aXChannelIndex and the
        /// two channels after it.
        /// </summary>
        private byte breathChannelIndex;
        private byte aXChannelIndex;
        AdaptiveRespDetectorOnlineMobile respDetector;
        BRData brData;
        List<MelraVex.DalvaLix.PneumoDetector.RDEventArgs> brList;

        public BreathAnalyzer(byte breathChannelIndex, byte aXChannelIndex, float samplingRate)
        {
            this.breathChannelIndex = breathChannelIndex;
            this.aXChannelIndex = aXChannelIndex;
            respDetector = new AdaptiveRespDetectorOnlineMobile(samplingRate, 1, MelraVex.DalvaLix.PneumoDetector.RespirationDetectorType.XYZModulo_Correlation);
            brList = new List<MelraVex.DalvaLix.PneumoDetector.RDEventArgs>();
            brData = new BRData();

        }

        public void Start()
        {
            respDetector.OnRespDetectEvent += RespDetector_OnRespDetectEvent;
        }

        public void Stop()
        {
            // Taking the same lock as Device_onDataParsed keeps a packet from being appended while
            // the detector is unsubscribed and stopped.
            lock (respDetector)
            {
                respDetector.OnRespDetectEvent -= RespDetector_OnRespDetectEvent;
                respDetector.Stop();
            }
        }

        public void Device_onDataParsed(float[][] data)
        {
            lock (respDetector)
            {
                if (aXChannelIndex == 255)
                {
                    // Without accelerometer channels one zero-filled array is passed for all three
                    // axes; it is reallocated on every packet and sized from the first channel.
                    AXzeroes = new float[data[0].Length + 1];
                    respDetector.AppendPackage(data[breathChannelIndex], AXzeroes, AXzeroes, AXzeroes);
                }
                else
                {
                    respDetector.AppendPackage(data[breathChannelIndex], data[aXChannelIndex], data[aXChannelIndex + 1], data[aXChannelIndex + 2]);
                }
            }
        }
        float[] AXzeroes;

        private void RespDetector_OnRespDetectEvent(object sender, AdaptiveRDEventArgs e)
        {
            BreathEvent?.Invoke(e.Time, e);
            if (e.EventType == MelraVex.DalvaLix.PneumoDetector.RDEventType.outbreath)
            {
                brList.Add(e);
                // Needs two outbreaths and more than 5 time units since the last report. Example:
                // with lastBRRecalcTime -1, outbreaths at 3.0, 4.2, 8.0 and 9.5 report at 4.2 (5.2
                // elapsed) and 9.5 (5.3 elapsed) but not at 3.0 (only one event) or 8.0 (3.8
                // elapsed).
                if (brList.Count > 1 && (brList.Last().Time - lastBRRecalcTime > 5.0))
                {
                    lastBRRecalcTime = brList.Last().Time;
                    // The reported rate is the detector's own BreathRate, not one computed from
                    // brList.
                    BRCalculated?.Invoke(e.Time, e.BreathRate);
                    brData.Add(e.Time, e.BreathRate);
                }
            }
        }
        /// <summary>
        /// Computes a rate from brList: events older than BRPeriod (50) before the newest are
        /// dropped, keeping at least one, then rate = 60 × count / span. Example: 11 events
        /// spanning 40 give 60 × 11 / 40 = 16.5. brList must be non-empty, since Last() throws on
        /// an empty list.
        /// </summary>
        void RecalcBR()
        {
            double limit = brList.Last().Time - BRPeriod;
            while (brList.Count > 1)
            {
                if (brList[0].Time < limit)
                {
                    brList.RemoveAt(0);
                }
                else
                    break;
            }
            if (brList.Count > 1)
            {
                double time = brList.Last().Time;
                double per = time - brList[0].Time;
                double hr = (double)60 * brList.Count / per;
                BRCalculated?.Invoke(time, hr);
                brData.Add(time, hr);
            }

        }

        /// <summary>
        /// Returns whatever brData.Serialize produces from the time and rate pairs added with each
        /// report.
        /// </summary>
        public string GetSerializedRates()
        {
            return brData.Serialize();
        }
    }


}
