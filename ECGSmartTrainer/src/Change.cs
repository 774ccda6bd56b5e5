using SQLite;

namespace ECGSmartTrainer
{
    /// <summary>
    /// One changed property of a changeset: the JSON name and the new value as a JSON literal
    /// (as JsonConvert.ToString writes it, so strings keep their quotes). Stored in its own table
    /// under the id of its changeset.
    /// </summary>
    public class Change
    {
        [PrimaryKey, AutoIncrement, Column("id")]
        public int Id { get; set; }

        [Column("changeset_id"), Indexed]
        public int ChangesetId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("value")]
        public string Value { get; set; }

        public Change()
        {
        }

        public Change(string name, string jsonValue)
        {
            Name = name;
            Value = jsonValue;
        }
    }
}
