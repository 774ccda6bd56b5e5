namespace ECGSmartTrainer
{
    public interface IAnalysisMessenger
    {
        /// <summary>
        /// Вывести сообщение
        /// </summary>
        /// <param name="trainingMessage">ID сообщения</param>
        /// <param name="messageArg1">Первый аргумент</param>
        /// <param name="messageArg2">Второй аргумент</param>
        /// <param name="data">Данные для отображения</param>
        void SendMessage(AnalysisVerificationMessage trainingMessage, int messageArg1 = -1,
            int messageArg2 = -1, string data = null);
    }
}
