namespace MelraVex.Common
{
    /// <summary>
    /// What a channel carries. ECG leads lie strictly inside 6000..7000 (the recorders compare
    /// against that range); other signals lie above it.
    /// </summary>
    public enum CurveSubType
    {
        Unknown = 0,
        I = 6001,
        II = 6002,
        III = 6003,
        aVL = 6004,
        aVR = 6005,
        aVF = 6006,
        V1 = 6007,
        V2 = 6008,
        V3 = 6009,
        V4 = 6010,
        V5 = 6011,
        V6 = 6012,
        Resp = 8000,
        Reo = 8001,
        Art = 8002,
        Pleth = 8003,
        AccelX = 8100,
        AccelY = 8101,
        AccelZ = 8102
    }
}
