/*
 * Holds an enabled flag and a double update rate. Absent keys leave these false and 0.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Gsa
    {
        public bool enabled { get; set; }
        public double update_rate { get; set; }
    }
}
