/*
 * Describes one course settings record, mapped both to a local SQLite table through Column
 * attributes and to server JSON through JsonProperty attributes. local_id is the auto-increment
 * local key, while Id carries the server's id. Most options are nullable ints used as flags.
 * isOffline has a column but no JSON name and is exposed through IsOffline, which reads null as
 * false. CreateOfflineCourseSettings builds default telemetry settings for use without a server
 * record, with UTC timestamps.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace ECGSmartTrainer
{
    public class CourseSettings
    {
        /// <summary>
        /// This is the local key and has no JSON name.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("local_id")]
        public int local_id { get; set; }

        /// <summary>
        /// Server-side id. It stays 0 for settings built offline.
        /// </summary>
        [Column("id")]
        [JsonProperty("id")]
        public int Id { get; set; }

        [Column("status")]
        [JsonProperty("status")]
        public int Status { get; set; }

        [Column("course_type")]
        [JsonProperty("course_type")]
        public CourseType CourseType { get; set; }

        [Column("course_hr_max")]
        [JsonProperty("course_hr_max")]
        public int? MaxHR { get; set; }

        [Column("course_hr_min")]
        [JsonProperty("course_hr_min")]
        public int? MinHR { get; set; }

        [Column("training_duration")]
        [JsonProperty("training_duration")]
        public int? TrainingDuration { get; set; }

        [Column("opt_watch_hr")]
        [JsonProperty("opt_watch_hr")]
        public int? WatchHR { get; set; }

        [Column("opt_calc_arrythmias")]
        [JsonProperty("opt_calc_arrythmias")]
        public int? CalculateArrythmias { get; set; }

        [Column("opt_calc_st")]
        [JsonProperty("opt_calc_st")]
        public int? CalculateST { get; set; }

        [Column("opt_borg")]
        [JsonProperty("opt_borg")]
        public int? Borg { get; set; }

        [Column("opt_borg_start")]
        [JsonProperty("opt_borg_start")]
        [APIUsage(IntroducedAt = 9)]
        public int? BorgStart { get; set; }

        [Column("start_date")]
        [JsonProperty("start_date")]
        public DateTime? StartDate { get; set; }

        [Column("close_date")]
        [JsonProperty("close_date")]
        public DateTime? CloseDate { get; set; }

        [Column("opt_show_events")]
        [JsonProperty("opt_show_events")]
        public int? ShowEvents { get; set; }

        [Column("opt_show_duration")]
        [JsonProperty("opt_show_duration")]
        public int? ShowDuration { get; set; }

        [Column("auto_session_stop")]
        [JsonProperty("auto_session_stop")]
        public int? AutoStopSession { get; set; }

        [Column("updatedAt")]
        [JsonProperty("updatedAt")]
        public DateTime? UpdatedAt { get; set; }

        [Column("firebase_token")]
        [JsonProperty("firebase_token")]
        [APIUsage(IntroducedAt = 5)]
        public string FirebaseToken { get; set; }

        /// <summary>
        /// Nullable in storage so that rows with no value still read as online through IsOffline.
        /// </summary>
        [Column("is_offline")]
        bool? isOffline { get; set; }

        public bool IsOffline
        {
            get { return isOffline ?? false; }
            set { isOffline = value; }
        }
        /// <summary>
        /// Builds offline settings that enable arrhythmia calculation and Borg, and turn off the
        /// other options. Id, Status, the heart-rate limits, TrainingDuration, CloseDate and
        /// FirebaseToken are left at their defaults. Both timestamps are taken from the current
        /// time converted to UTC.
        /// </summary>
        public static CourseSettings CreateOfflineCourseSettings()
        {
            return new CourseSettings()
            {
                CourseType = CourseType.Telemetry,
                BorgStart = 0,
                ShowEvents = 0,
                CalculateArrythmias = 1,
                CalculateST = 0,
                ShowDuration = 0,
                AutoStopSession = 0,
                WatchHR = 0,
                StartDate = DateTime.Now.ToUniversalTime(),
                UpdatedAt = DateTime.Now.ToUniversalTime(),
                Borg = 1,
                IsOffline = true
            };
        }
    }
}
