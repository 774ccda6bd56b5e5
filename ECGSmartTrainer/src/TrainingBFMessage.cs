/*
 * Carries one breathing frequency reading for Newtonsoft JSON output as "value", with "type"
 * initialized to "BF"; the constructor also fills id, guid and time, which the base message
 * declares.
 */
using Newtonsoft.Json;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Breathing frequency, breaths per minute.
    /// </summary>
    public class TrainingBFMessage : TrainingMessageAncestor //BF data
    {
        [JsonProperty("value")]
        public double value;

        [JsonProperty("type")]
        public string type = "BF";

        public TrainingBFMessage(int trainingId, string guid, double time, double value)
        {
            this.id = trainingId;
            this.guid = guid;
            this.time = time;
            this.value = value;
        }
    }
}
