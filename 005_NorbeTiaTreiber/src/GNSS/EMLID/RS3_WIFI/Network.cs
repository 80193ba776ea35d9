/*
 * Single-flag section; if the key is missing, tcp_over_modem stays false.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Network
    {
        public bool tcp_over_modem { get; set; }
    }
}
