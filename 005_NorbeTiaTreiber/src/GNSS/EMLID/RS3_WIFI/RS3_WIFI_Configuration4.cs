using System.Collections.Generic;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
#if RS3_WIFI_ZWEITE_KOPIE // stands twice; Pairing.cs and TiltCompensation.cs are built
    public class Pairing
    {
        public int timestamp { get; set; }
        public List<Timestamp> timestamps { get; set; }
    }
#endif

    public class Timestamp
    {
        public string address { get; set; }
        public object pair_date { get; set; }
    }

#if RS3_WIFI_ZWEITE_KOPIE // stands twice; Pairing.cs and TiltCompensation.cs are built
    public class TiltCompensation
    {
        public bool enabled { get; set; }
        public Imu imu { get; set; }
        /// <summary>
        /// Typed as object so any JSON value, including null, is accepted.
        /// </summary>
        public object pole_height { get; set; }
    }
#endif

    public class Imu
    {
        public bool status { get; set; }
    }

}
