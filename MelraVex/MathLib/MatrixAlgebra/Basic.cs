using System;

namespace MelraVex.MathLib.MatrixAlgebra
{
    public static class Basic
    {
        /// <summary>
        /// Sum of absolute values (L1 norm), accumulated in double.
        /// </summary>
        public static float SumAbsArray(float[] data)
        {
            double sum = 0;
            for (int i = 0; i < data.Length; i++)
                sum += Math.Abs(data[i]);
            return (float)sum;
        }
    }
}
