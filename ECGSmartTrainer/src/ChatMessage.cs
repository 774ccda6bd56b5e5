/*
 * Describes one chat message as both a SQLite row and a JSON object: Column attributes map
 * properties to table fields, and JsonProperty names map them to JSON keys. Setting
 * SerializeForAPI makes Newtonsoft skip Id, ServerId and IsRead through the ShouldSerialize
 * methods, while Sent lives only in the database.
 */
using System;
using SQLite;
using Newtonsoft.Json;

namespace ECGSmartTrainer
{
    public class ChatMessage
    {
        [AutoIncrement, PrimaryKey]
        [Column("id")]
        public int Id { get; set; }

        /// <summary>
        /// Возвращает false, если при сериализции в JSON, необходимо игнорировать это свойство
        /// </summary>
        public bool ShouldSerializeId()
        {
            return !SerializeForAPI;
        }

        /// <summary>
        /// The server's id travels as JSON key "id" but is stored in column "training_id", apart
        /// from the local autoincrement Id.
        /// </summary>
        [Column("training_id")]
        [JsonProperty("id")]
        public int ServerId { get; set; }

        public bool ShouldSerializeServerId()
        {
            return !SerializeForAPI;
        }

        [Column("course_id")]
        [JsonProperty("course_id")]
        public int? CourseId { get; set; }

        [Column("user_id")]
        [JsonProperty("user_id")]
        public int? UserId { get; set; }

        [Column("patient_id")]
        [JsonProperty("patient_id")]
        public int? PatientId { get; set; }
        
        [JsonIgnore]
        public bool SerializeForAPI { get; set; }

        [Column("content")]
        [JsonProperty("content")]
        public string Content { get; set; }

        [Column("type")]
        [JsonProperty("type")]
        public int? MessageType { get; set; }

        [Column("createdAt")]
        [JsonProperty("createdAt")]
        public DateTime? CreatedAt { get; set; }

        [Column("sent")]
        [JsonIgnore]
        public bool Sent { get; set; }

        [Column("is_read")]
        [JsonProperty("is_read")]
        public int? IsRead { get; set; }

        public bool ShouldSerializeIsRead()
        {
            return !SerializeForAPI;
        }
    }
}
