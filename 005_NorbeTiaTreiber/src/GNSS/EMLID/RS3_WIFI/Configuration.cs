/*
 * Root of the receiver configuration tree, with one property per settings section. The snake_case
 * property names are the JSON keys, because System.Text.Json matches names as written. A missing
 * section deserializes to null.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Configuration
    {
        public BaseMode base_mode { get; set; }
        public Bluetooth bluetooth { get; set; }
        public CorrectionInput correction_input { get; set; }
        public Device device { get; set; }
        public Logging logging { get; set; }
        public Network network { get; set; }
        public PositionOutput position_output { get; set; }
        public PositioningSettings positioning_settings { get; set; }
        public Sound sound { get; set; }
    }
}
