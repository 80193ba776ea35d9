/*
 * Holds a message toggle and a fractional update rate; absent keys give false and 0.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Zda
    {
        public bool enabled { get; set; }
        public double update_rate { get; set; }
    }
}
