namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    /// <summary>
    /// Kind of an episode border. Begin and End match the app's point types 0 and 1; Start is
    /// another name for Begin.
    /// </summary>
    public enum ECGEpisodePointTypeEnum
    {
        Begin = 0,
        End = 1,
        Start = Begin
    }
}
