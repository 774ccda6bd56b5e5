namespace ECGSmartTrainer {
    public interface IVibrationDevice {
        /// <summary>
        /// Вибросигнал низкой интенсивности
        /// </summary>
        void VibrationAlertLow();

        /// <summary>
        /// Вибросигнал высокой интенсивности
        /// </summary>
        void VibrationAlertHigh();
    }
}
