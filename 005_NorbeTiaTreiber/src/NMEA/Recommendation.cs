namespace NorbeTia.Treiber.NMEA
{
    /// <summary>
    /// GPRMC mode field: S, D, and E for everything else (see GPRMC.ParseRMC).
    /// </summary>
    public enum Recommendation
    {
        S,
        D,
        E,
    }
}
