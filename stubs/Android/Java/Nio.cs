// Stand-in for the Android host: Java.Nio exception.
namespace Java.Nio
{
    public class BufferOverflowException : Java.Lang.RuntimeException
    {
        public BufferOverflowException()
        {
        }
    }
}
