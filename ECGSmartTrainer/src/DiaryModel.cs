using Newtonsoft.Json;

namespace ECGSmartTrainer
{
    /// <summary>
    /// One diary entry, sent to the clinic as the JSON content of a Diary chat message.
    /// Intensities are values of DiaryActivity.IntensityScaleItems; null means not answered.
    /// </summary>
    public class DiaryModel
    {
        [JsonProperty("breath_shortness_at_rest", NullValueHandling = NullValueHandling.Ignore)]
        public int? BreathShortnessAtRestIntensity { get; set; }

        [JsonProperty("breath_shortness_on_exertion", NullValueHandling = NullValueHandling.Ignore)]
        public int? BreathShortnessOnExertionIntensity { get; set; }

        [JsonProperty("heart_pain_attacks", NullValueHandling = NullValueHandling.Ignore)]
        public int? HeartPainAttacksNumber { get; set; }

        [JsonProperty("pain_behind_chest", NullValueHandling = NullValueHandling.Ignore)]
        public int? PainBehindChestIntensity { get; set; }

        [JsonProperty("body_weight", NullValueHandling = NullValueHandling.Ignore)]
        public double? BodyWeigth { get; set; }

        [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        public string Comment { get; set; }

        public static DiaryModel Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<DiaryModel>(json);
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
