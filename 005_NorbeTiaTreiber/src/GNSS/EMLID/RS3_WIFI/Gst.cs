/*
 * Holds an on/off toggle and a fractional update rate, the same shape as Gsa.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{ 
    public class Gst
    {
        public bool enabled { get; set; }
        public double update_rate { get; set; }
    }
}
