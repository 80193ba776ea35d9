/*
 * Log state: autostart and started flags plus the base, raw and solution sections.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Logs
    {
        public bool autostart { get; set; }
        /// <summary>
        /// The @ prefix allows the keyword base as a name, and the JSON key is plain base.
        /// </summary>
        public Base @base { get; set; }
        public Raw raw { get; set; }
        public Solution solution { get; set; }
        public bool started { get; set; }
    }
}
