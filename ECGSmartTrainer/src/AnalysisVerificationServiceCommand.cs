namespace ECGSmartTrainer
{
    public enum AnalysisVerificationServiceCommand
    {
        /// <summary>
        /// Инициализировать сервис
        /// </summary>
        INIT,
        /// <summary>
        /// Начать анализ
        /// </summary>
        START_ANALYSIS,
        /// <summary>
        /// Отменить анализ
        /// </summary>
        CANCEL,
        /// <summary>
        /// Остановить сервис
        /// </summary>
        STOP_SERVICE
    }
}
