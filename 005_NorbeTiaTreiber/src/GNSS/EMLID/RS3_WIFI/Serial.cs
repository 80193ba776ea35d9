/*
 * Serial output channel: baud_rate and device, a per-message toggle for each output message, a
 * talker id and a format string. Tcpcli and Tcpsvr repeat the message members but take a network
 * endpoint instead of the serial fields.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Serial
    {
        /// <summary>
        /// baud_rate is an int, so a fractional JSON number fails to deserialize here.
        /// </summary>
        public int baud_rate { get; set; }
        public string device { get; set; }
        public bool send_position_to_base { get; set; }
        public Ebp ebp { get; set; }
        public Etc etc { get; set; }
        public Gga gga { get; set; }
        public Gsa gsa { get; set; }
        public Gst gst { get; set; }
        public Gsv gsv { get; set; }
        public string main_talker_id { get; set; }
        public Rmc rmc { get; set; }
        public Vtg vtg { get; set; }
        public Zda zda { get; set; }
        public string format { get; set; }
    }

}
