namespace ECGSmartTrainer
{
    public enum AnalysisVerificationServiceState
    {
        /// <summary>
        /// Сервис отвязан от активити
        /// </summary>
        DETACHED = -1,
        /// <summary>
        /// Ничего не делает
        /// </summary>
        IDLE,
        /// <summary>
        /// Выполняются инициализация
        /// </summary>
        INITIALIZING,
        /// <summary>
        /// Инициализация выполнена
        /// </summary>
        INITIALIZED,
        /// <summary>
        /// Выполняется анализ
        /// </summary>
        ANALYSING,
        /// <summary>
        /// Анализ записи закончен, выполняется верификация
        /// </summary>
        ANALYSING_FINISHED,
        /// <summary>
        /// Сервис закончил работу
        /// </summary>
        FINISHED
    }
}
