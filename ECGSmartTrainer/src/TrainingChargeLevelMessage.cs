using Newtonsoft.Json;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Battery levels of the recorder and of the phone, in percent.
    /// </summary>
    public class TrainingChargeLevelMessage : TrainingMessageAncestor //Charge level data
    {
        [JsonProperty("deviceChargeLevel")]
        public int deviceChargeLevel;

        [JsonProperty("phoneChargeLevel")]
        public int phoneChargeLevel;

        /// <summary>
        /// Fixed discriminator for this message kind.
        /// </summary>
        [JsonProperty("type")]
        public string type = "CHARGE";

        /// <summary>
        /// Neither charge level is range-checked here, so any int passes into the JSON unchanged.
        /// </summary>
        public TrainingChargeLevelMessage(int trainingId, string guid, double time, int deviceChargeLevel, int phoneChargeLevel)
        {
            this.id = trainingId;
            this.guid = guid;
            this.time = time;
            this.deviceChargeLevel = deviceChargeLevel;
            this.phoneChargeLevel = phoneChargeLevel;
        }
    }
}
