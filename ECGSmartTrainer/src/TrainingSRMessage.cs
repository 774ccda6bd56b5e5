/*
 * Carries one step rate reading for Newtonsoft JSON output as "value", with "type" initialized to
 * "SR"; the constructor also fills id, guid and time, which the base message declares.
 */
using Newtonsoft.Json;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Step rate, steps per minute.
    /// </summary>
    public class TrainingSRMessage : TrainingMessageAncestor //SR data
    {
        [JsonProperty("value")]
        public int value;

        [JsonProperty("type")]
        public string type = "SR";

        public TrainingSRMessage(int trainingId, string guid, double time, int value)
        {
            this.id = trainingId;
            this.guid = guid;
            this.time = time;
            this.value = value;
        }
    }
}
