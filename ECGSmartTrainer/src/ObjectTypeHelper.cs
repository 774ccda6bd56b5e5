namespace ECGSmartTrainer
{
    /// <summary>
    /// Reaches a hidden Instance property through reflection.
    /// </summary>
    public static class ObjectTypeHelper
    {
        /// <summary>
        /// This method should only be used by xamarin developer as Java.Lang.Object.Instance field
        /// is hidden and can be changed at any moment
        /// </summary>
        /// <typeparam name="T">Convert destination type</typeparam>
        /// <param name="obj">Convert source</param>
        public static T Cast<T>(this Java.Lang.Object obj) where T : class
        {
            var propertyInfo = obj.GetType().GetProperty("Instance");

            // Returns null when the property is absent or holds a value of another type.
            return propertyInfo == null ? null : propertyInfo.GetValue(obj, null) as T;
        }
    }
}
