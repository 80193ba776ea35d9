/*
 * Solution log section: an enabled flag and an output format string.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Solution
    {
        public bool enabled { get; set; }
        public string format { get; set; }
    }
}
