/*
 * UHF radio settings: an integer bandwidth and a double frequency.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class UhfRadio
    {
        public int bandwidth { get; set; }
        public double frequency { get; set; }
    }
}
