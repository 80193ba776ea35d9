/*
 * Channel entry that pairs an io_type string with a Settings object.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Output
    {
        public string io_type { get; set; }
        public Settings settings { get; set; }
    }
}
