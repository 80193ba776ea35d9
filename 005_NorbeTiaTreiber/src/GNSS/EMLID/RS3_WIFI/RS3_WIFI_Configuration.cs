using System.Collections.Generic;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
#if RS3_WIFI_ZWEITE_KOPIE // stands twice; Configuration.cs, PositionOutput.cs (output1 is an object there) and PositioningSettings.cs are built
    /// <summary>
    /// Mirrors the JSON of the receiver's "configuration" request; property names must match the
    /// JSON keys because no naming policy is set. Keys without a matching property are ignored.
    /// </summary>
    public class Configuration
    {
        public BaseMode base_mode { get; set; }
        public CorrectionInput correction_input { get; set; }
        public Device device { get; set; }
        public Ntrip ntrip { get; set; }
        public PositionOutput position_output { get; set; }
        public PositionPreprocessor position_preprocessor { get; set; }
        public PositioningSettings positioning_settings { get; set; }
    }
#endif

    public class BaseMode
    {
        public BaseCoordinates base_coordinates { get; set; }
        public Output output { get; set; }
        public Rtcm3Messages rtcm3_messages { get; set; }
    }

    public class BaseCoordinates
    {
        public int accumulation { get; set; }
        public double antenna_offset { get; set; }
        public Coordinates coordinates { get; set; }
        public string mode { get; set; }
    }


    public class CorrectionInput
    {
        public BaseCorrections base_corrections { get; set; }
    }

    public class BaseCorrections
    {
        public string io_type { get; set; }
        public Settings settings { get; set; }
    }

    public class Device
    {
        public bool night_mode { get; set; }
        public bool power_on_bottom_connector { get; set; }
        public bool privacy_policy_accepted { get; set; }
        /// <summary>
        /// Typed as object because the value's shape is not fixed; it arrives as a JsonElement.
        /// </summary>
        public object role { get; set; }
        public bool rv3_banner_shown { get; set; }
        public bool usage_analysis_accepted { get; set; }
    }

    public class Ntrip
    {
        public string host { get; set; }
        public string mount_point { get; set; }
        public string mount_point_rx { get; set; }
        public string password { get; set; }
        public int port { get; set; }
        public string send_nmea { get; set; }
        public bool send_nmea_enabled { get; set; }
        public bool send_to_nmea_enabled { get; set; }
        public NtripSettings settings { get; set; }
        public int settings_port { get; set; }
        public string username { get; set; }
    }

#if RS3_WIFI_ZWEITE_KOPIE // stands twice; Configuration.cs, PositionOutput.cs (output1 is an object there) and PositioningSettings.cs are built
    public class PositionOutput
    {
        public Bluetooth bluetooth { get; set; }
        /// <summary>
        /// Must contain only string values, otherwise deserialization of the whole configuration
        /// fails.
        /// </summary>
        public Dictionary<string, string> mosaic_sbf { get; set; }
        public Nmea nmea { get; set; }
        public int nmea_datum { get; set; }
        public string nmea_format { get; set; }
        public string output1 { get; set; }
        public Output2 output2 { get; set; }
        public string output_datum_mode { get; set; }
    }
#endif

    public class Bluetooth
    {
        public bool ble_enabled { get; set; }
        public bool enabled { get; set; }
        public Pairing pairing { get; set; }
        public bool send_position_to_base { get; set; }
        public Ebp ebp { get; set; }
        public Etc etc { get; set; }
        public Gga gga { get; set; }
        public Gsa gsa { get; set; }
        public Gst gst { get; set; }
        public Gsv gsv { get; set; }
        public string main_talker_id { get; set; }
        public Rmc rmc { get; set; }
        public Vtg vtg { get; set; }
        public Zda zda { get; set; }
        public string format { get; set; }
    }

    public class Nmea
    {
        public Ble ble { get; set; }
        public Ebp ebp { get; set; }
        public Etc etc { get; set; }
        public Gga gga { get; set; }
        public Gsa gsa { get; set; }
        public Gst gst { get; set; }
        public Gsv gsv { get; set; }
        public bool is_gga_gst_compensated { get; set; }
        public string main_talker_id { get; set; }
        public Rmc rmc { get; set; }
        public Vtg vtg { get; set; }
        public Zda zda { get; set; }
        public Tcpsvr tcpsvr { get; set; }
        public string dev_path { get; set; }
        public int port_num { get; set; }
        public bool secondary_receiver { get; set; }
    }

    public class PositionPreprocessor
    {
        public bool marker_ready_topic_published { get; set; }
    }

#if RS3_WIFI_ZWEITE_KOPIE // stands twice; Configuration.cs, PositionOutput.cs (output1 is an object there) and PositioningSettings.cs are built
    public class PositioningSettings
    {
        public int ntrip_rtcul { get; set; }
        public double rtk_freq { get; set; }
        public double rtk_rate { get; set; }
        public GnssSettings gnss_settings { get; set; }
        public bool positioning_mode_supported { get; set; }
        public object raw_data_output_interval { get; set; }
        public object raw_data_save_to_file { get; set; }
        public TiltCompensation tilt_compensation { get; set; }
    }
#endif
    public class Base
    {
        public bool enabled { get; set; }
        public string format { get; set; }
    }

    public class Ble
    {
        public string address { get; set; }
        public string mount_point { get; set; }
        public string password { get; set; }
        public int port { get; set; }
        public bool send_position_to_base { get; set; }
        public string username { get; set; }
    }

    public class Ebp
    {
        public bool enabled { get; set; }
        public double update_rate { get; set; }
    }

    public class Etc
    {
        public bool enabled { get; set; }
        public double update_rate { get; set; }
    }

    public class Gga
    {
        public bool enabled { get; set; }
        public double update_rate { get; set; }
    }

    public class _1004
    {
        public bool enabled { get; set; }
        public double frequency { get; set; }
    }

    public class _1006
    {
        public bool enabled { get; set; }
        public double frequency { get; set; }
    }

    public class _1008
    {
        public bool enabled { get; set; }
        public double frequency { get; set; }
    }

    public class _1012
    {
        public bool enabled { get; set; }
        public double frequency { get; set; }
    }

    public class _1033
    {
        public bool enabled { get; set; }
        public double frequency { get; set; }
    }

    public class _1074
    {
        public bool enabled { get; set; }
        public double frequency { get; set; }
    }

    public class _1084
    {
        public bool enabled { get; set; }
        public double frequency { get; set; }
    }

    public class _1094
    {
        public bool enabled { get; set; }
        public double frequency { get; set; }
    }

    public class _1124
    {
        public bool enabled { get; set; }
        public double frequency { get; set; }
    }

    public class _1230
    {
        public bool enabled { get; set; }
        public double frequency { get; set; }
    }


    /// <summary>
    /// Degrees and metres with decimals, as the receiver writes them.
    /// </summary>
    public class Coordinates
    {
        public double height { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
    }
}
