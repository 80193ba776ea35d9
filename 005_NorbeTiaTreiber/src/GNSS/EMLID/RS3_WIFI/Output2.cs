/*
 * Same members as Output1; this is the type of PositionOutput.output2.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Output2
    {
        public string io_type { get; set; }
        public NmeaSettings nmea_settings { get; set; }
        public Settings settings { get; set; }
    }
}
