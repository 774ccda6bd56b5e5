/*
 * Defines the JSON payloads for a training session. These are time series of heart rate, BR
 * values, step rate and geolocation, a list of ECG episodes, and single messages that mark a
 * training's start, end or one sample. Each series keeps a value list and a time list, appended
 * together under a lock so that one index pairs a value with its time. Serialize takes the same
 * lock. The message classes share id, time, optional session data and guid from a common base, and
 * each adds a type code.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ECGSmartTrainer
{
    public class HRData
    {
        /// <summary>
        /// Public fields, so callers can reach the lists directly as well as through Add.
        /// </summary>
        [JsonProperty("hrValues")]
        public List<double> hrValues = new List<double>();

        [JsonProperty("timeValues")]
        public List<double> timeValues = new List<double>();

        /// <summary>
        /// Shared by Add and Serialize, so a serialized snapshot never has one list longer than the
        /// other.
        /// </summary>
        object locker = new object();

        public void Add(double time, double hr)
        {
            lock (locker)
            {
                hrValues.Add(hr);
                timeValues.Add(time);
            }
        }

        public void Clear()
        {
            hrValues.Clear();
            timeValues.Clear();
        }

        public string Serialize()
        {
            // Doubles in both lists are written through DoubleFormatConverter.
            lock (locker) { return JsonConvert.SerializeObject(this, new DoubleFormatConverter()); }
        }
    }

    /// <summary>
    /// Same shape as HRData, but the lists are private. They reach JSON only through their
    /// JsonProperty attributes.
    /// </summary>
    public class BRData
    {
        [JsonProperty("brValues")]
        List<double> brValues = new List<double>();
        [JsonProperty("timeValues")]
        List<double> timeValues = new List<double>();
                
        object locker = new object();

        /// <summary>
        /// The hr parameter carries the BR value stored at the same index as its time.
        /// </summary>
        public void Add(double time, double hr)
        {
            lock (locker)
            {
                brValues.Add(hr);
                timeValues.Add(time);
            }
        }

        public void Clear()
        {
            brValues.Clear();
            timeValues.Clear();
        }

        public string Serialize()
        {
            lock (locker) { return JsonConvert.SerializeObject(this, new DoubleFormatConverter()); }
        }
    }

    public class StepRateData
    {
        /// <summary>
        /// Rates and times are whole numbers here, unlike the double lists of HRData and BRData.
        /// </summary>
        [JsonProperty("rateValues")]
        List<int> rateValues = new List<int>();

        [JsonProperty("timeValues")]
        List<int> timeValues = new List<int>();

        object locker = new object();

        public void Add(int time, int rate)
        {
            lock (locker)
            {
                rateValues.Add(rate);
                timeValues.Add(time);
            }
        }

        public void Clear()
        {
            rateValues.Clear();
            timeValues.Clear();
        }

        /// <summary>
        /// returnes <0 of no data exist
        /// </summary>
        /// <returns></returns>
        public int GetLastRate()
        {
            // Returns the most recently appended rate, or -1 when nothing has been added.
            if (rateValues.Count > 0)
                return rateValues[rateValues.Count - 1];

            return -1;
        }

        public string Serialize()
        {
            lock (locker) { return JsonConvert.SerializeObject(this, new DoubleFormatConverter()); }
        }
    }

    // геолокация
    public class GeolocationItem
    {
        /// <summary>
        /// Coordinates go through GeoDataDoubleJsonConverter, while accuracy and speed use
        /// DoubleFormatConverter. This lets the two groups be formatted differently.
        /// </summary>
        [JsonProperty("latitude"), JsonConverter(typeof(GeoDataDoubleJsonConverter))]
        public double Latitude { get; set; }

        [JsonProperty("longitude"), JsonConverter(typeof(GeoDataDoubleJsonConverter))]
        public double Longitude { get; set; }

        [JsonProperty("altitude"), JsonConverter(typeof(GeoDataDoubleJsonConverter))]
        public double Altitude { get; set; }

        [JsonProperty("accuracy"), JsonConverter(typeof(DoubleFormatConverter))]
        public double Accuracy { get; set; }

        [JsonProperty("speed"), JsonConverter(typeof(DoubleFormatConverter))]
        public double Speed { get; set; }

        public GeolocationItem(double latitude, double longitude, double altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public GeolocationItem()
        {
        }

        public string Serialize()
        {
            // No converters are passed because the property attributes already choose them.
            return JsonConvert.SerializeObject(this);
        }
    }

    public class GeolocationData
    {
        [JsonProperty("geolocationValues")]
        List<GeolocationItem> _geolocationValues = new List<GeolocationItem>();

        [JsonProperty("timeValues")]
        List<int> _timeValues = new List<int>();

        /// <summary>
        /// Excluded from JSON, so only the two lists are written.
        /// </summary>
        [JsonIgnore]
        public int Count
        {
            get { return _geolocationValues.Count; }
        }

        object _locker = new object();

        /// <summary>
        /// The parameter named rate is the location item paired with time at the same index.
        /// </summary>
        public void Add(int time, GeolocationItem rate)
        {
            lock (_locker)
            {
                _geolocationValues.Add(rate);
                _timeValues.Add(time);
            }
        }

        public void Clear()
        {
            _geolocationValues.Clear();
            _timeValues.Clear();
        }

        /// <summary>
        /// returnes default if no data exist
        /// </summary>
        /// <returns></returns>
        public GeolocationItem GetLastItem()
        {
            // Returns null, not a default item, when the list is empty.
            if (_geolocationValues.Count > 0)
                return _geolocationValues[_geolocationValues.Count - 1];

            return null;
        }

        public List<GeolocationItem> GetAll()
        {
            // Hands out the stored list itself, so changes made through it change this object.
            return _geolocationValues;
        }

        public string Serialize()
        {
            lock (_locker) { return JsonConvert.SerializeObject(this); }
        }
    }

    // события
    public class ECGEpisode
    {
        [JsonProperty("beginTime")] public double beginTime;
        [JsonProperty("endTime")] public double endTime;
        [JsonProperty("episodeType")] public string episodeType;
        /// <summary>
        /// Left out of JSON when null, which is what the three-argument constructor produces.
        /// </summary>
        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)] public string value;

        public ECGEpisode(double beginTime, double endTime, string episodeType)
        {
            this.beginTime = beginTime;
            this.endTime = endTime;
            this.episodeType = episodeType;
            this.value = null;
        }

        public ECGEpisode(double beginTime, double endTime, string episodeType, string value)
        {
            this.beginTime = beginTime;
            this.endTime = endTime;
            this.episodeType = episodeType;
            this.value = value;
        }

        public ECGEpisode() { }
    }

    public class EpisodesData
    {
        List<ECGEpisode> ecgEpisodes = new List<ECGEpisode>();

        object locker = new object();

        public void Add(double beginTime, double endTime, string episodeType, string value)
        {
            lock (locker)
            {
                ecgEpisodes.Add(new ECGEpisode(beginTime, endTime, episodeType, value));
            }
        }

        /// <summary>
        /// Shifts every episode by the same amount. An episode from 12.5 to 14 with offset 60
        /// becomes 72.5 to 74.
        /// </summary>
        public void AddOffset(int timeOffset)
        {
            foreach (var item in ecgEpisodes)
            {
                item.beginTime += timeOffset;
                item.endTime += timeOffset;
            }
        }

        public void Clear()
        {
            ecgEpisodes.Clear();
        }

        public string Serialize()
        {
            // Writes the bare list as a JSON array, not as an object wrapping it.
            lock (locker) { return JsonConvert.SerializeObject(ecgEpisodes, new DoubleFormatConverter()); }
        }
    }

    /// <summary>
    /// Serialize on a subclass also writes that subclass's type and data fields, because Json.NET
    /// serializes the object's runtime type.
    /// </summary>
    public class TrainingMessageAncestor
    {
        [JsonProperty("tr_id")]
        public int id;

        /// <summary>
        /// Omitted when null. None of the constructors here set it.
        /// </summary>
        [JsonProperty("sess_data", NullValueHandling = NullValueHandling.Ignore)]
        public Newtonsoft.Json.Linq.JObject sessionData;

        [JsonProperty("time")]
        public double time;

        [JsonProperty("guid", NullValueHandling = NullValueHandling.Ignore)]
        public string guid;
        

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, new DoubleFormatConverter());
        }
    }

    public class TrainingBeginMessage : TrainingMessageAncestor //TBdata
    {
        /// <summary>
        /// The type codes TB, TE, HR, GEO and BR tell the message kinds apart in JSON.
        /// </summary>
        [JsonProperty("type")]
        public string type = "TB";

        public TrainingBeginMessage(int trainingId, string guid, double time)
        {
            this.id = trainingId;
            this.time = time;
            this.guid = guid;
        }
    }

    public class TrainingEndMessage : TrainingMessageAncestor
    {
        [JsonProperty("type")]
        public string type = "TE";

        /// <summary>
        /// No guid is set, so the guid field is omitted from the end message.
        /// </summary>
        public TrainingEndMessage(int trainingId, double time)
        {
            this.id = trainingId;
            this.time = time;
        }
    }

    public class TrainingHRMessage : TrainingMessageAncestor //HRdata
    {
        /// <summary>
        /// Heart rate is sent as an int here, although HRData stores doubles.
        /// </summary>
        [JsonProperty("value")]
        public int value;

        [JsonProperty("type")]
        public string type = "HR";

        public TrainingHRMessage(int trainingId, string guid, double time, int value)
        {
            this.id = trainingId;
            this.time = time;
            this.value = value;
            this.guid = guid;
        }
    }

    public class TrainingGeoMessage : TrainingMessageAncestor //GeoData
    {
        /// <summary>
        /// Uses the same converter as GeolocationItem's coordinates, so both write coordinates
        /// alike.
        /// </summary>
        [JsonProperty("latitude"), JsonConverter(typeof(GeoDataDoubleJsonConverter))]
        public double latitude;

        [JsonProperty("longitude"), JsonConverter(typeof(GeoDataDoubleJsonConverter))]
        public double longitude;

        [JsonProperty("altitude"), JsonConverter(typeof(GeoDataDoubleJsonConverter))]
        public double altitude;

        [JsonProperty("type")]
        public string type = "GEO";

        public TrainingGeoMessage(int trainingId, string guid, double time, double latitude, double longitude, double altitude)
        {
            this.id = trainingId;
            this.time = time;
            this.guid = guid;
            this.latitude = latitude;
            this.longitude = longitude;
            this.altitude = altitude;
        }
    }

    public class TrainingBRMessage : TrainingMessageAncestor //BR data
    {
        [JsonProperty("type")]
        public string type = "BR";

        /// <summary>
        /// Carries only the base fields and its type code; no BR value is included.
        /// </summary>
        public TrainingBRMessage(int trainingId, string guid, double time)
        {
            this.id = trainingId;
            this.guid = guid;
            this.time = time;
        }
    }
}
