namespace ECGSmartTrainer
{
    public enum BluetoothDataServiceCommand
    {
        /// <summary>
        /// Подключиться
        /// </summary>
        CONNECT,
        /// <summary>
        /// Отключиться
        /// </summary>
        DISCONNECT,
        /// <summary>
        /// Начать запись
        /// </summary>
        START_RECORDING,
        /// <summary>
        /// Остановить запись
        /// </summary>
        STOP_RECORDING,
        /// <summary>
        /// Начать подготовку
        /// </summary>
        START_PREPARING,
        /// <summary>
        /// Остановить подготовку
        /// </summary>
        STOP_PREPARING,
        /// <summary>
        /// Инициализация эмуляции
        /// </summary>
        INIT_EMULATION,
        /// <summary>
        /// Установить состояние слежения за ЭКГ
        /// </summary>
        SET_MONITORING_ECG_STATE,
        /// <summary>
        /// Установить состояние слежения за импедансом
        /// </summary>
        SET_MONITORING_IMPEDANCE_STATE,
        /// <summary>
        /// Остановить сервис
        /// </summary>
        STOP_SERVICE,
    }
}
