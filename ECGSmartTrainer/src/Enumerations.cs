namespace ECGSmartTrainer
{
    /// <summary>
    /// Возможные эпизоды из ЭКГ (записанные с помощью ФО)
    /// </summary>
    public enum ECGMomentTypeEnum
    {
        None,
        /// <summary>
        /// Однократная внеочередная суправентрикулярная экстрасистола
        /// </summary>
        SVExtrasystoleBeat,
        /// <summary>
        /// Однократная внеочередная желудочковая экстрасистола
        /// </summary>
        VExtrasystoleBeat,
        /// <summary>
        /// Учащенная экстрасистолия
        /// </summary>
        FrequentExtrasystole,
        /// <summary>
        /// Положение тела - лежа
        /// </summary>
        PoseHorizontal,
        /// <summary>
        /// Положение тела - вертикальное
        /// </summary>
        PoseVertical,
        /// <summary>
        /// Пользовательское событие
        /// </summary>
        UserEvent,
        /// <summary>
        /// SpO2
        /// </summary>
        eventSpO2,
        LostSamples,
        /// <summary>
        /// BP - давление артериальное
        /// </summary>
        eventBP,
        eventBodyTemp,
        eventText,
        eventBreath,
        eventStepRate,
        eventStartWalking,
        eventStopWalking
    }

    public enum ECGElectrode : byte
    {
        N,
        R,
        L,
        F,
        G,
        Y,
        P,
        W,
        B,
        Br,
        C1,
        C2,
        C3,
        C4,
        C5,
        C6,
        C7,
        C8
    }

    /*
     * Типы маркеров:
    0 - Start;
    1 - End;
    2 - Continuation;
    3 - Moment
     */
    public enum ECGPointType
    {
        /// <summary>
        /// Начало
        /// </summary>
        Start,
        /// <summary>
        /// Конец
        /// </summary>
        End,
        /// <summary>
        /// Продолжение
        /// </summary>
        Continuation,
        /// <summary>
        /// Разовое событие
        /// </summary>
        Moment      
    }

    public enum ECGMontages
    {
        NoDevice,
        CR2_2_Leads,
        CR2_1_Lead,
        PS8EX_12_Leads,
        PS8EX_6_Leads,
        CR2_Waistcoat,
        PS8EX_12_Leads_Breath,//+16 bytes
        CR2_6_Leads,
        Emulation
    }

    public enum ECGDeviceMonitoringMode : byte
    {
        Unknown = 0,
        ECG,
        ECG_Frank,
        ECG_Nehb,
        ECG_SPHG4,
        PS12_PHCG_SPHG,
        PS12_PHCG_SPHG_SEISMO,
        PS12_ECG_Breath,
        Impedance,
        EMG,
        ECG_Cabrera,
        ECG_SlopakPartilla,
        ECG_McFeeParungao,
        DirectChannels,
        ECG_3_Bipolar,
        ECG_2_Bipolar_Rheo       
    }

    /// <summary>
    /// Типы курса
    /// </summary>
    public enum CourseType
    {
        /// <summary>
        /// Курс реабилитации
        /// </summary>
        Rehab = 1,
        /// <summary>
        /// Телемониторинг
        /// </summary>
        Telemetry = 2,
        /// <summary>
        /// Разовая реабилитация
        /// </summary>
        SingleSession = 3
    }

    /// <summary>
    /// Возможные состояния тренировки
    /// </summary>
    public enum TrainingStatus
    {
        /// <summary>
        /// Запланирована
        /// </summary>
        Planned = 1,
        /// <summary>
        /// Идет
        /// </summary>
        Active = 2,
        /// <summary>
        /// Завершено
        /// </summary>
        Completed = 3,
        /// <summary>
        /// Пропущена
        /// </summary>
        Missed = 4,
        /// <summary>
        /// Отменена
        /// </summary>
        Canceled = 5
    }

    public enum ChatMessageType
    {
        Text = 1,
        SpO2 = 3,
        BloodPressure = 4,
        GlucoseLevel = 5,
        Diary = 6
    }

    /// <summary>
    /// Статус синхронизации тренировки
    /// </summary>
    public enum TrainingSyncStatus
    {
        /// <summary>
        /// Не синхронизировано
        /// </summary>
        NotSynced = 0,
        /// <summary>
        /// Полная синхронизация
        /// </summary>
        FullSync = 1
    }

    /// <summary>
    /// Типы событий во время тренировки
    /// </summary>
    public enum TrainingEvent
    {
        /// <summary>
        /// Детект неудачной попытки переподключения устройства
        /// </summary>
        RECONNECT_TRIAL_FAILED, // Здесь вызывается метод останоки запуска переподключения "stopCyclicConnection()"
        /// <summary>
        /// Попытка переподключения устройства остановлена
        /// </summary>
        RECONNECT_STOPPED, // Переподключение к устройству отключено
        /// <summary>
        /// Эпизод ненормальной ЭКГ
        /// </summary>
        EPISODE_DETECTED,
        /// <summary>
        /// Частота сердечных сокращений выше пороговой (Красное поле)
        /// </summary>
        HR_TOO_HIGH,
        /// <summary>
        /// Частота сердечных сокращений ниже пороговой (Синее поле)
        /// </summary>
        HR_TOO_LOW,
        /// <summary>
        /// Слишком высокая нагрузка
        /// </summary>
        HIGH_LOAD,
        /// <summary>
        /// Оторван электрод
        /// </summary>
        ELECTRODE_BREAK,
        /// <summary>
        /// Эмуляция завершена
        /// </summary>
        EMULATION_FINISHED,
        /// <summary>
        /// Отрыв электрода прекратился
        /// </summary>
        ELECTRODE_BREAK_RESOLVED,
        /// <summary>
        /// Устройство отключено
        /// </summary>
        DEVICE_DISCONNECTED,
        /// <summary>
        /// Устройство подключено
        /// </summary>
        DEVICE_RECONNECTED,
    }

    /// <summary>
    /// Действия при изменении расписания тренировки
    /// </summary>
    public enum ChangeSheduleAction
    {
        Postpone = 1,
        Cancel = 2,
    }

    /// <summary>
    /// Причина остановки тренировки
    /// </summary>
    public enum SessionStopReasons
    {
        /// <summary>
        /// Переход в режим ожидания
        /// </summary>
        AUTO_STOP,
        /// <summary>
        /// Потеря связи с устройством
        /// </summary>
        ECG_DEVICE_CONNECTION_LOST,
        /// <summary>
        /// Закончилось свободное место в памяти телефона
        /// </summary>
        STORAGE_SPACE_RAN_OUT,
    }

    /// <summary>
    /// Сообщения интерфейсу тренировки
    /// </summary>
    public enum TrainingMessage
    {
        CHANGE_STATE,
        CALC_HR,
        BATTERY_CHARGE,
        IMPEDANCE_LEVEL,
        TRAINING_DURATION,
        STEP_RATE,
        STEP_COUNT,
        TRAINING_EVENT_HAPPENED,
        SESSION_AUTO_STOP,
        SESSION_STOPPED,
        SESSION_TIME_LIMIT_REACHED,
        STOP_WALKING_6MWT,
        DATA_DECODED,
        STORAGE_SPACE_RAN_OUT,
        START_LOCATION_TRACKING,
        STOP_LOCATION_TRACKING,
        HEART_BEAT
    }

    /// <summary>
    /// Типы элемента списка в чате
    /// </summary>
    internal enum ChatViewItemType
    {
        /// <summary>
        /// День недели
        /// </summary>
        DaysDivider,
        /// <summary>
        /// Входящее сообщение
        /// </summary>
        IncomingMessage,
        /// <summary>
        /// Исходящее сообщение
        /// </summary>
        OutgoingMessage,
        /// <summary>
        /// Исходящее SpO2 измерение
        /// </summary>
        OutgoingSpO2,
        /// <summary>
        /// Исходящее кровяное давление
        /// </summary>
        OutgoingBloodPressure,
        /// <summary>
        /// Исходящий уровень глюкозы
        /// </summary>
        OutgoingGlucoseLevel,
#if !LEGACY
        /// <summary>
        /// Исходящее диари
        /// </summary>
        OutgoingDiary
#endif
    }

#if !LEGACY
    /// <summary>
    /// Статус привязки
    /// </summary>
    public enum CourseLinkStatus
    {
        /// <summary>
        /// Телефон ни разу не привязан
        /// </summary>
        NotLinked,
        /// <summary>
        /// Привязка прошла удачно
        /// </summary>
        Linked,
        /// <summary>
        /// Привязана без подключения к Интернету
        /// </summary>
        Offline
    }
#endif
}
