/*
 * Computes a target point by intersecting two circles, each centred on a GNSS-measured point with
 * a laser-measured distance as its radius, and publishes the outcome through the bindable Ergebnis
 * property. Measuring a point or a distance stores it in a property whose change notification runs
 * NeuBerechnen. A change of the global rangefinder offset also runs NeuBerechnen. NeuBerechnen
 * only intersects once both points are defined and both distances are positive; otherwise it
 * stores an incomplete-measurement result. Measuring a point resets its distance to zero, so each
 * point has to be measured before its distance.
 */
using NorbeTia.Formeln;
using Formeln = NorbeTia.Formeln.Formeln;
using NorbeTia.Treiber.Messverfahren;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.LeicaDisto;
using NorbeTiaLT.Mathe;
using IXRITRA.Funktionen.MVVM;
using IXRITRA.Logging;
using Serilog;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Bogenschnitt
{
    public class BogenschnittBerechnung : gsBindableBase
    {
        private ILogger _log = SerilogExtension.Logger.ForContext<BogenschnittBerechnung>();
        /// <summary>
        /// Starts in the same incomplete state that NeuBerechnen produces when inputs are missing,
        /// so Ergebnis is not null before the first recalculation.
        /// </summary>
        private BogenschnittErgebnis _ergebnis = new BogenschnittErgebnis() { Meldung = "Messung nicht vollständig", WarnungFehler = true };

        // Für Anzeige
        public Messergebnis Messergebnis { get; private set; }

        private double _objektDurchmesser = 0;

        public Punkt _punkt1 = new Punkt();
        public Punkt Punkt1
        {
            get
            {
                return this._punkt1;
            }
            set
            {
                this.SetProperty<Punkt>(ref this._punkt1, value, nameof(this.Punkt1));
            }
        }

        public Punkt _punkt2 = new Punkt();
        public Punkt Punkt2
        {
            get => _punkt2;
            set => this.SetProperty<Punkt>(ref this._punkt2, value, nameof(this.Punkt2));
        }
 
        public DistoStreckenMessung _streckenmessung1 = new DistoStreckenMessung();
        public DistoStreckenMessung StreckenMessung1
        {
            get => _streckenmessung1;
            set => this.SetProperty(ref this._streckenmessung1, value, nameof(this.StreckenMessung1));
        }
        
        public DistoStreckenMessung _streckenmessung2 = new DistoStreckenMessung();
        public DistoStreckenMessung StreckenMessung2
        {
            get => _streckenmessung2;
            set => this.SetProperty<DistoStreckenMessung>(ref this._streckenmessung2, value, nameof(this.StreckenMessung2));
        }

        private double _strecke1 = 0;
        public double Strecke1
        {
            get => _strecke1;
            set => this.SetProperty<double>(ref this._strecke1, value, nameof(this.Strecke1));
        }

        private double _strecke2 = 0;
        public double Strecke2
        {
            get => _strecke2;
            set => this.SetProperty<double>(ref this._strecke2, value, nameof(this.Strecke2));
        }

        /// <summary>
        /// Half of this value is added to both radii before intersecting; setting it triggers a
        /// recalculation through the PropertyChanged handler.
        /// </summary>
        public double ObjektDurchmesser
        {
            get => _objektDurchmesser;
            set => this.SetProperty<double>(ref this._objektDurchmesser, value, nameof(this.ObjektDurchmesser));
        }

        /// <summary>
        /// Read-only and replaced as a whole by NeuBerechnen; it becomes null if the intersection
        /// calculation threw.
        /// </summary>
        public BogenschnittErgebnis Ergebnis
        {
            get => _ergebnis;
        }
        public BogenschnittBerechnung()
        {
            // Every property change raised on this object, including the point and distance
            // setters, feeds back into NeuBerechnen through this handler.
            this.PropertyChanged += BogenschnittBerechnung_PropertyChanged;
            // Subscribes to the shared project-wide rangefinder settings so that an offset change
            // recomputes the result with the new radii.
            Projektmanager.Instanz.Einstellung.Globalparameter.LaserDistanzer.PropertyChanged += LaserDistanzer_PropertyChanged;
        }

        private void LaserDistanzer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(Projektmanager.Instanz.Einstellung.Globalparameter.LaserDistanzer.Offset))
            {
                NeuBerechnen();
            }
        }

        private void BogenschnittBerechnung_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // NeuBerechnen raises PropertyChanged for Ergebnis itself, so without this early
                // return each recalculation would start another one endlessly.
                if(e.PropertyName == nameof(this.Ergebnis))
                {
                    return;
                }
                NeuBerechnen();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private void NeuBerechnen()
        {
            try
            {
                _log.TraceStart();

                // A zero distance is what the point-measuring methods leave behind, so a freshly
                // measured point without a new distance lands in the else branch.
                if (Punkt1.IstDefiniert() && Punkt2.IstDefiniert() && Strecke1 > 0 && Strecke2 > 0)
                {
                    _ergebnis = BerechneBogenschlagZielKoordinate();
                }
                else
                {
                    _ergebnis = new BogenschnittErgebnis() { Meldung = "Messung nicht vollständig", WarnungFehler = true };
                }

                // Raised explicitly because the field is assigned directly rather than through
                // SetProperty.
                RaisePropertyChanged(nameof(Ergebnis));
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        public async Task<bool> Strecke1MessenAsync()
        {
            _log.TraceStart();
            if (await StreckeMessenAsync(StreckenMessung1))
            {
                // Update changed the existing measurement object instead of replacing it, so the
                // setter isn't run and bindings are told explicitly; this notification also runs
                // NeuBerechnen once through the handler.
                RaisePropertyChanged(nameof(this.StreckenMessung1));
                // Using the averaged distance as radius makes the setter recalculate with the new
                // value.
                Strecke1 = StreckenMessung1.GemittelteStrecke;
                return true;
            }
            return false;
        }
        public async Task<bool> Strecke2MessenAsync()
        {
            _log.TraceStart();
            if (await StreckeMessenAsync(StreckenMessung2))
            {
                RaisePropertyChanged(nameof(this.StreckenMessung2));
                Strecke2 = StreckenMessung2.GemittelteStrecke;
                return true;
            }
            return false;
        }
        private async Task<bool> StreckeMessenAsync(DistoStreckenMessung messung)
        {
            _log.TraceStart();
            PopupDistoMessung ctrlPopupDistoMessung = new PopupDistoMessung();
            // The dialog works on what Kopie returns; the passed measurement is only changed
            // through Update after the dialog reports true.
            ctrlPopupDistoMessung.BindingContext = messung.Kopie();
            bool dialogResult = await ctrlPopupDistoMessung.ShowDialog(FormularKarte.Current, true);
            _log.Debug("dialogResult {0}", dialogResult);
            if (dialogResult)
            {
                messung.Update(ctrlPopupDistoMessung.DistoEinzelMessungModel);
                return true;
            }
            return false;
        }
        public async Task<bool> Punkt1MessenAsync()
        {
            _log.TraceStart();
            Messergebnis messergebnis = await Klassen.Funktionen.GNSSMessungStartenAsync(FormularKarte.Current);
            // A result counts only if it exists, is valid and wasn't cancelled; otherwise the
            // stored point and distance stay as they were.
            if(messergebnis != null && messergebnis.IstGültig && !messergebnis.IstAbgebrochen)
            {
                // Only the first point's measurement result is kept for display; Punkt2MessenAsync
                // doesn't set Messergebnis.
                Messergebnis = messergebnis;
                _log.Verbose("Punkt1MessenAsync->GetPunkt");
                Punkt1 = messergebnis.GemesseneKoordinate.GetPunkt();
                // The previous distance was measured from the old centre, so it is cleared and
                // Strecke1 set to zero, which leaves the result incomplete until a new distance is
                // measured.
                StreckenMessung1.Clear();
                Strecke1 = 0;
                _log.Debug("Punkt1: {0}", Punkt1);

                return true;
            }
            Messergebnis = null;
            return false;
        }
        public async Task<bool> Punkt2MessenAsync()
        {
            _log.TraceStart();
            Messergebnis messergebnis = await Klassen.Funktionen.GNSSMessungStartenAsync(FormularKarte.Current);
            if (messergebnis != null && messergebnis.IstGültig && !messergebnis.IstAbgebrochen)
            {
                // Same reset as for the first point: the second distance is cleared and zeroed
                // after a new Punkt2.
                Punkt2 = messergebnis.GemesseneKoordinate.GetPunkt();
                _log.Verbose("Strecke2 leeren");
                StreckenMessung2.Clear();

                Strecke2 = 0;
                _log.Debug("Punkt2: {0}", Punkt2);

                return true;
            }
            return false;
        }

        private BogenschnittErgebnis BerechneBogenschlagZielKoordinate()
        {
            try
            {
                _log.TraceStart();
                // Both radii are changed by the same amount: half the object diameter plus the
                // signed rangefinder offset. For example, a 0.30 diameter and a -0.05 offset add
                // 0.15 - 0.05 = 0.10 to each measured distance. A negative offset therefore
                // shortens the radii, while a positive one lengthens them.
                double dOffset = ObjektDurchmesser / 2.0;
                dOffset += Projektmanager.Instanz.Einstellung.Globalparameter.LaserDistanzer.Offset;
                // Circle 1 is centred on Punkt1 with radius Strecke1 plus the offset, circle 2
                // likewise on Punkt2; Init is called before Rechnen, and Status afterwards selects
                // the outcome.
                Formeln.KreisBogenschnitt kb = new Formeln.KreisBogenschnitt();
                kb.MP1 = Punkt1.GetOrtho();
                kb.R1 = Strecke1 + dOffset;
                kb.MP2 = Punkt2.GetOrtho();
                kb.R2 = Strecke2 + dOffset;
                kb.Init();
                kb.Rechnen();
                BogenschnittErgebnis ergebnis = new BogenschnittErgebnis();
                switch (kb.Status)
                {
                    // Ok and UnregelE both yield an intersection angle, which is converted and
                    // checked against the band 100 ± 20, inclusive at both ends.
                    case Formeln.KreisBogenschnitt.InitCodes.Ok:
                    case Formeln.KreisBogenschnitt.InitCodes.UnregelE:
                        double dGon = Helfer.Bogenmaß_zu_Gradmaß(kb.SchnittWinkel);
                        // N0 rounds for display only; the check below uses the unrounded value, so
                        // 120.4 is shown as 120 Gon yet still rejected.
                        ergebnis.Meldung = dGon.ToString("N0") + " Gon";
                        int toleranz = 20;
                        int gMin = 100 - toleranz;
                        int gMax = 100 + toleranz;
                        if (dGon < 100 - toleranz || dGon > 100 + toleranz)
                        {
                            // Outside the band only the warning text is set and ZielPunkt keeps
                            // its default; for example 125 gives 125 Gon [außerhalb Toleranz (80 -
                            // 120 Gon)].
                            ergebnis.WarnungFehler = true;
                            ergebnis.Meldung += $" [außerhalb Toleranz ({gMin} - {gMax} Gon)]";
                        }
                        else
                        {
                            // The circle intersection supplies the position, and its height is the
                            // mean of both centres: Z values of 10.0 and 12.0 give 11.0.
                            kb.Werte.Z = (Punkt1.Z + Punkt2.Z) / 2.0; // durchschnitt Z
                            ergebnis.ZielPunkt = new Punkt(kb.Werte);
                        }
                        break;

                    case Formeln.KreisBogenschnitt.InitCodes.P1P2Ident: // Punkt 1 und Punkt 2 identisch
                        ergebnis.WarnungFehler = true;
                        ergebnis.Meldung = "P1/P2 identisch!";
                        break;
                    case Formeln.KreisBogenschnitt.InitCodes.RinnenNORadSummeZuKlein: // Kreise schneiden sich nicht
                        ergebnis.WarnungFehler = true;
                        ergebnis.Meldung = "kein Schnitt möglich!";
                        break;
                    case Formeln.KreisBogenschnitt.InitCodes.RaderSchneidetP1:
                        ergebnis.WarnungFehler = true;
                        ergebnis.Meldung = "nur ein Schnittpunkt!";
                        break;
                    case Formeln.KreisBogenschnitt.InitCodes.RaderSchneidetP2:
                        ergebnis.WarnungFehler = true;
                        ergebnis.Meldung = "schleifender Schnitt!";
                        break;
                    // Any other status returns a result with no warning, an empty message and a
                    // default ZielPunkt.
                    default:
                        break;
                }
                _log.Debug("Ergebnis {@ergebnis}", ergebnis);
                return ergebnis;


            }
            catch (Exception ex)
            {
                _log.Error(ex);
                // Returning null makes NeuBerechnen store null in Ergebnis, so consumers of
                // Ergebnis have to handle null.
                return null;
            }
        }
    }

    /// <summary>
    /// Carries one calculation outcome: WarnungFehler marks a failure or an out-of-tolerance angle,
    /// Meldung holds the text shown, and ZielPunkt holds the target only when the angle was
    /// accepted.
    /// </summary>
    public class BogenschnittErgebnis
    {
        public bool WarnungFehler { get; set; }=false;
        public string Meldung { get; set; } = string.Empty;
        public Punkt ZielPunkt { get; set; } = new Punkt();
    }
}
