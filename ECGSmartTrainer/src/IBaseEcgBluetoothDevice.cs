using Android.Bluetooth;

namespace ECGSmartTrainer {
    /// <summary>
    /// Интерфейс обеспечения обратного звонка для устройства
    /// </summary>
    public interface IBaseECGBluetoothDevice : IBaseBluetoothDevice {
        /// <summary>
        /// Вернуть серийный номер
        /// </summary>
        /// <returns></returns>
        string GetSerialNumber();

        /// <summary>
        /// Вернуть максимально возможное число каналов
        /// </summary>
        /// <returns></returns>
        int GetChannelsCount();
        
        /// <summary>
        /// Receives the connection result once connecting completes.
        /// </summary>
        void setConnectCompleteListener(IOnConnectCompleteListener value);

        bool getActive();
        void setActive(bool value);
        
        /// <summary>
        /// Установить получателя данных
        /// </summary>
        /// <param name="value"></param>
        void setDataReceiver(IDecodedDataReceiver value);

        void StartMeasuring();

        void StopMeasuring();

        /// <summary>
        /// Данные
        /// </summary>
        /// <param name="data">21 байт данных прибора</param>
        void onDataReceived(byte[] data);

        /// <summary>
        /// Соединение установлено
        /// </summary>
        void onConnected(BluetoothDevice dev, bool success, int errorCode);
    }
}
