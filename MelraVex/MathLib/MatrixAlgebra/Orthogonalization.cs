using System;

namespace MelraVex.MathLib.MatrixAlgebra
{
    public static class Orthogonalization
    {
        /// <summary>
        /// Modified Gram-Schmidt in place: the rows of vectors, taken in order over their first
        /// length elements, are replaced by an orthonormal basis of the same nested spans.
        /// </summary>
        public static void ModifiedGramSchmidt_WithNormalization(double[][] vectors, int length)
        {
            for (int i = 0; i < vectors.Length; i++)
            {
                double[] v = vectors[i];
                double norm = 0;
                for (int t = 0; t < length; t++)
                    norm += v[t] * v[t];
                norm = Math.Sqrt(norm);
                for (int t = 0; t < length; t++)
                    v[t] /= norm;

                // Removes the new direction from the later rows straight away.
                for (int j = i + 1; j < vectors.Length; j++)
                {
                    double[] w = vectors[j];
                    double dot = 0;
                    for (int t = 0; t < length; t++)
                        dot += v[t] * w[t];
                    for (int t = 0; t < length; t++)
                        w[t] -= dot * v[t];
                }
            }
        }
    }
}
