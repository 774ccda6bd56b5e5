// Stand-in for the Android host: Java.Lang, the base object and the few Java types the app names.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence
    {
        string ToString();
    }

    public class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value ?? string.Empty;
        }

        public override string ToString()
        {
            return value;
        }
    }

    public sealed class Boolean : Object
    {
        private readonly bool value;

        public Boolean(bool value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value ? "true" : "false";
        }
    }

    public static class Math
    {
        public static double Abs(double a)
        {
            return System.Math.Abs(a);
        }

        public static float Abs(float a)
        {
            return System.Math.Abs(a);
        }

        /// <summary>
        /// Math.Abs throws OverflowException for int.MinValue, where Java's abs returns that value
        /// unchanged; the long overload below does the same for long.MinValue.
        /// </summary>
        public static int Abs(int a)
        {
            return System.Math.Abs(a);
        }

        public static long Abs(long a)
        {
            return System.Math.Abs(a);
        }

        public static double Floor(double a)
        {
            return System.Math.Floor(a);
        }

        public static long Round(double a)
        {
            return (long)System.Math.Floor(a + 0.5);
        }

        public static int Round(float a)
        {
            return (int)System.Math.Floor(a + 0.5f);
        }

        /// <summary>
        /// Math.Sign throws ArithmeticException for NaN, where Java's signum returns NaN, and it
        /// turns -0.0 into +0.0; the float overload below behaves the same.
        /// </summary>
        public static double Signum(double d)
        {
            return System.Math.Sign(d);
        }

        public static float Signum(float f)
        {
            return System.Math.Sign(f);
        }

        public static double Sqrt(double a)
        {
            return System.Math.Sqrt(a);
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public void PrintStackTrace()
        {
            Console.Error.WriteLine(ToString());
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException()
        {
        }

        public IllegalStateException(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    public class IndexOutOfBoundsException : RuntimeException
    {
    }

    public class ArrayIndexOutOfBoundsException : IndexOutOfBoundsException
    {
    }
}
