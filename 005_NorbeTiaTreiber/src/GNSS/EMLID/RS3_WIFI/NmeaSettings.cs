/*
 * Per-channel message settings for bluetooth, serial, tcpcli and tcpsvr. Serial, Tcpcli and Tcpsvr
 * each carry their own message toggles.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class NmeaSettings
    {
        public Bluetooth bluetooth { get; set; }
        public Serial serial { get; set; }
        public Tcpcli tcpcli { get; set; }
        public Tcpsvr tcpsvr { get; set; }
    }
}
