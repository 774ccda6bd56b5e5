namespace ECGSmartTrainer {
    /// <summary>
    /// Слушатель завершения подключения
    /// </summary>
    public interface IOnConnectCompleteListener {
        void onConnectComplete(IBaseECGBluetoothDevice dev, bool success, int errorCode);
    }
}
