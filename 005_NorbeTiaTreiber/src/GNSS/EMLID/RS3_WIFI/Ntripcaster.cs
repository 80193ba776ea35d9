/*
 * Caster endpoint with a mount point, credentials and an integer port. The string fields stay null
 * when their keys are absent.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Ntripcaster
    {
        public string mount_point { get; set; }
        public string password { get; set; }
        public int port { get; set; }
        public string username { get; set; }
    }
}
