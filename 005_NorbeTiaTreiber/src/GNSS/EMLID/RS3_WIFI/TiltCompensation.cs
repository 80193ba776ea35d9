/*
 * Tilt compensation switches: one flag to enable it and one to log it.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class TiltCompensation
    {
        public bool enabled { get; set; }
        public bool logging { get; set; }
    }
}
