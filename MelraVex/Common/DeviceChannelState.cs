namespace MelraVex.Common
{
    /// <summary>
    /// What a recorder channel currently carries.
    /// </summary>
    public class DeviceChannelState
    {
        public CurveSubType CurveSubType { get; }

        public DeviceChannelState(CurveSubType curveSubType)
        {
            CurveSubType = curveSubType;
        }
    }
}
