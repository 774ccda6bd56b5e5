using MelraVex.DalvaLix.AnalysisOfECGEpisodes;
using Newtonsoft.Json;

namespace ECGSmartTrainer
{
    /// <summary>
    /// An ECG episode or a moment event. The enums are sent as their numbers; value is omitted
    /// when null.
    /// </summary>
    public class TrainingEpisodeMessage : TrainingMessageAncestor //Episode data
    {
        /// <summary>
        /// Json.NET writes these enums as numbers without a string-enum converter, so renumbering a
        /// member changes what is sent.
        /// </summary>
        [JsonProperty("episodeType")]
        public ECGEpisodeTypeEnum episodeType;

        [JsonProperty("momentType")]
        public ECGMomentTypeEnum momentType;

        [JsonProperty("pointType")]
        public ECGPointType pointType;

        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public string value;

        [JsonProperty("type")]
        public string type = "EPISODE";

        /// <summary>
        /// All three enum fields are always written, even when only some apply to the event.
        /// </summary>
        public TrainingEpisodeMessage(int trainingId, string guid, double time, ECGEpisodeTypeEnum episodeType,
            ECGMomentTypeEnum momentType, ECGPointType pointType, string value)
        {
            this.id = trainingId;
            this.guid = guid;
            this.time = time;
            this.episodeType = episodeType;
            this.momentType = momentType;
            this.pointType = pointType;
            this.value = value;
        }
    }
}
