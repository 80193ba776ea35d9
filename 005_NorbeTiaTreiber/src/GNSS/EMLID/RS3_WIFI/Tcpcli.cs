/*
 * TCP client output channel: a target address and port, plus the message toggles, talker id and
 * format that Serial also has.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Tcpcli
    {
        public string address { get; set; }
        public int port { get; set; }
        /// <summary>
        /// This flag sits beside the message toggles, as it does in Serial and Tcpsvr.
        /// </summary>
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
