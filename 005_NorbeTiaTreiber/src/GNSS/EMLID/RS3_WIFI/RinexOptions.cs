/*
 * RINEX options: logging interval, preset name, satellite selection and a time-adjustment flag.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{ 
    public class RinexOptions
    {
        public int logging_interval { get; set; }
        /// <summary>
        /// These two fields are typed object. System.Text.Json therefore keeps any present value as
        /// a JsonElement instead of converting it, and null stays null.
        /// </summary>
        public object marker_name { get; set; }
        public object pole_height { get; set; }
        public string preset { get; set; }
        public SatelliteSystems satellite_systems { get; set; }
        public bool time_adjustments_enabled { get; set; }
    }

    
}
