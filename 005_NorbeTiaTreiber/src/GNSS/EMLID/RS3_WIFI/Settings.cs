/*
 * Superset of channel and logging options, reused by Logging, Output, Output1 and Output2. Any
 * member missing from a given JSON section stays null, false or 0.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Settings
    {
        public Lora lora { get; set; }
        public Ntripcaster ntripcaster { get; set; }
        public Ntripsvr ntripsvr { get; set; }
        public Serial serial { get; set; }
        public Tcpcli tcpcli { get; set; }
        public Tcpsvr tcpsvr { get; set; }
        public Ble ble { get; set; }
        public Bluetooth bluetooth { get; set; }
        public Ntripcli ntripcli { get; set; }
        public UhfRadio uhf_radio { get; set; }
        public bool debug { get; set; }
        /// <summary>
        /// interval is an int, so System.Text.Json rejects a fractional value such as 1.5 instead
        /// of rounding it.
        /// </summary>
        public int interval { get; set; }
        public bool overwrite { get; set; }
        public bool simultaneous_logging { get; set; }
    }
}
