/*
 * Constellation toggles used by RinexOptions. It matches PositioningSystems plus an sbas flag, and
 * every flag is false when its key is missing.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class SatelliteSystems
    {
        public bool beidou { get; set; }
        public bool galileo { get; set; }
        public bool glonass { get; set; }
        public bool gps { get; set; }
        public bool qzss { get; set; }
        public bool sbas { get; set; }
    }
}
