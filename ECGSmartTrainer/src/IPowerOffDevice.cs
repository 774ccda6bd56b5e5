namespace ECGSmartTrainer {
    /// <summary>
    /// Интерфейс для выключения устройства
    /// </summary>
    public interface IPowerOffDevice {
        /// <summary>
        /// Выключить устройство
        /// </summary>
        void PowerOff();
    }
}
