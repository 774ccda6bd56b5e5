namespace ECGSmartTrainer
{
    public enum AnalysisVerificationMessage
    {
        /// <summary>
        /// Изменение состояния
        /// </summary>
        STATE_CHANGED,
        /// <summary>
        /// Обновлена продолжительность записи
        /// </summary>
        DURATION_UPDATED,
        /// <summary>
        /// Анализ записи закончен
        /// </summary>
        RECORD_ANALYSIS_FINISHED,
        /// <summary>
        /// Обновление верификации анализа
        /// </summary>
        ANALYSIS_VERIFICATION_UPDATE,
        /// <summary>
        /// Верификация анализа выполнена
        /// </summary>
        ANALYSIS_VERIFICATION_DONE
    }
}
