using System;

namespace MelraVex.Common
{
    /// <summary>
    /// Marks a property that SimpleSerializedData saves and loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SerializeAttribute : Attribute
    {
    }
}
