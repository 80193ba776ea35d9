using System;
using System.Linq;
using IXRITRA.Logging;
using static NorbeTia.Treiber.NMEA.GPSHandler;

namespace NorbeTia.Treiber.NMEA
{
    /// <summary>
    /// Tilt compensation state read from ETC sentences. The offsets and the accuracy read antenna
    /// height and GST errors through GPSHandler.Current.
    /// </summary>
    public class ETC
    {
        public enum EtcStateEnum
        {
            Off = -1,
            FatalError = 0,
            Setup = 10,
            Alignment = 20,
            Compensating = 30,
        }

        public enum NotificationEnum
        {
            TiltIsOff = -1,
            None = 0,
            FastMotion = 10,
            BadGnss = 20,
            FilterDefault = 30
        }

        public EtcStateEnum State { get; private set; } = EtcStateEnum.Off;
        public NotificationEnum Notification { get; private set; } = NotificationEnum.TiltIsOff;
        public DateTime TimeOfFix { get; private set; } = DateTime.MinValue;
        /// <summary>
        /// Heading angle in dergrees
        /// </summary>
        public float Heading { get; set; } = 0;

        /// <summary>
        /// Tilt direction in degrees
        /// </summary>
        public float TiltDirection { get; set; } = 0;

        /// <summary>
        /// Tilt value in degrees
        /// </summary>
        public float TiltValue { get; private set; } = 0;

        public double TiltAccuracy { get; private set; }
        public float NAxisAccuracyCoefficient { get; private set; }
        public float EAxisAccuracyCoefficient { get; private set; }
        public float DAxisAccuracyCoefficient { get; private set; }
        public string RawData;
        /// <summary>
        /// The field order follows the code, not the layout comment below. State and notification
        /// fall back to Off and None when they are not integers. Numbers that do not parse keep
        /// their previous values. A missing field throws, the exception is swallowed, and later
        /// properties and TiltAccuracy stay unchanged.
        /// </summary>
        public void ParseETC(string NMEAsentence)
        {
            RawData = NMEAsentence;
            try
            {
                if (NMEAsentence.IndexOf('*') > 0)
                {
                    NMEAsentence = NMEAsentence.Substring(0, NMEAsentence.IndexOf('*'));
                }

                // Record is "$GPETC,TTTTTT.TT,S,N,HHH.HH,DDD.DD,TTT.TT,NNN.NNN,EEE.EEE,DDD.DDD"

                var nmeaParts = NMEAsentence.Split(',');

                // Time of fix is FIRST
                if (nmeaParts[1].Length >= 6)
                {
                    var timeSpan = new TimeSpan(
                        GPSHandler.intTryParse(nmeaParts[1].Substring(0, 2)),
                        GPSHandler.intTryParse(nmeaParts[1].Substring(2, 2)),
                        GPSHandler.intTryParse(nmeaParts[1].Substring(4, 2)));

                    // The time gets today's UTC date, as in GPRMC.
                    DateTime d = DateTime.UtcNow;
                    d = d.Add(-d.TimeOfDay);
                    TimeOfFix = d.Add(timeSpan);
                }



                // state is SECOND
                if (int.TryParse(nmeaParts[2], out var iAsInt))
                {
                    // Any integer is cast, so values outside the enum, such as 5, are stored as
                    // they are.
                    State = (EtcStateEnum)iAsInt;
                }
                else
                    State = EtcStateEnum.Off;

                if (int.TryParse(nmeaParts[3], out iAsInt))
                {
                    Notification = (NotificationEnum)iAsInt;
                }
                else
                    Notification = NotificationEnum.None;

                if (float.TryParse(nmeaParts[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var floatVal))
                {
                    Heading = floatVal;
                }

                if (float.TryParse(nmeaParts[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out  floatVal))
                {
                    TiltDirection = floatVal;
                }

                if (float.TryParse(nmeaParts[6], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatVal))
                {
                    TiltValue = floatVal;
                }
                if (float.TryParse(nmeaParts[7], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatVal))
                {
                    NAxisAccuracyCoefficient = floatVal;
                }
                if (float.TryParse(nmeaParts[8], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatVal))
                {
                    EAxisAccuracyCoefficient = floatVal;
                }
                if (float.TryParse(nmeaParts[9], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatVal))
                {
                    DAxisAccuracyCoefficient = floatVal;
                }
                // Computed last so it uses this sentence's coefficients together with the current
                // GST errors and antenna height.
                TiltAccuracy = TiltGenauigkeit();

            }
            catch
            {
            }
        }

        /// <summary>
        /// Gibt die TiltGenauigkeit in Meter zurück
        /// </summary>
        /// <returns></returns>
        private double TiltGenauigkeit()
        {
            //GST :   57    .092  159.7 3.860 0.931 0.893 183   0.101   0.077   0.248
            //            LlAGW      dL     kE     kN     kD   dLLOT    dEOT    dDOT
            //where
            //        LlAGW = UTC time of GST fix
            //        dL = Standard deviation of L measurement error in meters (rms)
            //        kE = East system error coefficient (m / m BAH)
            //        kN = North system error coefficient (m / m BAH)
            //        kD = Down system error coefficient (m / m BAH)
            //        dLLOT = Additive term for 1 times Level Of Trust standard error in L in meters
            //        dEOT = Additive term for 1 times Level Of Trust standard error in East coordinate in meters
            //        dDOT = Additive term for 1 times Level Of Trust standard error in Down coordinate in meters

            //ETC0 :  114048.58   30  1 -0.10  19.86  2.945 0.0071 0.0078 0.0131
            //            Hhmmss   S    N   Hhdg dTilt     T kNaxis kEaxis kDaxis

            //where
            //        hhmmss = UTC time of fix
            //        S = tilt state (-1.0 = off, 0=fatal error, 10=setup , 20=alignment ,30=compensating )
            //        N = notification (-1 = tilt off, 0=none, 10= fast motion, 20=bad gnss,30=filtered default)
            //        Hhdg = platform heading angle from true north (+/-180.0 deg with east positive.
            //        dTilt = value (magnitude) of tilt angle from gravity vector (platform down + values are positive)
            //        T = temperature of internal gyro/accelerometer in degrees Celsius. (USE TO EXCLUDE SENSOR FROM SAVED POS)
            //        kNaxis = north axis accuracy coefficient (multiply by body arm vector N component for n-axis error)
            //        kEaxis = east axis accuracy coefficient (multiply by body arm vector E comp for e-axis error)
            //        kDaxis = down axis accuracy coefficient (multiply by body arm vector D component for d-axis error)

            try
            {
                // Each coefficient is scaled by antenna height / 1000. The result is the GST
                // horizontal error plus the tilt horizontal error, each taken as a root sum of
                // squares. For example, with height 2000, kN 0.0071 and kE 0.0078, the terms are
                // 0.0142 and 0.0156, giving 0.0211. With GST errors 0.003 and 0.004, giving 0.005,
                // TC is 0.0261.
                var kN = NAxisAccuracyCoefficient * GPSHandler.Current.InterneAntennenHöhe / 1000;
                var kE = EAxisAccuracyCoefficient * GPSHandler.Current.InterneAntennenHöhe / 1000;
                var kD = DAxisAccuracyCoefficient * GPSHandler.Current.InterneAntennenHöhe / 1000;

                var kn = GPSHandler.Current.GNGST.LatitudeError;
                var ke = GPSHandler.Current.GNGST.LongitudeError;
                var kd = GPSHandler.Current.GNGST.AltitudeError;

                var TC = Math.Sqrt(GPSHandler.Current.GNGST.LatitudeError * GPSHandler.Current.GNGST.LatitudeError +
                            GPSHandler.Current.GNGST.LongitudeError * GPSHandler.Current.GNGST.LongitudeError) +
                            Math.Sqrt(kN * kN + kE * kE);

                var TZ = GPSHandler.Current.GNGST.AltitudeError + kD;
                return TC;
            }
            catch (Exception e)
            {
                SerilogExtension.Logger.ForContext<ETC>().Error(e.ToString());
                return -1.0;
            }
        }

        /// <summary>
        /// const PI = 3.14159265359
        /// </summary>
        private const double DegToRad = 0.017453292519943295;

        /// <summary>
        /// DeltaNord = TA INT * SIN(TILTWINKEL)*COS(TILTRICHTUNG)
        /// </summary>
        /// <returns></returns>
        public double DeltaN()
        {
            // The result is negated: -h·sin(tilt)·cos(direction). For example, h 2.0, tilt 10° and
            // direction 0° give -0.3473, while direction 90° moves that offset into DeltaE.
            return -1 * GPSHandler.Current.InterneAntennenHöhe * Math.Sin(TiltValue * DegToRad) * Math.Cos(TiltDirection * DegToRad);
        }

        /// <summary>
        /// DeltaOst = TA INT * SIN(TILTWINKEL)*SIN(TILTRICHTUNG)
        /// </summary>
        /// <returns></returns>
        public double DeltaE()
        {
            // Same negation. With tilt 10° and direction 90°, h 2.0 gives -0.3473.
            return -1 * GPSHandler.Current.InterneAntennenHöhe * Math.Sin(TiltValue * DegToRad) * Math.Sin(TiltDirection * DegToRad);
        }

        /// <summary>
        /// DeltaH = TA INT * COS(TILTWINKEL)
        /// </summary>
        /// <returns></returns>
        public double DeltaD()
        {
            // Not negated. Tilt 0 gives the full height, and 10° with h 2.0 gives 1.9696.
            return GPSHandler.Current.InterneAntennenHöhe * Math.Cos(TiltValue * DegToRad);
        }

        /// <summary>
        /// True only while compensating with no notification. Every other state or notification,
        /// including values outside the enums, gives false.
        /// </summary>
        public bool CompensationIsRead()
        {
            if (State == EtcStateEnum.Compensating && Notification == NotificationEnum.None)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Called by GPSHandler after every GGA, so CompensationIsRead stays false until the next
        /// ETC sentence. The accuracy coefficients and TiltAccuracy keep their last values.
        /// </summary>
        public void Clear()
        {
            State = EtcStateEnum.Off;
            Notification = NotificationEnum.TiltIsOff;
            TimeOfFix = DateTime.MinValue;
            Heading = 0;
            TiltDirection = 0;
            TiltValue = 0;
        }
    }
}
