/*
 * Server endpoint with address, port, mount point and password. Unlike Ntripcli, it has no
 * username.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Ntripsvr
    {
        public string address { get; set; }
        public string mount_point { get; set; }
        public string password { get; set; }
        public int port { get; set; }
    }
}
