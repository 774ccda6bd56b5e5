using System;

namespace MelraVex.MathLib.Resampling
{
    /// <summary>
    /// Сигнал с одной частотой квантования по времени приводится к другой путём взятия усредненных
    /// на границах квантования значений.
    /// Это - низкочастотный цифровой фильтр.
    /// </summary>
    public class OnLineStepwiseSignalResampler
    {
        #region Поля и Свойства
        // Степень двойки, на которую увеличено отношение частот
        private int coeff;
        // Отношение sourceFrequency/destinationFrequency, умноженное на 2 в степени coeff
        private double frRatio;
        // Остаток входных данных
        private double remainder;
        // Текущая сумма входных данных
        private double summ;
        // Входная частота квантования
        private double sourceFrequency;
        // Выходная частота квантования
        private double destinationFrequency;

        #endregion
        #region Конструкторы

        /// <summary>
        /// Создание экземпляра
        /// <param name="destinationFrequency">
        /// Выходная частота квантования
        /// </param>
        /// <param name="sourceFrequency">
        /// Входная частота квантования
        /// </param>
        /// </summary>
        /// <remarks>
        /// При sourceFrequency меньшей destinationFrequency возможны неточности в ресэмплировании
        /// </remarks>
        public OnLineStepwiseSignalResampler(double sourceFrequency, double destinationFrequency)
        {
            // Both rates must be strictly positive. A zero source rate would make the ratio zero,
            // and the doubling loop below would never end.
            if (destinationFrequency <= 0 || sourceFrequency <= 0)
                throw new Exception("Одна из частот квантования больше или равна нулю!");

            frRatio = sourceFrequency / destinationFrequency;
            coeff = 0;

            // Doubling makes the ratio at least 1, so each output covers at least one input step.
            // For example, 100 to 300 gives 0.333, then 0.667, then 1.333 with coeff 2. Each input
            // sample is then fed 2^coeff = 4 times.
            while (frRatio < 1)
            {
                frRatio *= 2;
                coeff++;
            }
            // The remainder is how many input steps are still needed to close the current output
            // interval. A fresh interval needs the whole ratio.
            remainder = frRatio;
            summ = 0;

            this.sourceFrequency = sourceFrequency;
            this.destinationFrequency = destinationFrequency;
        }
        #endregion
        #region Процедуры и функции

        /// <summary>
        /// Процедура производит ресамплирование сигнала до целевой частоты
        /// </summary>
        /// <param name="sourceData">
        /// Входные данные
        /// </param>
        /// <param name="sourceCount">
        /// Число исходных данных для ресамплирования
        /// </param>
        /// <param name="destinationCount">
        /// Число выходных данных
        /// </param>
        /// <param name="destinationData">
        /// Выходные данные
        /// </param>
        /// <remarks>
        /// При sourceFrequency меньшей destinationFrequency возможны неточности в ресэмплировании.
        /// Входные и выходные данные должны иметь одинаковый тип.
        /// </remarks>
        public void Resample(float[] sourceData, int sourceCount, ref float[] destinationData, ref int destinationCount)
        {
            // Число входных данных
            int inputCount = sourceCount << coeff;
            // Множитель для текущей суммы выходных данных
            double divider = 1 / frRatio;

            int destinationDataCapacity = destinationData == null ? 0 : destinationData.Length;
            // This is the output count expected for the block. frRatio - remainder is the part of
            // the current interval already filled by earlier calls. Rounding can make it one
            // short, so the writes below still grow the array if needed.
            int necessaryDestinationCount = (int)((inputCount + frRatio - remainder) / frRatio);
            if (destinationDataCapacity < necessaryDestinationCount)
            {
                destinationDataCapacity = necessaryDestinationCount;
                destinationData = new float[destinationDataCapacity];
            }
            destinationCount = 0;

            double scaledInput;
            for (int i = 0; i < inputCount; i++)
            {
                // Only a fraction of this step is still needed, so that share closes the interval.
                // The leftover 1 - remainder starts the next sum.
                if (remainder < 1)
                {
                    // Shifting right by coeff repeats each real sample 2^coeff times, matching the
                    // doubled ratio.
                    scaledInput = sourceData[i >> coeff];

                    summ += remainder * scaledInput;
                    if (destinationCount == destinationDataCapacity)
                        Array.Resize(ref destinationData, destinationCount + 1);
                    // Dividing by the ratio turns the weighted sum into the mean over the
                    // interval.
                    destinationData[destinationCount] = (float)(summ * divider);
                    remainder = 1 - remainder;
                    summ = remainder * scaledInput;
                    // The next interval has already received 1 - remainder, so it still needs
                    // frRatio minus that.
                    remainder = frRatio - remainder;
                    destinationCount++;
                }
                else
                {
                    summ += sourceData[i >> coeff];
                    remainder--;
                }
            }
            // If the block ends exactly on an interval boundary, that output is emitted now
            // instead of in the next call. The state is then restarted as a fresh interval.
            if (remainder == 0)
            {
                if (destinationCount == destinationDataCapacity)
                    Array.Resize(ref destinationData, destinationCount + 1);
                destinationData[destinationCount] = (float)(summ * divider);
                summ = 0;
                remainder = frRatio;
                destinationCount++;
            }
        }

        /// <summary>
        /// Функция производит ресамплирование сигнала до целевой частоты
        /// </summary>
        /// <param name="sourceData">
        /// Входные данные
        /// </param>
        /// <param name="count">
        /// Число исходных данных для ресамплирования
        /// </param>
        /// <returns>
        /// Выходные данные
        /// </returns>
        /// <remarks>
        /// При sourceFrequency меньшей destinationFrequency возможны неточности в ресэмплировании.
        /// Входные и выходные данные должны иметь одинаковый тип.
        /// </remarks>
        public float[] Resample(float[] sourceData, int count)
        {
            // Null input gives null and zero count gives an empty array. Neither case changes the
            // carried state.
            if (sourceData == null)
                return null;
            if (count == 0)
                return new float[0];
            int databasedCount = 0;
            float[] databasedData = null;
            // The buffer starts as null, so each call gets a newly allocated array.
            Resample(sourceData, count, ref databasedData, ref databasedCount);
            return databasedData;
        }

        /// <summary>
        /// Сброс промежуточных данных
        /// </summary>
        public void Reset()
        {
            // This restores the state a new instance starts with and drops any partial interval.
            summ = 0;
            remainder = frRatio;
        }
        #endregion
    }
}
