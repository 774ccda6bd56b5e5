/*
 * Implements ISerializable by reflection. GetObjectData writes each writable instance property
 * marked [Serialize] under its name. The deserialization constructor walks the stored entries,
 * matches each one to such a property by name and converts the value to the property's type.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace MelraVex.Common
{
    /// <summary>
    /// Serializes the properties marked [Serialize], by name; the others keep the values that
    /// their initializers give.
    /// </summary>
    [Serializable]
    public class SimpleSerializedData : ISerializable
    {
        protected SimpleSerializedData()
        {
        }

        protected SimpleSerializedData(SerializationInfo info, StreamingContext context)
        {
            var properties = SerializedProperties();
            var entries = info.GetEnumerator();
            while (entries.MoveNext())
            {
                // Entries with no matching property are ignored, so a renamed or removed property
                // does not stop loading.
                var property = properties.FirstOrDefault(x => x.Name == entries.Name);
                if (property != null)
                    property.SetValue(this, Convert.ChangeType(entries.Value, property.PropertyType));
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            foreach (var property in SerializedProperties())
                info.AddValue(property.Name, property.GetValue(this), property.PropertyType);
        }

        private PropertyInfo[] SerializedProperties()
        {
            // GetType() gives the runtime type, so subclass properties are included; read-only
            // ones are skipped because they could not be set back.
            return GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(x => x.IsDefined(typeof(SerializeAttribute), true) && x.CanWrite)
                .ToArray();
        }
    }
}
