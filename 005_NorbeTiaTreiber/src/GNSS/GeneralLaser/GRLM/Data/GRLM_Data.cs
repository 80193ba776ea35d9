/*
 * Defines byte-sized codes for payload type, solution type and tilt status, plus an int-based
 * satellite system list where 0 means none.
 */
using System;


namespace NorbeTia.Treiber.GNSS.GeneralLaser.GRLM.Data
{
    public enum PayloadType : Byte
    {
        POS = 0x00,
        SAT = 0x01,
        TSTAT = 0x02,
        TPOS = 0x03
    }

    public enum SolEnum : Byte
    {
        None = 0x00,
        Single = 0x01,
        Float = 0x02,
        Fix = 0x03
    }

    public enum TStatDataEnum : Byte
    {
        DISABLED = 0,
        STATIC = 1,
        WAITING = 2,
        CALIBRATION = 3,
        RECALIBRATION = 4,
        CONVERGENCE = 5,
        SAT_NOT_ENOUGH = 6
    }

    /// <summary>
    /// Unlike the three enums above, this one has the default int base type.
    /// </summary>
    public enum SatelliteSystemEnum
    {
        None = 0,
        GPS = 1,
        GLONASS = 2,
        Galileo = 3,
        BeiDou = 4,
        QZSS = 5,
        IRNSS = 6
    }

}
