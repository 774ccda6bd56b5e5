using System.Collections.Generic;
using SQLite;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Local changes of one object (a Training or the CourseSettings) waiting for upload.
    /// ObjectId is the server id, 0 while the server does not know the object yet; ObjectGuid
    /// identifies a session created on the device. APIKey is the course key the changes belong to.
    /// The changes are kept in the Change table and loaded with the changeset by Database.
    /// </summary>
    public class Changeset
    {
        [PrimaryKey, AutoIncrement, Column("id")]
        public int Id { get; set; }

        [Column("class_type")]
        public string ClassType { get; set; }

        [Column("object_id")]
        public int ObjectId { get; set; }

        [Column("object_guid"), Indexed]
        public string ObjectGuid { get; set; }

        [Column("api_key")]
        public string APIKey { get; set; }

        [Ignore]
        public List<Change> Changes { get; set; } = new List<Change>();
    }
}
