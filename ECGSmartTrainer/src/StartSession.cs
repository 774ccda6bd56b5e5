namespace ECGSmartTrainer
{
    /// <summary>
    /// Запуск тренировки
    /// </summary>
    /// <param name="isPlanned">Тренировка запланирована</param>
    public delegate void StartSession(bool isPlanned);
}
