/*
 * Raw data log section: an enabled flag, format and version strings, and nested RINEX options.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Raw
    {
        public bool enabled { get; set; }
        public string format { get; set; }
        public RinexOptions rinex_options { get; set; }
        public string version { get; set; }
    }
}
