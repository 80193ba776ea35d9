/*
 * Lora radio parameters. air_rate and frequency are doubles and accept fractional values, while
 * output_power is an integer.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{ 
    public class Lora
    {
        public double air_rate { get; set; }
        public double frequency { get; set; }
        public int output_power { get; set; }
        public bool send_position_to_base { get; set; }
    }
}
