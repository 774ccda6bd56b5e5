namespace MelraVex.ECG
{
    /// <summary>
    /// Перечисление флагов, обозначающих тип экстремума
    /// для зубцов P, Q, S, T
    /// </summary>
    internal enum extremeType
    {
        /// <summary>
        /// Зубцы, определяющиеся по номеру волны
        /// </summary>
        wave = 0,
        /// <summary>
        /// Зубцы, определяющиеся по набольшему углу наклона секущей
        /// с центром в одном из краев зубца
        /// </summary>
        angle = 1,
        /// <summary>
        /// Все остальные случаи
        /// </summary>
        other = 2
    }
}
