namespace MelraVex.Common
{
    /// <summary>
    /// Beat class: N normal, V ventricular.
    /// </summary>
    public enum QRSType
    {
        N,
        V
    }
}
