/*
 * TCP server output channel: a listening port plus the same message toggles, talker id and format
 * as Serial and Tcpcli.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Tcpsvr
    {
        public int port { get; set; }
        public bool send_position_to_base { get; set; }
        public Ebp ebp { get; set; }
        public Etc etc { get; set; }
        public Gga gga { get; set; }
        public Gsa gsa { get; set; }
        public Gst gst { get; set; }
        public Gsv gsv { get; set; }
        /// <summary>
        /// Only Tcpsvr has this flag. If the key appears in Serial or Tcpcli JSON, System.Text.Json
        /// ignores it by default.
        /// </summary>
        public bool is_gga_gst_compensated { get; set; }
        public string main_talker_id { get; set; }
        public Rmc rmc { get; set; }
        public Vtg vtg { get; set; }
        public Zda zda { get; set; }
        public string format { get; set; }
    }
}
