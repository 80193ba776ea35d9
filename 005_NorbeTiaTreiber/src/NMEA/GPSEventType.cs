/*
 * Event kinds that mix NMEA sentence names with status events such as timeout, fix lost and fix
 * acquired.
 */
namespace NorbeTia.Treiber.NMEA
{
    public enum GPSEventType
    {
        GPRMC,
        GGA,
        GSV,
        GSA,
        GNGSA,
        GPGLL,
        PGRME,
        GST,
        TimeOut,
        Unknown,
        FixLost,
        FixAquired,
        LeicaPleirPos,
        ETC,
        INSNAVI
    }
}
