using Newtonsoft.Json;

namespace ECGSmartTrainer
{
    /// <summary>
    /// The recorder connection was restored (the counterpart of the BR break message).
    /// </summary>
    public class TrainingRCMessage : TrainingMessageAncestor //RC data
    {
        [JsonProperty("type")]
        public string type = "RC";

        public TrainingRCMessage(int trainingId, string guid, double time)
        {
            this.id = trainingId;
            this.guid = guid;
            this.time = time;
        }
    }
}
