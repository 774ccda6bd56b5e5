namespace ECGSmartTrainer
{
    /// <summary>
    /// Возможные эпизоды нехватки данных в записи (включая потерю соединения с устройством)
    /// </summary>
    public enum NonECGEpisodeEnum
    {
        None,
        /// <summary>
        /// Электрод отошел от тела
        /// </summary>
        ElectrodeBreak,
        /// <summary>
        /// Потеря связи
        /// </summary>
        @break,
        /// <summary>
        /// Переподключение
        /// </summary>
        reconnected
    }
}
