// Stand-in for the Android host: Java.Util locale and UUID.
namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language)
        {
            Language = language;
        }

        public string Language { get; }
    }

    public sealed class UUID : Java.Lang.Object
    {
        private readonly string text;

        private UUID(string text)
        {
            this.text = text;
        }

        public static UUID FromString(string name)
        {
            // Malformed text throws FormatException here, not Java's IllegalArgumentException.
            return new UUID(System.Guid.Parse(name).ToString());
        }

        public override string ToString()
        {
            return text;
        }
    }
}
