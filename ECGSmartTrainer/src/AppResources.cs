using Android.Content;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Reads a resource value as text. Colour ids come back as "#AARRGGBB", which SKColor.Parse
    /// and Color.ParseColor both read.
    /// </summary>
    public static class AppResources
    {
        public static string Get(Context context, int resId)
        {
            if (context.Resources.GetResourceTypeName(resId) == "color")
            {
                return "#" + ((int)context.Resources.GetColor(resId, null)).ToString("X8");
            }

            return context.Resources.GetString(resId);
        }
    }
}
