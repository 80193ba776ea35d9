/*
 * Groups the log switches with a Settings object; Output, Output1 and Output2 reuse the same
 * Settings type.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Logging
    {
        public Logs logs { get; set; }
        public Settings settings { get; set; }
    }
}
