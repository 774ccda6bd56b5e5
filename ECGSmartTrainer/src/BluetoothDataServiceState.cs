namespace ECGSmartTrainer
{
    public enum BluetoothDataServiceState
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
        /// Выполняется подключение
        /// </summary>
        CONNECTING,
        /// <summary>
        /// Подключен
        /// </summary>
        CONNECTED,
        /// <summary>
        /// Пишет в фоне или слушает трансляцию
        /// </summary>
        PREPARING,
        /// <summary>
        /// Идет запись/прием данных
        /// </summary>
        RECORDING,
        /// <summary>
        /// Запись остановлена с отключением
        /// </summary>
        FINISHED,
        /// <summary>
        /// Только запущен
        /// </summary>
        JUST_STARTED,
        /// <summary>
        /// Остановилась запись с потерей связи
        /// </summary>
        FINISHED_DISCONNECTED,
        /// <summary>
        /// Связь потеряна, выполняется (возможно) переподключение
        /// </summary>
        DISCONNECTED,
        /// <summary>
        /// Переподключена
        /// </summary>
        RECONNECTED,
    }
}
