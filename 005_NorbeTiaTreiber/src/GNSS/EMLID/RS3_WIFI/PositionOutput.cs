/*
 * Holds two position output channels, typed Output1 and Output2, which have identical members.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class PositionOutput
    {
        public Output1 output1 { get; set; }
        public Output2 output2 { get; set; }
    }
}
