/*
 * Pairing options. Because pin is a string, a PIN sent as a JSON string keeps any leading zeros.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Pairing
    {
        public bool discoverable { get; set; }
        public bool no_input_no_output { get; set; }
        public string pin { get; set; }
    }
}
