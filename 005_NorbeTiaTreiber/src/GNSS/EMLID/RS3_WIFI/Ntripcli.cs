/*
 * Client connection details: address, port, mount point and credentials. It also has a
 * send_position_to_base flag, which Lora, Serial, Tcpcli and Tcpsvr carry too.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Ntripcli
    {
        public string address { get; set; }
        public string mount_point { get; set; }
        public string password { get; set; }
        public int port { get; set; }
        public bool send_position_to_base { get; set; }
        public string username { get; set; }
    }
}
