namespace MelraVex.DalvaLix.PneumoDetector
{
    /// <summary>
    /// Представляет метод, обрабатывающий событие детектора дыхательного ритма.
    /// </summary>
    public delegate void RespDetectEvent(object sender, RDEventArgs e);

    /// <summary>
    /// Тип события детектора дыхательного ритма.
    /// </summary>
    public enum RDEventType
    {
        /// <summary>
        /// Вдох.
        /// </summary>
        breath,
        /// <summary>
        /// Выдох.
        /// </summary>
        outbreath,
        /// <summary>
        /// Регистрация типа опорного сигнала - дыхательный ритм прорывается в канал ЭКГ (ЭКГ-подобные сигналы).
        /// </summary>
        breakChanelAlarmOn,
        /// <summary>
        /// Регистрация нетипичного сигнала - дыхательный ритм прорывается в канал ЭК (не ЭКГ-подобные сигналы).
        /// </summary>
        breakChanelAlarmOff
    }

    /// <summary>
    /// Тип датчика дыхательной активности.
    /// </summary>
    public enum RespirationDetectorType
    {
        /// <summary>
        /// Тип неизвестен.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Термальный датчик.
        /// </summary>
        Termal = 1,
        /// <summary>
        /// Канюли.
        /// </summary>
        Cannula = 2,
        /// <summary>
        /// Растяжение грудной клетки.
        /// </summary>
        Stretch = 3,
        /// <summary>
        /// На основе пульса.
        /// </summary>
        Pulse = 4,
        /// <summary>
        /// Central venous pressure.
        /// </summary>
        CVP = 5,
        /// <summary>
        /// Chest movement seen by the accelerometer, correlated over the X, Y and Z modulus.
        /// </summary>
        XYZModulo_Correlation = 6
    }
}

namespace MelraVex.DalvaLix.PneumoDetector.Mobile
{
    /// <summary>
    /// Представляет метод, обрабатывающий событие адаптивного детектора дыхательного ритма.
    /// </summary>
    public delegate void AdaptiveRespDetectEvent(object sender, AdaptiveRDEventArgs e);
}
