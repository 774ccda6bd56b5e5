namespace ECGSmartTrainer
{
    public interface ITrainingMessenger
    {
        /// <summary>
        /// Вывести сообщение в интерфейсе
        /// </summary>
        /// <param name="trainingMessage">ID сообщения</param>
        /// <param name="messageArg1">Первый аргумент</param>
        /// <param name="messageArg2">Второй аргумент</param>
        /// <param name="data">Данные для отображения</param>
        void SendMessage(TrainingMessage trainingMessage, int messageArg1 = -1,
            int messageArg2 = -1, string data = null);
    }
}
