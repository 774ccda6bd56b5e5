namespace ECGSmartTrainer
{
    public interface IBluetoothDataService
    {
        /// <summary>
        /// Состояние сервиса
        /// </summary>
        /// <returns></returns>
        BluetoothDataServiceState GetServiceState();

        /// <summary>
        /// Выполнить команду
        /// </summary>
        /// <param name="command">Команда</param>
        void RunCommand(BluetoothDataServiceCommand command);        
    }
}
