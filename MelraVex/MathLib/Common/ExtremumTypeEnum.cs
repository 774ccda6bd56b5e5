/*
 * Tells whether an extremum is a minimum or a maximum.
 */
namespace MelraVex.MathLib.Common
{
    public enum ExtremumTypeEnum
    {
        Min,
        Max
    }
}
