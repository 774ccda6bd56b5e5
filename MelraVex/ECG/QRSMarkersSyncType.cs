using System;

namespace MelraVex.ECG
{
    /// <summary>
    /// Флаги, определяющие как синхронизировать маркеры QRS с остальными маркерами
    /// </summary>
    [Flags] 
    public enum QRSMarkersSyncType
    {
        /// <summary>
        /// Маркеры QRS не подлежат синхронизации ни с какими другими маркерами
        /// </summary>
        None       = 0,
        /// <summary>
        /// Маркеры QRS сдвигаются синхронно с маркерами зубца P
        /// </summary>
        SyncPWave  = 0x00000001, 
        /// <summary>
        /// Маркеры QRS сдвигаются синхронно с маркерами комплекса QRSBE
        /// </summary>
        SyncQRSBE  = 0x00000002, 
        /// <summary>
        /// Маркеры QRS сдвигаются синхронно с маркерами TEmarkers
        /// </summary>
        SyncTE     = 0x00000004,
        /// <summary>
        /// Маркеры QRS сдвигаются синхронно с маркерами всех вышеперечисленных сегментов
        /// </summary>
        All        = SyncPWave | SyncQRSBE | SyncTE
    }
}
