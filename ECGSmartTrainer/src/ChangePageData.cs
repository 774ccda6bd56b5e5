namespace ECGSmartTrainer {
    public enum ChangePageDirection {
        /// <summary>
        /// Переход на следующую страницу
        /// </summary>
        Next,
        /// <summary>
        /// Переход на предыдущую страницу
        /// </summary>
        Back
    }

    public delegate void ChangePageArgs(ChangePageDirection direct);
}
