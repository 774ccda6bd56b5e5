using Newtonsoft.Json;
using SQLite;
using System;
using System.Linq;
using System.Text;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Данные тренировки
    /// </summary>
    public class Training
    {
        /// <summary>
        /// Уникальный id
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// The local database id is left out when the object is serialized for the API.
        /// </summary>
        public bool ShouldSerializeId()
        {
            return !SerializeForAPI;
        }

        /// <summary>
        /// Идентификатор тренировки с сервера
        /// </summary>
        [Column("training_id"), JsonProperty("id")]
        public int TrainingId { get; set; }
        public bool ShouldSerializeTrainingId()
        {
            return !SerializeForAPI;
        }

        /// <summary>
        /// Ид курса
        /// </summary>
        [Column("course_id"), JsonProperty("course_id")]
        public int? CourseId { get; set; }

        /// <summary>
        /// Дата запланированной тренировки
        /// </summary>
        [Column("date"), JsonProperty("date_plan")]
        public DateTime? Date { get; set; }

        /// <summary>
        /// Дата начала тренировки
        /// </summary>
        [Column("date_start"), JsonProperty("date_start")]
        public DateTime? DateStart { get; set; }

        /// <summary>
        /// Дата окончания тренировки
        /// </summary>
        [Column("date_end"), JsonProperty("date_end")]
        public DateTime? DateEnd { get; set; }

        /// <summary>
        /// Описание тренировки
        /// </summary>
        [Column("description"), JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Заметки к тренировке
        /// </summary>
        [Column("comment"), JsonProperty("comment")]
        public string Comment { get; set; }
                
        /// <summary>
        /// Статус тренировки (запланированна/идет/завершена)
        /// </summary>
        [Column("status"), JsonProperty("status")]
        public TrainingStatus Status { get; set; }

        /// <summary>
        /// Максимальный пульс
        /// </summary>
        [Column("heart_rate_max"), JsonProperty("heart_rate_max")]
        public int? HeartRateMax { get; set; }

        /// <summary>
        /// Минимальный пульс
        /// </summary>
        [Column("heart_rate_min"), JsonProperty("heart_rate_min")]
        public int? HeartRateMin { get; set; }

        /// <summary>
        /// Продолжительность тренировки (в минутах)
        /// </summary>
        [Column("duration"), JsonProperty("duration")]
        public int? Duration { get; set; }

        /// <summary>
        /// Название файла с информацией об ЭКГ
        /// </summary>
        [Column("filename"), JsonProperty("filename")]
        public string Filename { get; set; }

        /// <summary>
        /// This flag is checked by the ShouldSerialize methods through Newtonsoft.Json's
        /// ShouldSerialize naming convention; it hides the local id, the server id and the filename
        /// in API payloads.
        /// </summary>
        [JsonIgnore]
        public bool SerializeForAPI { get; set; } = false;

        public bool ShouldSerializeFilename()
        {
            return !SerializeForAPI;
        }

        /// <summary>
        /// Имя файла ЭКГ сигнала на сервере
        /// </summary>
        [Column("ecg_record"), JsonProperty("ecg_record")]
        public string ECGRecord { get; set; }

        public bool ShouldSerializeECGRecord()
        {
            return SerializeECGRecord;
        }

        [JsonIgnore]
        public bool SerializeECGRecord { get; set; } = true;

        /// <summary>
        /// Данные РР-интервалограммы, завернутые в JSON
        /// </summary>
        [Column("rhytmogram"), JsonProperty("rhytmogram")]
        public string Rhytmogram { get; set; }

        /// <summary>
        /// Данные ЭКГ-эпизодов, завернутые в JSON
        /// </summary>
        [Column("ecg_episodes"), JsonProperty("events")]
        public string ECGEpisodes { get; set; }

        /// <summary>
        /// Общее количество шагов за тренировку
        /// </summary>
        [Column("step_count"), JsonProperty("step_count")]
        public int? StepCount { get; set; }

        /// <summary>
        /// Частота шагов в течение тренировки
        /// </summary>
        [Column("step_rates"), JsonProperty("step_rates")]
        public string StepRates { get; set; }

        /// <summary>
        /// Широта и долгота по ходу тренировки, завернутые в JSON
        /// </summary>
        [Column("geolocation_points"), JsonProperty("geolocation_points")]
        [APIUsage(IntroducedAt = 9)]
        public string GeolocationPoints { get; set; }

        /// <summary>
        /// Графический сигнал дыхания, завернутый в JSON
        /// </summary>
        [Column("breath"), JsonProperty("breath")]
        public string Breath { get; set; }

        /// <summary>
        /// Дата обновления
        /// </summary>
        [Column("updatedAt"), JsonProperty("updatedAt")]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Шкала Борга
        /// </summary>
        [Column("borg_scale"), JsonProperty("borg_scale")]
        public int? BorgScale { get; set; }

        /// <summary>
        /// Тип тренировки
        /// </summary>
        [Column("training_type"), JsonProperty("training_type")]
        [APIUsage(IntroducedAt = 3)]
        public int? TrainingType { get; set; }

        /// <summary>
        /// Дистанция маршрута, пройденная за тренировку
        /// </summary>
        [Column("distance"), JsonProperty("distance")]
        [APIUsage(IntroducedAt = 3)]
        public int? Distance { get; set; }

        /// <summary>
        /// Длина пройденного маршрута по локациям
        /// </summary>
        [Column("geo_distance"), JsonProperty("geo_distance")]
        [APIUsage(IntroducedAt = 9)]
        public int? GeoDistance { get; set; }

        /// <summary>
        /// Интерпретация специалиста
        /// </summary>
        [Column("specialist_interpretation"), JsonProperty("specialist_interpretation")]
        [APIUsage(IntroducedAt = 4)]
        public string Interpretation { get; set; }

        /// <summary>
        /// Тренировка времянка? (начало работы с устройством)
        /// </summary>
        [Column("inapp_temporary"), JsonIgnore]
        public bool IsTemporary { get; set; } = false;

        /// <summary>
        /// Признак конвертации
        /// </summary>
        [Column("inapp_typechange"), JsonIgnore]
        public SessionTypeChange TrainingTypeChange { get; set; } = SessionTypeChange.NoChange;

        /// <summary>
        /// Результат конвертации
        /// </summary>
        public enum SessionTypeChange
        {
            NoChange,
            ConvertTo6MWT,
            ConvertToOrdinary
        }

        /// <summary>
        /// Значение шкалы Борга ДО ТРЕНИРОВКИ
        /// </summary>
        [Column("borg_scale_before"), JsonProperty("borg_scale_before")]
        [APIUsage(IntroducedAt = 9)]
        public int? BorgScaleBefore { get; set; }

        /// <summary>
        /// Значение насыщения кислородом ДО ТРЕНИРОВКИ.
        /// </summary>
        [Column("saturation_before"), JsonProperty("saturation_before")]
        [APIUsage(IntroducedAt = 9)]
        public double? SaturationBefore { get; set; }

        /// <summary>
        /// Значение насыщения кислородом ПОСЛЕ ТРЕНИРОВКИ.
        /// </summary>
        [Column("saturation_after"), JsonProperty("saturation_after")]
        [APIUsage(IntroducedAt = 9)]
        public double? SaturationAfter { get; set; }

        /// <summary>
        /// Значение артериального давления ДО ТРЕНИРОВКИ.
        /// </summary>
        [Column("blood_pressure_before"), JsonProperty("blood_pressure_before")]
        [APIUsage(IntroducedAt = 9)]
        public string BloodPressureBefore { get; set; }

        /// <summary>
        /// Значение артериального давления ПОСЛЕ ТРЕНИРОВКИ.
        /// </summary>
        [Column("blood_pressure_after"), JsonProperty("blood_pressure_after")]
        [APIUsage(IntroducedAt = 9)]
        public string BloodPressureAfter { get; set; }



        /// <summary>
        /// Создать лобальный Guid тренировки (для создания тренировок на устройстве)
        /// </summary>
        private static string CreateGuid(int length)
        {
            // A new Random is created on each call, and it is seeded from the clock, so objects
            // created in quick succession can receive the same Guid.
            Random random = new Random();
            string allchar = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var ret = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                ret.Append(allchar[random.Next(allchar.Length)]);
            }
            return ret.ToString();
        }

        [Column("guid"), JsonProperty("guid")]
        public string Guid { get; set; } = CreateGuid(8);

        /// <summary>
        /// The local Guid is returned only while the server has not yet assigned a TrainingId, so
        /// the server can match a session that was created on the device.
        /// </summary>
        public string GetGuidIfNeeded()
        {
            if (TrainingId != 0)
            {
                return null;
            }
            return Guid;
        }

        /// <summary>
        /// КПД тренировки (0..100%)
        /// </summary>
        [Column("efficiency"), JsonProperty("efficiency")]
        [APIUsage(IntroducedAt = 8)]
        public double? TrainingEfficiency { get; set; }

        /// <summary>
        /// Синхронизация с сервером
        /// </summary>
        [Column("syncStatus"), JsonIgnore]
        public TrainingSyncStatus SyncStatus { get; set; } = TrainingSyncStatus.FullSync;

        /// <summary>
        /// Установлены пределы по пульсу
        /// </summary>
        public bool HasHeartRateLimits()
        {
            // Either limit being positive counts as a limit; a null value is treated as 0.
            return (HeartRateMin ?? 0) > 0 || (HeartRateMax ?? 0) > 0;
        }

        public enum GoalAchievementStatus
        {
            Achieved,
            NotAchieved,
            NotTracked
        }

        /// <summary>
        /// Достигнута ли цель по пульсу
        /// </summary>
        public GoalAchievementStatus HeartRateGoalAchived()
        {
            // The goal counts as reached when efficiency is at least 80%. For example, 0.82 gives
            // 82 and is Achieved, while 0.79 is NotAchieved.
            if(Status != TrainingStatus.Completed || !HasHeartRateLimits() || TrainingEfficiency == null)
            {
                return GoalAchievementStatus.NotTracked;
            }

            const double MIN_COMPLETED_PERCENT = 80f;
            double percent = (TrainingEfficiency * 100 ?? 0);

            return (percent >= MIN_COMPLETED_PERCENT) ? GoalAchievementStatus.Achieved : GoalAchievementStatus.NotAchieved;
        }

        /// <summary>
        /// Установлены пределы по продолжительности
        /// </summary>
        public bool HasDurationLimit()
        {
            if (Duration.HasValue)
            {
                return Duration.Value > 0;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Достигнута ли цель по количеству минут тренировки
        /// </summary>
        public GoalAchievementStatus DurationGoalAchived()
        {
            if(Status != TrainingStatus.Completed)
            {
                return GoalAchievementStatus.NotTracked;
            }

            if (!HasDurationLimit())
            {
                return GoalAchievementStatus.NotTracked;
            }

            // DateStart.Value is read without a check, so a completed session with a duration
            // limit must have DateStart set.
            if(DateEnd.Equals(null))
            {
                return GoalAchievementStatus.NotTracked;
            }

            var totalSeconds = (DateEnd.Value - DateStart.Value).TotalSeconds;
            // Duration is in minutes. For example, with a limit of 30, at least 1800 seconds
            // between start and end are needed.
            var result = totalSeconds >= (Duration * 60);
            return result ? GoalAchievementStatus.Achieved : GoalAchievementStatus.NotAchieved;
        }

        /// <summary>
        /// Достигнуты ли цели по тренировке
        /// </summary>
        public GoalAchievementStatus IsTrainingGoalsAchived()
        {
            var duration = DurationGoalAchived();
            var heartRate = HeartRateGoalAchived();

            // A single NotAchieved goal fails the session. If one goal is Achieved and the other
            // is NotTracked, the result is Achieved.
            if(duration == GoalAchievementStatus.NotAchieved || heartRate == GoalAchievementStatus.NotAchieved)
            {
                return GoalAchievementStatus.NotAchieved;
            }

            if(duration == GoalAchievementStatus.NotTracked && heartRate == GoalAchievementStatus.NotTracked)
            {
                return GoalAchievementStatus.NotTracked;
            }

            return GoalAchievementStatus.Achieved;

        }

        /// <summary>
        /// Сессия является шестиминуткой? 0 - нет, 1 - да
        /// </summary>
        public int Is6MWT()
        {
            // Type 1, or a pending conversion to 6MWT, marks the session as a six-minute walk test
            // even before its stored type changes.
            if (TrainingType == 1 ||
                TrainingTypeChange == SessionTypeChange.ConvertTo6MWT)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

    }



    /// <summary>
    /// Marks a property by the API version range in which it is sent: IntroducedAt is inclusive,
    /// DeprecatedAt is exclusive, and -1 means no bound.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    public sealed class APIUsageAttribute : Attribute
    {
        public APIUsageAttribute()
        {
            IntroducedAt = -1;
            DeprecatedAt = -1;
        }

        public int IntroducedAt { get; set; }
        public int DeprecatedAt { get; set; }
    }

}
