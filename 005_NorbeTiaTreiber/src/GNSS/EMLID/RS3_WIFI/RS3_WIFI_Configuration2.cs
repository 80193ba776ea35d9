namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
#if RS3_WIFI_ZWEITE_KOPIE // stands twice; Output2.cs and Tcpsvr.cs (fuller) are built
    /// <summary>
    /// Only output 2 is checked and used by the RS3 driver; io_type "tcpsvr" is what it requires.
    /// </summary>
    public class Output2
    {
        public Settings settings { get; set; }
        public NmeaSettings nmea_settings { get; set; }
        public string io_type { get; set; }
    }
#endif

#if RS3_WIFI_ZWEITE_KOPIE // stands twice; Output2.cs and Tcpsvr.cs (fuller) are built
    public class Tcpsvr
    {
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
        /// <summary>
        /// Must be true for tilt-compensated positions to be used by the driver.
        /// </summary>
        public bool is_gga_gst_compensated { get; set; }
        public int port { get; set; }
        public string format { get; set; }
    }
#endif



    public class GnssSettings
    {
        public PositioningSystems positioning_systems { get; set; }
        public double update_rate { get; set; }
    }



    /// <summary>
    /// Mirrors the JSON of the receiver's "battery" request; the driver uses only state_of_charge.
    /// </summary>
    public class RS3_Battery
    {
        public string charger_status { get; set; }
        public double current { get; set; }
        public bool otg { get; set; }
        public double state_of_charge { get; set; }
        public double temperature { get; set; }
        public double usb_charger_current { get; set; }
        public double usb_charger_voltage { get; set; }
        public double voltage { get; set; }
    }
}
