namespace ECGSmartTrainer {
    /// <summary>
    /// Интерфейс приёма данных
    /// </summary>
    public interface IDecodedDataReceiver {
        /// <summary>
        /// Получить данные
        /// </summary>
        /// <param name="data"></param>
        void onDataDecoded(float[][] data);
    }
}
