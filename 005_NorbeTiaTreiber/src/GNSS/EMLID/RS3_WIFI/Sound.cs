/*
 * Mute flag and integer volume; nothing here limits the volume range.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Sound
    {
        public bool mute { get; set; }
        public int volume { get; set; }
    }

}
