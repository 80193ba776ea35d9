/*
 * Positioning engine settings: masks and acceleration limits are integers, mode choices are
 * strings, and GNSS and tilt settings are nested sections.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class PositioningSettings
    {
        public int elevation_mask_angle { get; set; }
        public bool glonass_ar_mode { get; set; }
        public GnssSettings gnss_settings { get; set; }
        /// <summary>
        /// This is a string while glonass_ar_mode is a bool. The JSON must therefore send a string
        /// here and true or false there.
        /// </summary>
        public string gps_ar_mode { get; set; }
        public int max_horizontal_acceleration { get; set; }
        public int max_vertical_acceleration { get; set; }
        public string positioning_mode { get; set; }
        public int snr_mask { get; set; }
        public TiltCompensation tilt_compensation { get; set; }
    }
}
