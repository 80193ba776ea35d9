using System.Collections.Generic;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Pairing
    {
        public int timestamp { get; set; }
        public List<Timestamp> timestamps { get; set; }
    }

    public class Timestamp
    {
        public string address { get; set; }
        public object pair_date { get; set; }
    }

    public class TiltCompensation
    {
        public bool enabled { get; set; }
        public Imu imu { get; set; }
        /// <summary>
        /// Typed as object so any JSON value, including null, is accepted.
        /// </summary>
        public object pole_height { get; set; }
    }

    public class Imu
    {
        public bool status { get; set; }
    }

}
