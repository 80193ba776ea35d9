namespace NorbeTia.Treiber.NMEA
{
    /// <summary>
    /// Garmin estimated position error ($PGRME). No field of it is read anywhere, so parsing
    /// keeps nothing.
    /// </summary>
    public class GPRME
    {
        public void ParseRME(string NMEAsentence)
        {
        }
    }
}
