/*
 * Collects GNSS epochs from the antenna's GPSHandler, averages them into one UTM and one
 * geographic coordinate, and reports the outcome in a Messergebnis. StartenAsync runs an optional
 * countdown of one step per second, then Start subscribes the epoch handler, and StartenAsync
 * polls IsRunning until it turns false. Each epoch is checked (IMU state and tilt, unchanged VRS),
 * stored, and folded into worst-case DOP, accuracy and satellite figures. Once enough epochs are
 * stored, the handler runs Auswerten and then Stopp. Auswerten may first run Nachmessen passes
 * that drop outliers and collect replacements before the mean is taken. Stopp and Abbruch end a
 * run from any state, and Abbruch also marks the result invalid.
 */
using NorbeTia.Treiber.NMEA;
using IXRITRA.Funktionen.MVVM;
using IXRITRA.Logging;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static NorbeTia.Treiber.NMEA.EpochenAbschluss;
using static NorbeTia.Treiber.NMEA.GPSHandler;

namespace NorbeTia.Treiber.Messverfahren
{
    public class GPSEpochenMessung : gsBindableBase
    {
        #region Variablen und Objekte

        /// <summary>
        /// Cancelled by Stopp; the countdown in StartenAsync and the epoch handler both check it.
        /// StartenAsync replaces it on every call, so it is null only before the first run.
        /// </summary>
        private CancellationTokenSource CancellationToken;
        private ILogger logger = Log.Logger.ForContext<GPSEpochenMessung>();
        private bool _IsRunning = false;
        private Messergebnis _LetztesMessergebnis;

        /// <summary>
        /// Epochs of the current run. Start clears it and Nachmessen swaps in a filtered copy, so
        /// the mean, the count and the deviation checks all read whatever list this field holds
        /// now.
        /// </summary>
        private System.Collections.Generic.List<NMEA.EpochenAbschluss> lstGGA = new();
        private bool _NachmessungAbbrechen;
        /// <summary>
        /// While true, reaching AnzahlEpochen in the handler does not start another evaluation,
        /// because Nachmessen is itself waiting for that count.
        /// </summary>
        private bool _Nachmessung;
        private readonly GNSS.BasisGNSS Antenne;

        #endregion Variablen und Objekte

        #region "Events"

        /// <summary>
        /// Event das ausgelöst wird sobald die Messung nicht mehr läuft (abgebrochen wird beendet)
        /// </summary>
        public event EventHandler<Messergebnis> Messung_Abgeschlossen;

        /// <summary>
        /// Raised only at the end of StartenAsync after the run stopped; a run cancelled during the
        /// countdown returns null without raising it.
        /// </summary>
        private void MessungAbgeschlossen() => Messung_Abgeschlossen?.Invoke(this, LetztesMessergebnis);

        /// <summary>
        /// Event das während der Messungsverzögerung die verbleibenden Sekunden meldet
        /// </summary>
        public event EventHandler<int> Messungsverzögerung;

        private void RaiseMessungsverzögerung(int AktuelleVerzögerung) => Messungsverzögerung?.Invoke(this, AktuelleVerzögerung);

        #endregion "Events"

        #region Konstruktor

        public GPSEpochenMessung(GNSS.BasisGNSS Antenne)
        {
            this.Antenne = Antenne;
        }

        #endregion Konstruktor

        #region Properties

        public Messergebnis LetztesMessergebnis => _LetztesMessergebnis;
        public GPSEpochenMessungEinstellung Einstellung { get; } = new();

        public bool NachmessungAbbrechen
        {
            get => _NachmessungAbbrechen;
            set
            {
                _NachmessungAbbrechen = value;
            }
        }

        public bool Nachmessung
        {
            get => _Nachmessung;
            set
            {
                if (value)
                {
                    // Clears an abort request left over from an earlier re-measurement, so that a
                    // new one does not end at once.
                    NachmessungAbbrechen = false;
                }
                SetProperty(ref _Nachmessung, value);
            }
        }

        public GPSHandler GPSHandler { get; }
        /// <summary>
        /// Computed from the list, so its change must be raised by hand, as Start and the epoch
        /// handler do.
        /// </summary>
        public int GemesseneEpochen => lstGGA.Count;

        /// <summary>
        /// Gibt an ob die Messung gerade durchgeführt wird.
        /// </summary>
        public bool IsRunning => _IsRunning;

        #endregion Properties

        #region Methoden

        #region Messsteuerung

        private void Start()
        {
            logger.TraceStart();

            // Set before subscribing so the polling loop in StartenAsync keeps waiting; the
            // handler drops epochs while this is false.
            SetProperty(ref _IsRunning, true, nameof(IsRunning));
            // Replaces the result made in StartenAsync, so VRS is empty again and the worst-value
            // trackers restart from the constructor's defaults.
            _LetztesMessergebnis = new();
            lstGGA.Clear();
            RaisePropertyChanged(nameof(GemesseneEpochen));

            //Handler registrieren, ab sofort werden eintreffende Epochen gespeichert
            Antenne.GPSHandler.OnEpochComplete += GPSHandler_OnEpochComplete;
        }

        /// <summary>
        /// Bricht die Messung ab und kennzeichnet das Ergebnis als ungültig
        /// </summary>
        public void Abbruch(string begründung = "")
        {
            logger.TraceStart();
            logger.Information("Begründung: {0}", begründung);
            // The result is null only if no run has been started yet.
            if (LetztesMessergebnis is not null)
            {
                LetztesMessergebnis.IstAbgebrochen = true;
                LetztesMessergebnis.IstGültig = false;
                LetztesMessergebnis.Begründung = begründung;
            }
            Stopp();
        }

        /// <summary>
        /// Stoppt die Messung
        /// </summary>
        public void Stopp()
        {
            logger.TraceStart();
            if (CancellationToken is not null)
            {
                // Lets the countdown return null and makes the handler drop epochs that still
                // arrive.
                CancellationToken.Cancel();
            }
            // Clearing the flag ends the wait loops in StartenAsync and Nachmessen; removing a
            // handler that is not subscribed does nothing, so repeated calls are harmless.
            SetProperty(ref _IsRunning, false, nameof(IsRunning));

            Antenne.GPSHandler.OnEpochComplete -= GPSHandler_OnEpochComplete;
        }

        #endregion Messsteuerung

        private EpochenUtmKoordinate3D KoordinatenMittelUtm()
        {
            logger.TraceStart();
            // Plain mean per axis, rounded to three decimals: X values 10.0004 and 10.0010 give
            // 10.0007, stored as 10.001.
            var X = Math.Round(lstGGA.Sum(itm => itm.UtmKoordinate.X) / lstGGA.Count, 3, MidpointRounding.AwayFromZero);
            var Y = Math.Round(lstGGA.Sum(itm => itm.UtmKoordinate.Y) / lstGGA.Count, 3, MidpointRounding.AwayFromZero);
            var H = Math.Round(lstGGA.Sum(itm => itm.UtmKoordinate.Z) / lstGGA.Count, 3, MidpointRounding.AwayFromZero);
            var utm = new EpochenUtmKoordinate3D(X, Y, H);
            // IMU figures are taken only when the first epoch shows an active, compensating IMU;
            // the heading is a plain mean, the tilt the largest value seen.
            if (lstGGA.Any() && lstGGA.First().Imu.Aktiv && lstGGA.First().Imu.Status == EpochenImu.ImuStatusEnum.Kompensiere)
            {
                utm.ImuKompensation.Kompensiert = true;
                utm.ImuKompensation.Richtungswinkel = lstGGA.Sum(itm => itm.Imu.Heading) / lstGGA.Count;
                utm.ImuKompensation.Neigungswinkel = Math.Round(lstGGA.Max(itm => itm.Imu.TiltAngle), 3, MidpointRounding.AwayFromZero);
                foreach (var itm in lstGGA)
                {
                    // Removes the satellite details from every stored epoch, leaving positions and
                    // IMU values in the list.
                    itm.GPS_Info = null;
                    itm.GLONASS_Info = null;
                    itm.BEIDOU_Info = null;
                    itm.GALILEO_Info = null;
                    itm.Satellites = null;
                }
                utm.ImuKompensation.Accuracy2D = lstGGA.Sum(itm => itm.Imu.Accuracy2D) / lstGGA.Count;
                utm.ImuKompensation.AccuracyVertical = lstGGA.Sum(itm => itm.Imu.AccuracyVertical) / lstGGA.Count;
            }

            return utm;
        }

        private Coordinate KoordinatenMittelGeografisch()
        {
            logger.TraceStart();
            // Degrees: 9 decimals are about 0.1 mm (3 decimals would be about 100 m).
            var B = Math.Round(lstGGA.Sum(itm => itm.UtmKoordinate.GeografischeKoordinate.X) / lstGGA.Count, 9, MidpointRounding.AwayFromZero);
            var L = Math.Round(lstGGA.Sum(itm => itm.UtmKoordinate.GeografischeKoordinate.Y) / lstGGA.Count, 9, MidpointRounding.AwayFromZero);
            return new Coordinate(B, L);
        }

        private bool lstGGAAbweichung()
        {
            // True as soon as one epoch lies farther from the mean than half of
            // NachmessungGrenzwert; with the default 0.03 that radius is 0.015.
            logger.TraceStart();
            var Mittelpunkt = KoordinatenMittelUtm();
            foreach (var itm in lstGGA)
            {
                if (Mittelpunkt.GetDestinceTo(itm.UtmKoordinate) > (Einstellung.NachmessungGrenzwert / 2.0))
                {
                    return true;
                }
            }
            return false;
        }

        private async Task Nachmessen()
        {
            // Up to NachmessungsDurchläufe passes. Each pass drops epochs outside the half-limit
            // radius and, if too few remain, collects new ones until the count is reached again.
            // Example: 10 wanted and 3 dropped, so 3 new epochs are awaited, and the next pass
            // filters around the new mean.
            logger.TraceStart();
            //Abboniernen des Eventhandling solange auswerten.
            Antenne.GPSHandler.OnEpochComplete -= GPSHandler_OnEpochComplete;

            for (int i = 1; i <= Einstellung.NachmessungsDurchläufe; i++)
            {
                //Allie Eingelesenen Epochen außerhalb des Nachmessungsbereichs entfernen
                var Mittelpunkt = KoordinatenMittelUtm();
                // The mean still includes the outliers being removed, so one far point shifts the
                // centre of this pass; the next pass filters again around the updated mean.
                lstGGA = lstGGA.Where(itm => (Mittelpunkt.GetDestinceTo(itm.UtmKoordinate) <= (Einstellung.NachmessungGrenzwert / 2.0))).ToList();

                // Stops early on a request from outside or when enough epochs survived the filter,
                // so no further pass changes the list.
                if (NachmessungAbbrechen || (lstGGA.Count >= Einstellung.AnzahlEpochen))
                {
                    break;
                }

                if (!Nachmessung)
                    Nachmessung = true;

                await Task.Run(() =>
                {
                    // The handler can add epochs only while this pass waits. It is removed before
                    // the next filter runs, so the list does not change while it is being
                    // filtered.
                    Antenne.GPSHandler.OnEpochComplete += GPSHandler_OnEpochComplete;
                    // Also ends when an event-handler check has aborted the measurement or Stopp has
                    // ended it (no more fixes arrive then), otherwise this loop would wait forever.
                    while (lstGGA.Count < Einstellung.AnzahlEpochen && !LetztesMessergebnis.IstAbgebrochen && _IsRunning)
                    {
                        // Polls every 100 ms; NachmessungAbbrechen can be set from outside at any
                        // time.
                        Thread.Sleep(100);
                        if (NachmessungAbbrechen)
                        {
                            break;
                        }
                    }
                    Antenne.GPSHandler.OnEpochComplete -= GPSHandler_OnEpochComplete;
                });

                if (NachmessungAbbrechen)
                {
                    break;
                }
            }
            // Leaves the handler subscribed as Start did; the run ends when the handler calls
            // Stopp after Auswerten returns.
            Antenne.GPSHandler.OnEpochComplete += GPSHandler_OnEpochComplete;
            Nachmessung = false;
            // A point still outside the half-limit radius after all passes aborts the run and
            // marks the result invalid.
            if (lstGGAAbweichung())
            {
                Abbruch("Zu große Abeichung unter den einzelnen Messpunkten.");
            }
        }

        private async Task Auswerten()
        {
            logger.TraceStart();
            // Marked valid before Nachmessen, so that an abort inside it can still turn this
            // false.
            LetztesMessergebnis.IstGültig = true;
            if (Einstellung.NachmessungsDurchläufe > 0)
            {
                await Nachmessen();
            }

            var Mittelpunkt = KoordinatenMittelUtm();
            if (lstGGA.Any())
            {
                LetztesMessergebnis.GrenzwertMaxDistanz = lstGGA.Select(itm => Mittelpunkt.GetDestinceTo(itm.UtmKoordinate)).Max();
            }
            else
            {
                // With no epochs left, the distance is set to 1000, so GrenzwertÜberschreitung is
                // true for any limit below 1000.
                LetztesMessergebnis.GrenzwertMaxDistanz = 1000;
            }

            // Compares with the full NachmessungGrenzwert, whereas Nachmessen and lstGGAAbweichung
            // use half of it as the radius.
            LetztesMessergebnis.GrenzwertÜberschreitung = LetztesMessergebnis.GrenzwertMaxDistanz > Einstellung.NachmessungGrenzwert;
            LetztesMessergebnis.AnzahlEP = lstGGA.Count;
            LetztesMessergebnis.GemesseneKoordinate = Mittelpunkt;
            // Stores the geographic mean on the coordinate object just placed in the result.
            LetztesMessergebnis.GemesseneKoordinate.GeografischeKoordinate = KoordinatenMittelGeografisch();
        }

        /// <summary>
        /// Runs for each completed epoch while subscribed. Being async void, it returns to the
        /// caller at the first await, so epochs arriving during Auswerten enter this method again.
        /// </summary>
        private async void GPSHandler_OnEpochComplete(object sender, GPSEpocheCompletedEventArgs e)
        {
            // && binds before ||: an epoch is dropped when no run is active or the run was
            // cancelled.
            if (_IsRunning == false || CancellationToken is not null && CancellationToken.IsCancellationRequested)
            {
                return;
            }

            EpochenAbschluss epoche = e.Value;

            //Wenn die Imu aktiv ist darf eine Epoche nur gemessen werden wenn die Imu auch kalibriert ist
            if (Antenne.ImuVerwenden)
            {
                // With IMU use on, an epoch outside the compensating state aborts the whole run
                // instead of being skipped.
                if (epoche.Imu.Status != EpochenImu.ImuStatusEnum.Kompensiere)
                {
                    Abbruch("Die Antenne muss neu kalibriert werden");
                    return;
                }

                // The absolute value is compared, so a tilt of -21 aborts as well.
                if (Math.Abs(epoche.Imu.TiltAngle) > 20)
                {
                    Abbruch("Messungen sind nur bis zu einem Winkel von 20° möglich");
                    return;
                }
            }
            #region "Virtuelle Referenzstation prüfen. Durch die Nähe zu den Berufskollegs (>7km), kann es sein,
            //dass die VRS geändert wird und somit die Koordinaten jeweils an der unterschiedlichen Referenzstation aufgenommen
            //werden."

            if (_LetztesMessergebnis.VRS != string.Empty && _LetztesMessergebnis.VRS != epoche.Genauigkeiten.VRS)
            {
                // The result's VRS starts empty, so the first epoch only records its station. A
                // later epoch with another station invalidates the run, and VRS then holds the
                // message text instead of a station.
                LetztesMessergebnis.IstGültig = false;
                LetztesMessergebnis.VRS = "Die verwendete virtuelle Referenzstation hat sich geändert. Bitte wiederholen Sie Ihre Messung";
                logger.Information("Die verwendete virtuelle Referenzstation hat sich geändert. Bitte wiederholen Sie Ihre Messung");
                // Stopp rather than Abbruch, so IstAbgebrochen stays false in this case.
                Stopp();
            }
            else
            {
                this.LetztesMessergebnis.VRS = epoche.Genauigkeiten.VRS;
                // Only epochs that passed every check are stored.
                lstGGA.Add(epoche);
                //Genug Epochen empfangen?
                if (lstGGA.Count >= Einstellung.AnzahlEpochen && !Nachmessung)
                {
                    // With re-measurement passes set, this await returns only after Nachmessen has
                    // finished; Stopp then ends the run.
                    await Auswerten();
                    Stopp();
                }
                RaisePropertyChanged(nameof(GemesseneEpochen));
            }

            #endregion "Virtuelle Referenzstation prüfen. Durch die Nähe zu den Berufskollegs (>7km), kann es sein,

            //Daten für die Übersicht erfassen
            if (epoche.Genauigkeiten.PDOP > LetztesMessergebnis.PDOP)
            {
                // Keeps the worst value seen: the largest DOP and accuracy figures, and below that
                // the smallest satellite count. This also runs for an epoch that changed the VRS
                // and stopped the run.
                LetztesMessergebnis.PDOP = epoche.Genauigkeiten.PDOP;
            }
            if (epoche.Genauigkeiten.VDOP > LetztesMessergebnis.VDOP)
            {
                LetztesMessergebnis.VDOP = epoche.Genauigkeiten.VDOP;
            }
            if (epoche.Genauigkeiten.HDOP > LetztesMessergebnis.HDOP)
            {
                LetztesMessergebnis.HDOP = epoche.Genauigkeiten.HDOP;
            }
            int sv = epoche.Genauigkeiten.SatsInUse;
            // The result starts SV at 99, so the first lower count replaces it; the SV == 0 test
            // lets any later count replace a stored 0.
            if (sv < LetztesMessergebnis.SV || LetztesMessergebnis.SV == 0)
            {
                LetztesMessergebnis.SV = sv;
            }
            if (epoche.Genauigkeiten.KQ2D > LetztesMessergebnis.KQ2D)
            {
                LetztesMessergebnis.KQ2D = epoche.Genauigkeiten.KQ2D;
            }
            if (epoche.Genauigkeiten.KQ3D > LetztesMessergebnis.KQ3D)
            {
                LetztesMessergebnis.KQ3D = epoche.Genauigkeiten.KQ3D;
            }
        }

        /// <summary>
        /// Startet die Epochenmessung nach der eingestellten Verzögerung und wartet bis sie beendet ist.
        /// </summary>
        public async Task<Messergebnis> StartenAsync()
        {
            logger.TraceStart();
            // Created anew per run so a cancellation from an earlier run does not stop this one.
            // The result is new too, so a cancel in the countdown does not mark the earlier run's.
            CancellationToken = new();
            _LetztesMessergebnis = new();
            logger.Debug("Messungsverzögerung {0}", Einstellung.Messungsverzögerung);

            if (Einstellung.Messungsverzögerung > 0)
            {
                for (int i = Einstellung.Messungsverzögerung; i > 0; i--)
                {
                    if (CancellationToken is not null && CancellationToken.IsCancellationRequested)
                    {
                        // Reached when Stopp or Abbruch is called during the countdown, which then
                        // stops within about one second.
                        return null;
                    }

                    // For a three-second delay this raises 3, 2 and 1, then 0 just before Start.
                    RaiseMessungsverzögerung(i);
                    await Task.Delay(1000);
                }
                RaiseMessungsverzögerung(0);
            }

            this.Start();
            // Polls every 500 ms on a pool thread until Stopp clears IsRunning, which is the only
            // way this method finishes after the countdown.
            await Task.Run(() =>
            {
                while (_IsRunning == true)
                {
                    Thread.Sleep(500);
                }
            });
            MessungAbgeschlossen();
            // Returns the result created in Start, also when it was aborted or marked invalid.
            return _LetztesMessergebnis;
        }

        #endregion Methoden
    }
}
