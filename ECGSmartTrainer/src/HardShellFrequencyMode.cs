namespace ECGSmartTrainer
{
    /// <summary>
    /// Режим частоты дискретизации ЭКГ
    /// </summary>
    public enum HardShellFrequencyMode
    {
        /// <summary>
        /// Sample rates in Hz, in ascending order.
        /// </summary>
        F250,
        F500,
        F1000
    }
}
