/*
 * Byte-sized status codes for calculation results, and a default, right or left choice for angles.
 */
namespace NorbeTia.Formeln.Formeln
{
    public enum StatusCodes : byte
    {
        Ok = 0,
        Linksläufig = 1,
        RadiusNichtOk = 2,
        ReduktionNichtMöglich = 3
    }

    public enum WinkelOptionen : byte
    {
        Standard = 0,
        Rechts = 1,
        Links = 2
    }
}
