using System;

namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Element-wise operations on float arrays.
    /// </summary>
    public static class MathMethods
    {
        /// <summary>
        /// destination[destinationIndex + i] = atan(source[sourceIndex + i]), in radians.
        /// </summary>
        public static void ArctanOnArray(float[] source, int sourceIndex, float[] destination, int destinationIndex, int count)
        {
            for (int i = 0; i < count; i++)
                destination[destinationIndex + i] = (float)Math.Atan(source[sourceIndex + i]);
        }

        /// <summary>
        /// destination[i] = atan(source[i]) over the whole source.
        /// </summary>
        public static void ArctanOnArray(float[] source, float[] destination)
        {
            ArctanOnArray(source, 0, destination, 0, source.Length);
        }

        /// <summary>
        /// Multiplies every element by factor in place.
        /// </summary>
        public static void MulConst(float[] data, float factor)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] *= factor;
        }
    }
}
