/*
 * Constellation toggles. SatelliteSystems has the same five flags plus sbas.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class PositioningSystems
    {
        public bool beidou { get; set; }
        public bool galileo { get; set; }
        public bool glonass { get; set; }
        public bool gps { get; set; }
        public bool qzss { get; set; }
    }
}
