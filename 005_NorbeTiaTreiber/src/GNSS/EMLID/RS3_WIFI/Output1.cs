/*
 * Same as Output, plus an nmea_settings section. Output2 has exactly the same members.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Output1
    {
        public string io_type { get; set; }
        public NmeaSettings nmea_settings { get; set; }
        public Settings settings { get; set; }
    }
}
