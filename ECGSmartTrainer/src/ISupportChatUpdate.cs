/// <summary>
/// Интерфейс для поддержки обновления чата когда проект в фоне
/// </summary>
public interface ISupportChatUpdate
{
    /// <summary>
    /// Находится ли фокус в чате?
    /// </summary>
    /// <returns></returns>
    bool FocusInChat();

    /// <summary>
    /// Перерисовать содержимое
    /// </summary>
    void RenewChat();
}
