namespace ECGSmartTrainer
{
    public interface IBaseBluetoothDevice
    {
        /// <summary>
        /// Вернуть адрес
        /// </summary>
        /// <returns></returns>
        string GetAddress();

        /// <summary>
        /// Установить адрес
        /// </summary>
        /// <param name="value">адрес</param>
        void SetAddress(string value);

        /// <summary>
        /// Вернуть имя устройства
        /// </summary>
        /// <returns></returns>
        string GetName();

        /// <summary>
        /// Вернуть название устройства
        /// </summary>
        /// <returns></returns>
        string GetTitle();

        /// <summary>
        /// Вернуть пин-код
        /// </summary>
        /// <returns></returns>
        string GetPin();

        /// <summary>
        /// Отфильтровать найденное устройство
        /// </summary>
        /// <param name="name">Название</param>
        /// <returns></returns>
        bool FilterDiscoveredDevice(string name);

        /// <summary>
        /// Создать устройство
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        IBaseBluetoothDevice CreateDevice(string address);
    }
}
