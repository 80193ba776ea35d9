/*
 * Builds a snapshot of one GNSS epoch from the NMEA state held in GPSHandler.Current. Sammeln
 * first copies time and fix quality from GGA. sammelImuData then picks an IMU variant from the ETC
 * or INSNAVI state and may lower RTK to FRTK. Next a UTM coordinate is built from the GGA position
 * and height, and the chosen IMU variant may adjust it. Last, the GSV satellites are listed,
 * marked active when GSA lists them in the solution, and counted per system before Genauigkeiten
 * reads those counts. The steps must run in this order, and any exception is logged, leaving
 * whatever was already assigned.
 */
using IXRITRA.Logging;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorbeTia.Treiber.NMEA
{
    public class EpochenAbschluss
    {
        /// <summary>
        /// Per-system counters that the satellite loop in Sammeln increments; the loop only touches
        /// the GPS, GLONASS, GALILEO and BEIDOU ones.
        /// </summary>
        public EpochenSatellitenSystemInfo GPS_Info { get; set; } = new EpochenSatellitenSystemInfo();
        public EpochenSatellitenSystemInfo GLONASS_Info { get; set; } = new EpochenSatellitenSystemInfo();
        public EpochenSatellitenSystemInfo GALILEO_Info { get; set; } = new EpochenSatellitenSystemInfo();
        public EpochenSatellitenSystemInfo BEIDOU_Info { get; set; } = new EpochenSatellitenSystemInfo();
        public EpochenSatellitenSystemInfo QZSS_Info { get; set; } = new EpochenSatellitenSystemInfo();
        public EpochenSatellitenSystemInfo IRNSS_Info { get; set; } = new EpochenSatellitenSystemInfo();
        public List<EpochenSatellitenInfo> Satellites { get; set; } = new List<EpochenSatellitenInfo>();
        public EpochenGenauigkeiten Genauigkeiten { get; set; } = new EpochenGenauigkeiten();
        /// <summary>
        /// The default variant leaves coordinates unchanged until sammelImuData assigns a different
        /// variant.
        /// </summary>
        public EpochenImu Imu { get; set; } = new EpocheOhneImu();

        /// <summary>
        /// Die Uhrzeit die im Gerät gesetzt ist
        /// </summary>
        public DateTime DateTime { get; set; } = DateTime.Now;

        public GGA.FixQualityEnum FixQuality { get; set; } = GGA.FixQualityEnum.Invalid;
        /// <summary>
        /// True for every quality except Invalid, so FRTK and any other fix count as a fix.
        /// </summary>
        public bool HasGPSFix { get { return FixQuality != GGA.FixQualityEnum.Invalid; } }

        /// <summary>
        /// Stays null until Sammeln reaches the coordinate step without an exception.
        /// </summary>
        public EpochenUtmKoordinate3D UtmKoordinate { get; set; } = null;

        /// <summary>
        /// Starts at 0 and is added to the height in Sammeln together with the chipset offset
        /// subtraction.
        /// </summary>
        private double OptionalHeightOffset = 0;

        private ILogger Logger = SerilogExtension.Logger.ForContext<EpochenAbschluss>();

        public void Sammeln()
        {
            try
            {
                DateTime = GPSHandler.Current.GGA.TimeOfFix;
                FixQuality = GPSHandler.Current.GGA.FixQuality;
                var etcZeit = GPSHandler.Current.ETC.TimeOfFix;
                var gga = GPSHandler.Current.GGA.RawData;
                var etc = GPSHandler.Current.ETC.RawData;

                // Must run before the coordinate is built, because it replaces Imu, whose
                // KoordinateKompensierenUTM is called next, and may lower FixQuality.
                sammelImuData();

                // Per NMEA GGA, altitude above mean sea level plus geoid separation gives the
                // height above the ellipsoid.
                var Hoehe = (GPSHandler.Current.GGA.Altitude + GPSHandler.Current.GGA.HeightOfGeoid);
                                                                                                    //bei Bluebox den mit der Aktiven Stab-Vorlage gemessenen Stab Offset anziehen
                                                                                                    //bei einem Built-In Receiver moss dieser Offset ignoriert werden
                UtmKoordinate = new EpochenUtmKoordinate3D(GPSHandler.Current.GGA.Position, Hoehe - GPSHandler.Current.ChipsatzOffset + OptionalHeightOffset);
                // Each IMU variant decides whether and how to change X, Y and Z; EpocheOhneImu and
                // inactive variants leave the coordinate as built.
                Imu.KoordinateKompensierenUTM(UtmKoordinate);

                // A fresh list on each call, so satellites from an earlier call are not carried
                // over.
                Satellites = new List<EpochenSatellitenInfo>();

                // The key joins system and PRN, so the same PRN in two systems stays distinct,
                // e.g. "GPS_5" and "GALILEO_5"; both sides use the same format so keys only match
                // when both parts agree.
                var satellitesInSolution = new HashSet<string>(GPSHandler.Current.GSA.PRNInSolution.PrnInSolution.Select(x => $"{x.System}_{x.PRN}"));
                // The loop runs over a copy, so it never enumerates the live GSV collection
                // directly.
                foreach (var svSatellite in new List<GSV.Satellite>(GPSHandler.Current.GSV.Satellites))
                {
                    EpochenSatellitenInfo satInfo = new EpochenSatellitenInfo();
                    satInfo.SNR = svSatellite.SNR;
                    satInfo.PRN = svSatellite.PRN;
                    satInfo.Azimuth = svSatellite.Azimuth;
                    satInfo.Elevation = svSatellite.Elevation;
                    satInfo.System = svSatellite.System;
                    satInfo.Aktiv = satellitesInSolution.Contains($"{satInfo.System}_{satInfo.PRN}");
                    Satellites.Add(satInfo);

                    // Only four systems are counted; QZSS or IRNSS satellites still enter
                    // Satellites but change no counter.
                    switch (svSatellite.System)
                    {
                        case GSV.Satellite.SatelliteSystem.GPS:
                            GPS_Info.Sichtbar++;
                            if (satInfo.Aktiv)
                                GPS_Info.Aktiv++;
                            break;
                        case GSV.Satellite.SatelliteSystem.GLONASS:
                            GLONASS_Info.Sichtbar++;
                            if (satInfo.Aktiv)
                                GLONASS_Info.Aktiv++;
                            break;
                        case GSV.Satellite.SatelliteSystem.GALILEO:
                            GALILEO_Info.Sichtbar++;
                            if (satInfo.Aktiv)
                                GALILEO_Info.Aktiv++;
                            break;
                        case GSV.Satellite.SatelliteSystem.BEIDOU:
                            BEIDOU_Info.Sichtbar++;
                            if (satInfo.Aktiv)
                                BEIDOU_Info.Aktiv++;
                            break;
                    }
                }

                // Has to follow the loop, because it sums the Aktiv and Sichtbar counters filled
                // there.
                Genauigkeiten.Sammeln(this);
            }
            catch (Exception ex)
            {
                // The exception is only logged, so fields set before the failure keep their new
                // values and later ones keep their old values.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Chooses the IMU variant by priority: ETC when its state is not Off, otherwise INSNAVI
        /// when its state is nonzero, otherwise a switched-off placeholder. It fills status,
        /// message, angles and accuracy, and in some cases lowers an RTK fix to FRTK.
        /// </summary>
        private void sammelImuData()
        {
            if (GPSHandler.Current.ETC.State != NorbeTia.Treiber.NMEA.ETC.EtcStateEnum.Off)
            {
                // This variant adds the chipset offset back onto Z when compensating, so the
                // height becomes altitude plus geoid separation plus OptionalHeightOffset.
                Imu = new EpochenImuFertigeKoordinateChipOffsetKorrigieren();

                switch (GPSHandler.Current.ETC.State)
                {
                    case ETC.EtcStateEnum.Off:
                        Imu.Status = EpochenImu.ImuStatusEnum.Aus;
                        break;
                    case ETC.EtcStateEnum.FatalError:
                        Imu.Status = EpochenImu.ImuStatusEnum.Fehler;
                        break;
                    case ETC.EtcStateEnum.Setup:
                        Imu.Status = EpochenImu.ImuStatusEnum.Initialisierung;
                        break;
                    case ETC.EtcStateEnum.Alignment:
                        Imu.Status = EpochenImu.ImuStatusEnum.Ausrichtung;
                        break;
                    case ETC.EtcStateEnum.Compensating:
                        Imu.Status = EpochenImu.ImuStatusEnum.Kompensiere;
                        break;
                    default:
                        Imu.Status = EpochenImu.ImuStatusEnum.Aus;
                        break;
                }

                // Notifications not listed here leave Nachricht as it was, which is null on the
                // new instance.
                switch (GPSHandler.Current.ETC.Notification)
                {
                    case ETC.NotificationEnum.TiltIsOff:
                        Imu.Nachricht = "ausgeschaltet";
                        break;
                    case ETC.NotificationEnum.None:
                        // With no notification, the message comes from the ETC state instead; the
                        // default here sets Status to Aus and leaves Nachricht unset.
                        switch (GPSHandler.Current.ETC.State)
                        {
                            case ETC.EtcStateEnum.FatalError:
                                Imu.Nachricht = "Schwerer Fehler";
                                break;
                            case ETC.EtcStateEnum.Setup:
                                Imu.Nachricht = "Initialisierung";
                                break;
                            case ETC.EtcStateEnum.Alignment:
                                Imu.Nachricht = "Antenne bewegen...";
                                break;
                            case ETC.EtcStateEnum.Compensating:
                                Imu.Nachricht = "Aktiv";
                                break;
                            default:
                                Imu.Status = EpochenImu.ImuStatusEnum.Aus;
                                break;
                        }
                        break;
                    case ETC.NotificationEnum.BadGnss:
                        Imu.Nachricht = "Warte auf RTK...";
                        break;
                    case ETC.NotificationEnum.FastMotion:
                        Imu.Nachricht = "Bewegung zu schnell";
                        break;

                    case ETC.NotificationEnum.FilterDefault:
                        Imu.Nachricht = "Antenne bewegen...";
                        break;
                }


                Imu.TiltAngle = GPSHandler.Current.ETC.TiltValue;
                Imu.Heading = GPSHandler.Current.ETC.Heading;

                Imu.Accuracy2D = GPSHandler.Current.ETC.TiltAccuracy;

                // If the compensation has not been read and the fix is RTK, the epoch is reported
                // as FRTK rather than RTK.
                if (!GPSHandler.Current.ETC.CompensationIsRead())
                {
                    if (FixQuality == GGA.FixQualityEnum.RTK)
                    {
                        FixQuality = GGA.FixQualityEnum.FRTK;
                        return;
                    }
                }
            }
            else if (GPSHandler.Current.INSNAVI.State != 0)
            {
                Imu = new EpochenImuFertigeKoordinate();
                // INSNAVI angles are converted from radians to degrees, e.g. π/2 becomes 90.
                Imu.TiltAngle = GPSHandler.Current.INSNAVI.TiltValue / Math.PI * 180.0;
                Imu.Heading = GPSHandler.Current.INSNAVI.Heading / Math.PI * 180.0;

                // The accuracy in this branch is still read from ETC.TiltAccuracy, not from
                // INSNAVI.
                Imu.Accuracy2D = GPSHandler.Current.ETC.TiltAccuracy;

                // Flags are checked in this order and the first match wins, so Finit hides every
                // other bit; if no flag matches, Status keeps its default Aus and Nachricht stays
                // null.
                if (((GPSHandler.Current.INSNAVI.State & INSNAVI.InsNaviStateEnum.Finit) == INSNAVI.InsNaviStateEnum.Finit))
                {
                    Imu.Status = EpochenImu.ImuStatusEnum.Initialisierung;
                    Imu.Nachricht = "Bewegen Sie den Stab zur Kalibrierung im großen Kreis";
                }
                else if (((GPSHandler.Current.INSNAVI.State & INSNAVI.InsNaviStateEnum.Inaccurate) == INSNAVI.InsNaviStateEnum.Inaccurate))
                {
                    Imu.Status = EpochenImu.ImuStatusEnum.Fehler;
                    Imu.Nachricht = "Position ungenau";
                }
                else if (((GPSHandler.Current.INSNAVI.State & INSNAVI.InsNaviStateEnum.Ready) == INSNAVI.InsNaviStateEnum.Ready))
                {
                    Imu.Status = EpochenImu.ImuStatusEnum.Kompensiere;
                    Imu.Nachricht = "Kalibrierung abgeschlossen";
                }
                else if (((GPSHandler.Current.INSNAVI.State & INSNAVI.InsNaviStateEnum.Direction1) == INSNAVI.InsNaviStateEnum.Direction1) || ((GPSHandler.Current.INSNAVI.State & INSNAVI.InsNaviStateEnum.Direction2) == INSNAVI.InsNaviStateEnum.Direction2))
                {
                    Imu.Status = EpochenImu.ImuStatusEnum.Ausrichtung;
                    Imu.Nachricht = "Bewegen Sie den Stab zur Kalibrierung im großen Kreis";
                }
                else if (((GPSHandler.Current.INSNAVI.State & INSNAVI.InsNaviStateEnum.GnssLost) == INSNAVI.InsNaviStateEnum.GnssLost))
                {
                    Imu.Status = EpochenImu.ImuStatusEnum.Ausrichtung;
                    Imu.Nachricht = "GNSS verloren";
                }

                // Only in the compensating state is the finished coordinate stored; its Z adds the
                // pole height to the INSNAVI altitude, and UTM = false makes the later adjustment
                // call ToUTM3D. The return skips the RTK downgrade below.
                if(Imu.Status == EpochenImu.ImuStatusEnum.Kompensiere)
                {
                    ((EpochenImuFertigeKoordinate)Imu).KompensierteKoordinate = new Coordinate3D { X = GPSHandler.Current.INSNAVI.Position.X, Y = GPSHandler.Current.INSNAVI.Position.Y, Z = GPSHandler.Current.INSNAVI.Altitude + GPSHandler.Current.Stabhöhe, UTM = false };
                    return;
                }

                // When the INSNAVI unit is not compensating, an RTK fix is reported as FRTK.
                if (FixQuality == GGA.FixQualityEnum.RTK)
                {
                    FixQuality = GGA.FixQualityEnum.FRTK;
                    return;
                }
            }
            else
            {
                // Neither ETC nor INSNAVI is active; Status keeps its default Aus, so Aktiv is
                // false and KompensierteKoordinate, still null, is never read.
                Imu = new EpochenImuFertigeKoordinate();
                Imu.Nachricht = "ausgeschaltet";
                Imu.TiltAngle = 0;
                Imu.Heading = 0;
                Imu.Accuracy2D = 0;
                Imu.AccuracyVertical = 0;
            }
        }

        /// <summary>
        /// Accuracy figures for the epoch: DOP values and the height of the GST error estimate,
        /// satellite totals, and the station ID from GGA.
        /// </summary>
        public class EpochenGenauigkeiten
        {
            private int _SatsInView;
            private int _SatsInUse;
            private double _VDOP;
            private double _PDOP;
            private double _HDOP;
            private double _kq3d;
            private double _kq2d;
            private string _VRS;

            public void Sammeln(EpochenAbschluss EpochenAbschluss)
            {
                var gsa = GPSHandler.Current.GSA;
                PDOP = gsa.PDOP;
                VDOP = gsa.VDOP;
                HDOP = gsa.HDOP;
                HDOP = gsa.HDOP;
                // The totals cover only the four counted systems; QZSS and IRNSS are not included.
                SatsInUse = (EpochenAbschluss.GPS_Info.Aktiv + EpochenAbschluss.GALILEO_Info.Aktiv + EpochenAbschluss.GLONASS_Info.Aktiv + EpochenAbschluss.BEIDOU_Info.Aktiv);
                SatsInView = (EpochenAbschluss.GPS_Info.Sichtbar + EpochenAbschluss.GALILEO_Info.Sichtbar + EpochenAbschluss.GLONASS_Info.Sichtbar + EpochenAbschluss.BEIDOU_Info.Sichtbar);

                // The 2D and 3D quality values are taken directly from the GNGST sentence.
                KQ2D = GPSHandler.Current.GNGST.Accuracy2d;
                KQ3D = GPSHandler.Current.GNGST.Accuracy3d;
                VRS = GPSHandler.Current.GGA.DGPSStationID;
            }

            public int SatsInView { get { return _SatsInView; } internal set { _SatsInView = value; } }
            public int SatsInUse { get { return _SatsInUse; } internal set { _SatsInUse = value; } }
            public double VDOP { get { return _VDOP; } internal set { _VDOP = value; } }
            public double PDOP { get { return _PDOP; } internal set { _PDOP = value; } }
            public double HDOP { get { return _HDOP; } internal set { _HDOP = value; } }
            public double KQ3D { get { return _kq3d; } internal set { _kq3d = value; } }
            public double KQ2D { get { return _kq2d; } internal set { _kq2d = value; } }

            public string VRS { get { return _VRS; } internal set { _VRS = value; } }
        }

        /// <summary>
        /// Holds a UTM easting/northing in X/Y and a height in Z; IMU variants change these through
        /// the internal setters.
        /// </summary>
        public class EpochenUtmKoordinate3D
        {
            public double Z { get; internal set; }
            public double X { get; internal set; }
            public double Y { get; internal set; }

            public Coordinate GeografischeKoordinate { get; set; } = new Coordinate();

            public EpochenKompensationStatus ImuKompensation { get; private set; } = new EpochenKompensationStatus();

            public EpochenUtmKoordinate3D(double x, double y, double z)
            {
                this.X = x;
                this.Y = y;
                this.Z = z;
            }

            /// <summary>
            /// Keeps a copy of the geographic X/Y and converts the original to UTM; the height is
            /// passed in separately and not converted.
            /// </summary>
            public EpochenUtmKoordinate3D(Coordinate geografischekoordinate, double z)
            {
                GeografischeKoordinate = new Coordinate(geografischekoordinate.X, geografischekoordinate.Y);

                var konvertierteKoordinaten = geografischekoordinate.ToUTM();
                X = konvertierteKoordinaten.X;
                Y = konvertierteKoordinaten.Y;
                Z = z;
            }

            /// <summary>
            /// Horizontal distance only, as Z is ignored: from (0,0) to (3,4) the result is 5.
            /// </summary>
            public double GetDestinceTo(EpochenUtmKoordinate3D koordinate)
            {
                var entfernung = Math.Sqrt(Math.Pow(X - koordinate.X, 2) + Math.Pow(Y - koordinate.Y, 2));
                if (entfernung < 0)
                    return entfernung * -1;

                return entfernung;
            }

            /// <summary>
            /// Same plane distance against a 2D coordinate; its X/Y must be in the same UTM frame
            /// for the result to mean anything.
            /// </summary>
            public double GetDestinceTo(Coordinate koordinate)
            {
                var entfernung = Math.Sqrt(Math.Pow(X - koordinate.X, 2) + Math.Pow(Y - koordinate.Y, 2));
                if (entfernung < 0)
                    return entfernung * -1;

                return entfernung;
            }
            /// <summary>
            /// Only X and Y of the 3D coordinate are used, so a height difference does not change
            /// the result.
            /// </summary>
            public double GetDestinceTo(Coordinate3D koordinate)
            {
                var entfernung = Math.Sqrt(Math.Pow(X - koordinate.X, 2) + Math.Pow(Y - koordinate.Y, 2));
                if (entfernung < 0)
                    return entfernung * -1;

                return entfernung;
            }



            public override string ToString()
            {
                // Replaces a comma decimal separator with a point, so e.g. 1234,5 is written as
                // 1234.5 under cultures that use a comma.
                return $"x:{X.ToString().Replace(",",".")} y:{Y.ToString().Replace(",", ".")}";
            }
        }

        public class EpochenSatellitenInfo : GSV.Satellite
        {
            /// <summary>
            /// True when GSA listed this system and PRN in the solution during Sammeln.
            /// </summary>
            public bool Aktiv { get; set; }
        }

        public class EpochenSatellitenSystemInfo
        {
            /// <summary>
            /// Sichtbar counts each GSV satellite of the system; Aktiv counts only those that are
            /// also in the solution.
            /// </summary>
            public int Sichtbar { get; set; }
            public int Aktiv { get; set; }
        }

        public class EpochenKompensationStatus
        {
            /// <summary>
            /// The angles are set only by EpochenImuFertigeKoordinate; the other variants only set
            /// Kompensiert.
            /// </summary>
            public double Neigungswinkel { get; set; }
            public double Richtungswinkel { get; set; }

            public double Accuracy2D { get; set; }
            public double AccuracyVertical { get; set; }
            public bool Kompensiert { get; set; }
        }

        public abstract class EpochenImu
        {
            /// <summary>
            /// Aus is -1 and the rest count up from 0; only Kompensiere makes Aktiv true.
            /// </summary>
            public enum ImuStatusEnum { Aus = -1, Fehler = 0, Initialisierung, Ausrichtung, Kompensiere }
            public enum ImuGenauigKeitEinschätzung { Invalid = 0, Excellent, Good, Fair, Poor }

            public abstract void KoordinateKompensierenUTM(EpochenUtmKoordinate3D koordinate);

            public ImuStatusEnum Status { get; set; } = ImuStatusEnum.Aus;

            /// <summary>
            /// Every variant with an effect checks this first, so any status other than Kompensiere
            /// leaves the coordinate alone.
            /// </summary>
            public bool Aktiv { get { return Status == ImuStatusEnum.Kompensiere; } }
            public string Nachricht { get; set; }

            public double TiltAngle { get; set; }
            public double Heading { get; set; }

            public double Accuracy2D { get; set; }
            public double AccuracyVertical { get; set; }

            /// <summary>
            /// Maps Accuracy2D onto bands: below 20 Excellent, below 35 Good, below 60 Fair,
            /// otherwise Poor. For example 25 gives Good and 60 gives Poor; Invalid is never
            /// returned, even for 0 or negative values.
            /// </summary>
            public ImuGenauigKeitEinschätzung EinschaetzungMessung()
            {
                ImuGenauigKeitEinschätzung result;
                if (Accuracy2D < 20)
                    result = ImuGenauigKeitEinschätzung.Excellent;
                else if (Accuracy2D < 35)
                    result = ImuGenauigKeitEinschätzung.Good;
                else if (Accuracy2D < 60)
                    result = ImuGenauigKeitEinschätzung.Fair;
                else
                    result = ImuGenauigKeitEinschätzung.Poor;

                return result;
            }
        }

        public class EpochenImuDelta : EpochenImu
        {
            private ILogger logger = SerilogExtension.Logger.ForContext(typeof(EpochenImuDelta));
            public double DeltaN { get; set; }
            public double DeltaE { get; set; }
            public double DeltaD { get; set; }

            /// <summary>
            /// Applies north, east and down offsets to the coordinate. For Z, the chipset offset
            /// that Sammeln subtracted is added back before DeltaD is removed: Z 100, offset 0.1
            /// and DeltaD 2 give 98.1.
            /// </summary>
            public override void KoordinateKompensierenUTM(EpochenUtmKoordinate3D koordinate)
            {
                logger.TraceStart("KoordinateKompensierenUTM");
                {
                    try
                    {
                        // When not compensating nothing changes and Kompensiert stays false.
                        if (Aktiv)
                        {
                            koordinate.X += DeltaN;
                            koordinate.Y += DeltaE;
                            //komensiert den angezogenen Stabschrauboffset
                            koordinate.Z += GPSHandler.Current.ChipsatzOffset;
                            koordinate.Z -= DeltaD;

                            koordinate.ImuKompensation.Kompensiert = true;
                        }
                    }
                    catch (Exception ex) { logger.Error(ex, ""); }
                }
            }
        }

        public class EpocheOhneImu : EpochenImu
        {
            /// <summary>
            /// Leaves the coordinate unchanged in all cases; this is the variant a new epoch starts
            /// with.
            /// </summary>
            public override void KoordinateKompensierenUTM(EpochenUtmKoordinate3D koordinate)
            {
            }
        }

        public class EpochenImuFertigeKoordinateChipOffsetKorrigieren : EpochenImu
        {
            public override void KoordinateKompensierenUTM(EpochenUtmKoordinate3D koordinate)
            {
                if (Aktiv)
                {
                    // Adds back the chipset offset that Sammeln subtracted from the height, since
                    // the receiver already delivers the compensated position.
                    koordinate.Z += GPSHandler.Current.ChipsatzOffset;
                    koordinate.ImuKompensation.Kompensiert = true;
                }
            }
        }

        public class EpochenImuFertigeKoordinate : EpochenImu
        {
            public Coordinate3D KompensierteKoordinate { get; set; }

            /// <summary>
            /// Replaces X, Y and Z outright with the stored compensated coordinate, converted to
            /// UTM if it is not already. Tilt and heading are copied into ImuKompensation.
            /// KompensierteKoordinate must be set whenever Status is Kompensiere.
            /// </summary>
            public override void KoordinateKompensierenUTM(EpochenUtmKoordinate3D koordinate)
            {
                if (Aktiv)
                {
                    var kompensierteKoordinate = !KompensierteKoordinate.UTM ? KompensierteKoordinate.ToUTM3D() : KompensierteKoordinate;
                    koordinate.X = kompensierteKoordinate.X;
                    koordinate.Y = kompensierteKoordinate.Y;
                    //komensiert den angezogenen Stabschrauboffset
                    koordinate.Z = kompensierteKoordinate.Z;
                    koordinate.ImuKompensation.Neigungswinkel = TiltAngle;
                    koordinate.ImuKompensation.Richtungswinkel = Heading;
                    koordinate.ImuKompensation.Kompensiert = true;
                }

            }
        }
    }

}
