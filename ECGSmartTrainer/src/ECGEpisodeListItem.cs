using MelraVex.DalvaLix.AnalysisOfECGEpisodes;

namespace ECGSmartTrainer
{
    /// <summary>
    /// One mark of a session: the start or end of an ECG episode (EpisodeType), the start or end
    /// of a non-ECG episode such as an electrode break (NonECGEpisodeType), or a moment
    /// (MomentType). Time is in seconds of the session.
    /// </summary>
    public class ECGEpisodeListItem
    {
        public double Time { get; set; }
        public ECGEpisodeTypeEnum EpisodeType { get; set; }
        public ECGMomentTypeEnum MomentType { get; set; } = ECGMomentTypeEnum.None;
        public NonECGEpisodeEnum NonECGEpisodeType { get; set; } = NonECGEpisodeEnum.None;
        public ECGPointType PointType { get; set; }
        public string Value { get; set; }
    }
}
