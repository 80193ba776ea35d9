using System.Collections.Generic;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{

    public class NtripSettings
    {
        public bool apply_ntrip_rtcm_dynamic_messages { get; set; }
        public _1004 _1004 { get; set; }
        public _1006 _1006 { get; set; }
        public _1008 _1008 { get; set; }
        public _1012 _1012 { get; set; }
        public _1033 _1033 { get; set; }
        public _1074 _1074 { get; set; }
        public _1084 _1084 { get; set; }
        public _1094 _1094 { get; set; }
        public _1124 _1124 { get; set; }
    }

#if RS3_WIFI_ZWEITE_KOPIE // stands twice; Output.cs, PositioningSystems.cs, Rtcm3Messages.cs (numeric JSON keys) and Settings.cs are built
    public class Output
    {
        public _1004 _1004 { get; set; }
        public _1006 _1006 { get; set; }
        public _1008 _1008 { get; set; }
        public _1012 _1012 { get; set; }
        public _1033 _1033 { get; set; }
        public _1074 _1074 { get; set; }
        public _1084 _1084 { get; set; }
        public _1094 _1094 { get; set; }
        public _1124 _1124 { get; set; }
        public _1230 _1230 { get; set; }
        public string format { get; set; }
        public string type { get; set; }
        public int rtcm_gps_version { get; set; }
    }
#endif

#if RS3_WIFI_ZWEITE_KOPIE // stands twice; Output.cs, PositioningSystems.cs, Rtcm3Messages.cs (numeric JSON keys) and Settings.cs are built
    public class PositioningSystems
    {
        public Gps gps { get; set; }
        public Ntrip ntrip { get; set; }
        public string ntrip_rtcm_version { get; set; }
        public string rtcm_version { get; set; }
    }
#endif

#if RS3_WIFI_ZWEITE_KOPIE // stands twice; Output.cs, PositioningSystems.cs, Rtcm3Messages.cs (numeric JSON keys) and Settings.cs are built
    public class Rtcm3Messages
    {
        /// <summary>
        /// A leading underscore keeps these names apart from the C# keyword and numeric names;
        /// without a naming policy or attribute they only bind to JSON keys spelled exactly the
        /// same.
        /// </summary>
        public Base _base { get; set; }
        public _1230 _1230 { get; set; }
        public int ntrip_gps_rtcm_version { get; set; }
        public int ntrip_version { get; set; }
        public Dictionary<string, bool> rtcm3_1240 { get; set; }
        public int rtcm_gps_version { get; set; }
        public int rtcm_version { get; set; }
    }
#endif

#if RS3_WIFI_ZWEITE_KOPIE // stands twice; Output.cs, PositioningSystems.cs, Rtcm3Messages.cs (numeric JSON keys) and Settings.cs are built
    public class Settings
    {
        public Ble ble { get; set; }
        public BaseEvent _baseEvent { get; set; }
        public CasterConnector caster_connector { get; set; }
        public Bluetooth bluetooth { get; set; }
        public string dev_path { get; set; }
        public int port { get; set; }
        public int port_num { get; set; }
        public Tcpsvr tcpsvr { get; set; }
    }
#endif

}
