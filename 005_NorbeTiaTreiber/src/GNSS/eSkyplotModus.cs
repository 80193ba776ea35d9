/*
 * Skyplot mode choices; none is fixed at value 99.
 */
namespace NorbeTia.Treiber.GNSS
{
    public enum eSkyplotModus
    {
        Einfach,
        RSSI,
        none = 99
    }
}
