// Stand-in for the Android host: Android.Util log, metrics and attribute sets.
using System;
using System.Collections.Generic;

namespace Android.Util
{
    public static class Log
    {
        public static bool Verbose { get; set; } = Environment.GetEnvironmentVariable("ECG_LOG") == "1";

        public static int Debug(string tag, string msg)
        {
            return Write("D", tag, msg);
        }

        public static int Info(string tag, string msg)
        {
            return Write("I", tag, msg);
        }

        public static int Error(string tag, string msg)
        {
            return Write("E", tag, msg);
        }

        private static int Write(string level, string tag, string msg)
        {
            // Prints to standard error only when Verbose is set, and returns 0. Android logs every
            // entry to logcat and returns the bytes written.
            if (Verbose)
            {
                Console.Error.WriteLine(level + "/" + tag + ": " + msg);
            }
            return 0;
        }
    }

    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException()
        {
        }

        public AndroidException(string message) : base(message)
        {
        }
    }

    public interface IAttributeSet
    {
        string GetAttributeValue(string ns, string name);
    }

    /// <summary>The attributes of one layout XML element, by name without prefix.</summary>
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public string GetAttributeValue(string ns, string name)
        {
            return Values.TryGetValue(name, out string v) ? v : null;
        }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.0f;

        public float Xdpi { get; set; } = 320f;

        public float Ydpi { get; set; } = 320f;

        public int WidthPixels { get; set; } = 1080;

        public int HeightPixels { get; set; } = 1920;
    }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            // Sp is scaled by Density here, not by Android's scaledDensity; with the default
            // Density of 2, 10sp gives 20.
            return unit == ComplexUnitType.Px ? value : value * metrics.Density;
        }
    }
}
