using System.Collections.Generic;
using System.Linq;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Collects the marks of a session and turns them into the episode list stored with the
    /// training: a start and its matching end become one episode, a start still open becomes an
    /// episode up to the time given to CalcEpisodes, and a moment becomes an episode of no length.
    /// The type of each episode is the name of its ECG episode, non-ECG episode or moment.
    /// </summary>
    public class EpisodesStorage
    {
        private readonly List<ECGEpisodeListItem> items = new List<ECGEpisodeListItem>();
        private EpisodesData episodesData = new EpisodesData();
        private readonly object locker = new object();

        public void Add(ECGEpisodeListItem item)
        {
            lock (locker)
            {
                items.Add(item);
            }
        }

        private static string TypeName(ECGEpisodeListItem item)
        {
            if (item.PointType == ECGPointType.Moment)
                return item.MomentType != ECGMomentTypeEnum.None ? item.MomentType.ToString() : item.NonECGEpisodeType.ToString();
            if (item.NonECGEpisodeType != NonECGEpisodeEnum.None)
                return item.NonECGEpisodeType.ToString();
            return item.EpisodeType.ToString();
        }

        /// <summary>
        /// An end matches the earliest open start of the same type and value. An end with no open
        /// start is dropped.
        /// </summary>
        public void CalcEpisodes(double time)
        {
            EpisodesData data = new EpisodesData();
            lock (locker)
            {
                List<ECGEpisodeListItem> open = new List<ECGEpisodeListItem>();
                foreach (var item in items.OrderBy(i => i.Time))
                {
                    switch (item.PointType)
                    {
                        case ECGPointType.Moment:
                            data.Add(item.Time, item.Time, TypeName(item), item.Value);
                            break;
                        case ECGPointType.Start:
                            open.Add(item);
                            break;
                        case ECGPointType.End:
                            var start = open.FirstOrDefault(o => TypeName(o) == TypeName(item) && o.Value == item.Value);
                            if (start != null)
                            {
                                open.Remove(start);
                                data.Add(start.Time, item.Time, TypeName(start), start.Value);
                            }
                            break;
                    }
                }
                foreach (var start in open)
                    data.Add(start.Time, time, TypeName(start), start.Value);
                episodesData = data;
            }
        }

        /// <summary>
        /// The episodes of the last CalcEpisodes as a JSON array.
        /// </summary>
        public string GetEpisodes()
        {
            return episodesData.Serialize();
        }

        public int CountUserEventEpisodes()
        {
            lock (locker)
            {
                return items.Count(i => i.MomentType == ECGMomentTypeEnum.UserEvent);
            }
        }
    }
}
