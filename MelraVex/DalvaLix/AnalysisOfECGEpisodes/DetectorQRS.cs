using System.Collections.Generic;
using QRSInfo = MelraVex.DalvaLix.QRSDetector.QRSDetector.QRSInfo;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    /// <summary>
    /// Multi-channel QRS detector. Beat times are in seconds from the last Start.
    /// </summary>
    public class DetectorQRS : Detector<float, QRSInfo>
    {
        private MelraVex.DalvaLix.QRSDetector.QRSDetector detector;

        protected override void Init()
        {
            detector = new MelraVex.DalvaLix.QRSDetector.QRSDetector();
            detector.Start(CountOfChannels, SamplingRate);
        }

        /// <summary>
        /// One second per portion, well inside the detector's 1000-sample buffer at 200 Hz.
        /// </summary>
        protected override int GetMaxSmallPortionLength()
        {
            return (int)SamplingRate;
        }

        protected override List<QRSInfo> AnalyzeSmallPortion(float[][] data, int count)
        {
            return detector.Analyse(data, count);
        }
    }
}
