namespace MelraVex.ECG.Common
{
    /// <summary>
    /// Образец зубца P.
    /// </summary>
    public class PWaveTemplate
    {
    }
}
