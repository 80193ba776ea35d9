/*
 * Runs a map tool for capturing line and area sketches. One lazily created instance adds itself to
 * the display's tool drawing list and subscribes to map taps. It builds a top bar with reset and
 * finish buttons, and a bottom grid with a measure button and point number, symbol code and remark
 * buttons, all bound to the next calculation step held as the bottom grid's BindingContext. While
 * the tool is visible, map taps and saved GNSS measurements add points to the current sketch, and
 * Zeichnen draws that sketch. Reset, StartAsync and closing the properties popup each replace the
 * sketch with a new empty one.
 */
using DevExpress.XamarinForms.CollectionView;
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Formeln;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Formular.Symbolcode;
using NorbeTiaLT.HilfsKlassen;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Klassen.Converter;
using static NorbeTiaLT.Klassen.Konstanten;
using NorbeTiaLT.KartenZeichnen.Objekte;
using NorbeTiaLT.Mathe;
using IXRITRA.Logging;
using Microsoft.VisualStudio.Threading;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Punkt = NorbeTia.Datenbank.Projekt.Punkt;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Linienerfassung
{
    public class GrafikBasisWerkzeugLinienErfassung : GrafikBasis, IDisposable, IAktivKartenWerkzeug, IWerkzeugImButtonAnzeigen
    {
        /// <summary>
        /// Holds the single instance; it stays null until Current is first read.
        /// </summary>
        private static GrafikBasisWerkzeugLinienErfassung _current;

        /// <summary>
        /// Creates the instance on the first read and returns that same object afterwards, so the
        /// constructor's registration and map-tap subscription happen once per instance.
        /// </summary>
        public static GrafikBasisWerkzeugLinienErfassung Current
        {
            get
            {
                if (_current == null)
                    _current = new GrafikBasisWerkzeugLinienErfassung();

                return _current;
            }
        }
        public string Bezeichnung => "Linien und Flächen";
        /// <summary>
        /// Stored as the bottom grid's BindingContext; the getter casts, so any other object there
        /// throws InvalidCastException, and while it is null the handlers that read Werte fail.
        /// </summary>
        public Berechnungsschritt NächsterBerechnungsschritt
        {
            get
            {
                return (Berechnungsschritt)BottomControl.BindingContext;
            }
            set
            {
                BottomControl.BindingContext = value;
            }
        }

        /// <summary>
        /// Same storage as NächsterBerechnungsschritt, but untyped, so setting it here skips the
        /// cast.
        /// </summary>
        public object BindingContext
        {
            get { return BottomControl.BindingContext; }
            set { BottomControl.BindingContext = value; }
        }
        public View TopControl { get; set; }

        private Serilog.ILogger _log = App.Log.ForContext<GrafikBasisWerkzeugLinienErfassung>();

        private readonly ControlPopupPunktnummerWählen ctrlPnrPopUp = new ControlPopupPunktnummerWählen(5, 5);

        public PopupSkizzenFläche ctrlSkizzenFlächenPopUp { get; } = new PopupSkizzenFläche();

        /// <summary>
        /// Replaced with a new object rather than cleared whenever a sketch is finished, reset or
        /// the tool starts; a sketch picked from the map becomes this reference directly.
        /// </summary>
        private GrafikBasisLinienSkizze AktuelleSkizze { get; set; } = new GrafikBasisLinienSkizze();
        /// <summary>
        /// Created here as a Grid before the constructor body runs, which relies on that by casting
        /// it to Grid for its layout.
        /// </summary>
        public View BottomControl { get; set; } = new Grid();

        private readonly GsMobileButton btnPunktnummer;
        private readonly GsMobileButton btnSY;
        private readonly GsMobileButton btnBemerkung;
        private readonly GsMobileButton btnReset;
        private readonly GsMobileButton btnSpeichern;

        public readonly GsMobileImageButtonMessungStart btnMessen;
        /// <summary>
        /// Remembers the last value given to Sichtbar so the setter can detect a change from hidden
        /// to visible.
        /// </summary>
        private bool _Sichtbar = false;

        private GrafikBasisWerkzeugLinienErfassung()
        {
            // Registers this tool in the display's drawing list; Dispose removes it again.
            Projektmanager.Instanz.GrafikAnzeige.WerkzeugZeichnungen.Add(this);

            ctrlSkizzenFlächenPopUp.Closed += CtrlSkizzenFlächenPopUp_Closed;
            btnReset = new GsMobileButton
            {
                Text = "Skizze reset",
                TextColor = Farben.TextFarbeHell,
                Icon = Icons.Löschen_Mülleimer.Hell
            };
            btnReset.Clicked += btnReset_Clicked;
            btnSpeichern = new GsMobileButton
            {
                Text = "fertigstellen",
                TextColor = Farben.TextFarbeHell,
                Icon = Icons.Plus.Hell
            };
            btnSpeichern.Clicked += BtnSpeichern_Clicked;
            // Two equal columns hold reset on the left and finish on the right; this grid becomes
            // TopControl.
            var Kopf = new Grid()
            {
                Margin = new Thickness(10, 5, 10, 0)
            };
            Kopf.ColumnDefinitions.Add(new ColumnDefinition());
            Kopf.ColumnDefinitions.Add(new ColumnDefinition());
            Kopf.RowDefinitions.Add(new RowDefinition() { });
            Kopf.Children.Add(btnReset, 0, 0);
            Kopf.Children.Add(btnSpeichern, 1, 0);
            TopControl = Kopf;

            btnPunktnummer = new GsMobileButton()
            {
                HeightRequest = Größen.KleinerButton,
                Padding = 0,
                Text="1000\nPNR",
                TextColor = Farben.TextFarbeHell,
            };
            // The buttons inherit the bottom grid's BindingContext, so this path resolves against
            // the next calculation step and the label follows Werte.P1 one way.
            btnPunktnummer.SetBinding(DevExpress.XamarinForms.Editors.SimpleButton.TextProperty, new Binding("Werte.P1", mode: BindingMode.OneWay, converter: new TextTextKonverterKartenMessung(), converterParameter: ""));

            btnSY = new GsMobileButton()
            {
                HorizontalOptions=LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Größen.KleinerButton,
                Padding = 0,
                Text = "4-Kanaldeckel\nSY",
                TextColor = Farben.TextFarbeHell,
            };
            // Shows the step's Werte.SY through SYKonverter; taps go to btnSy_Clicked, not through
            // the binding.
            btnSY.SetBinding(DevExpress.XamarinForms.Editors.SimpleButton.TextProperty, new Binding("Werte.SY", mode: BindingMode.OneWay, converter: new SYKonverter(), converterParameter: ""));



            btnBemerkung = new GsMobileButton()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Größen.KleinerButton,
                Padding = 0,
                Text = "<leer>\nBemerkung",
                TextColor = Farben.TextFarbeHell,
            };
            btnBemerkung.SetBinding(DevExpress.XamarinForms.Editors.SimpleButton.TextProperty, new Binding("Werte.BEM", mode: BindingMode.OneWay, converter: new TextTextKonverterKartenMessung(), converterParameter: ""));

            btnMessen = new GsMobileImageButtonMessungStart
            {
                CornerRadius = 38,
                Padding = 15,
                BackgroundColor = Farben.Rot,
            };
            btnMessen.Clicked += BtnMessen_Clicked;

            btnPunktnummer.Clicked += BtnPunktnummer_Clicked;
            btnSY.Clicked += btnSy_Clicked;
            btnBemerkung.Clicked += BtnBemerkung_Clicked;

            ((Grid)BottomControl).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            ((Grid)BottomControl).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8, GridUnitType.Star) });
            ((Grid)BottomControl).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });


            ((Grid)BottomControl).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            ((Grid)BottomControl).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            ((Grid)BottomControl).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            ((Grid)BottomControl).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            ((Grid)BottomControl).Children.Add(ctrlPnrPopUp);
            ((Grid)BottomControl).Children.Add(ctrlSkizzenFlächenPopUp);

            BottomControl.Margin = new Thickness(10, 5, 10, 0);
            // Setting the corner radius to half the height makes the button round and overrides
            // the radius of 38 set at creation.
            btnMessen.HeightRequest = Größen.GroßerButton;
            btnMessen.CornerRadius = Größen.GroßerButton / 2;
            ((Grid)BottomControl).Children.Add(btnMessen, 0, 0);
            // Row 0 is the measure button across all three columns; rows 1 to 3 each hold a label
            // and a button.
            Grid.SetColumnSpan(btnMessen, 3);
            ((Grid)BottomControl).Children.Add(new GsMobileLiteLabel("PNR", NamedSize.Medium), 0, 1);
            ((Grid)BottomControl).Children.Add(btnPunktnummer, 1, 1);
            Grid.SetColumnSpan(btnPunktnummer, 2);
            ((Grid)BottomControl).Children.Add(new GsMobileLiteLabel("SY", NamedSize.Medium), 0, 2);
            ((Grid)BottomControl).Children.Add(btnSY, 1, 2);
            Grid.SetColumnSpan(btnSY, 2);
            ((Grid)BottomControl).Children.Add(new GsMobileLiteLabel("BEM", NamedSize.Medium), 0, 3);
            ((Grid)BottomControl).Children.Add(btnBemerkung, 1, 3);
            Grid.SetColumnSpan(btnBemerkung, 2);
            // Map taps reach Current_KarteGeklickt on every tap, and that handler ignores them
            // while the tool is hidden.
            GsTouchCanvasView.Current.KarteGeklickt += Current_KarteGeklickt;

            // Hides both bars; because the value is false, the title and redraw branch in the
            // setter is skipped.
            Sichtbar = false;
        }

        /// <summary>
        /// Finishing saves nothing here; it opens the properties popup for the current sketch, and
        /// that popup's Closed handler starts the next sketch.
        /// </summary>
        private async void BtnSpeichern_Clicked(object sender, System.EventArgs e)
        {
            SkizzenEigenschaftenZeigen();
            GsTouchCanvasView.Current.InvalidateSurface();
        }

        /// <summary>
        /// After the popup closes, a fresh empty sketch is started and the surface redrawn so the
        /// finished outline no longer shows in the tool overlay.
        /// </summary>
        private void CtrlSkizzenFlächenPopUp_Closed(object sender, System.EventArgs e)
        {

            AktuelleSkizze = new GrafikBasisLinienSkizze();

            GsTouchCanvasView.Current.InvalidateSurface();
        }

        /// <summary>
        /// Drops all points of the current sketch by replacing it, then redraws.
        /// </summary>
        private async void btnReset_Clicked(object sender, System.EventArgs e)
        {
            AktuelleSkizze = new GrafikBasisLinienSkizze();
            GsTouchCanvasView.Current.InvalidateSurface();
        }

        /// <summary>
        /// The popup edits the current sketch object through its BindingContext.
        /// </summary>
        private void SkizzenEigenschaftenZeigen()
        {
            ctrlSkizzenFlächenPopUp.BindingContext = AktuelleSkizze;
            ctrlSkizzenFlächenPopUp.Show();
        }

        /// <summary>
        /// Shows this tool on the map form and starts an empty sketch; nothing is awaited and the
        /// result is always true.
        /// </summary>
        public async Task<bool> StartAsync()
        {
            FormularKarte.Current.WerkzeugZeigen(GetType());
            AktuelleSkizze = new GrafikBasisLinienSkizze();
            return true;
        }

        /// <summary>
        /// The dialog runs on the JoinableTaskFactory so the handler returns at once. Ergebnis and
        /// Manuell store the chosen text only when it differs, Leeren stores an empty string, and
        /// any other action leaves BEM unchanged.
        /// </summary>
        private void BtnBemerkung_Clicked(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () => {
                _log.TraceStart();
                DialogResult<string> erg = await Projektmanager.BemerkungWählen.StartAsync(NächsterBerechnungsschritt.Werte.BEM);
                switch (erg.Aktion)
                {
                    case eDialogAction.Ergebnis:
                    case eDialogAction.Manuell:
                        if (NächsterBerechnungsschritt.Werte.BEM != erg.Value)
                            NächsterBerechnungsschritt.Werte.BEM = erg.Value;
                        break;
                    case eDialogAction.Leeren:
                        NächsterBerechnungsschritt.Werte.BEM = string.Empty; ;
                        break;
                    default:
                        break;
                }
                _log.Debug("Bemerkung: " + NächsterBerechnungsschritt.Werte.BEM);
                _log.TraceStop();
            });



        }
        /// <summary>
        /// Shows or hides both bars together; this flag also decides whether map taps are handled.
        /// </summary>
        public bool Sichtbar
        {
            get
            {
                return _Sichtbar;
            }
            set
            {
                _log.TraceStart();
                BottomControl.IsVisible = value;
                TopControl.IsVisible = value;
                // Title and redraw happen only on a change from hidden to visible; setting true
                // twice redraws once, and hiding does not redraw.
                if (value && value != _Sichtbar)
                {
                    FormularKarte.Current.Title = "Linienerfassung";
                    GsTouchCanvasView.Current.InvalidateSurface();
                }
                else
                {
                }
                _Sichtbar = value;
            }
        }

        /// <summary>
        /// Only acts while the tool is visible; the lookups are awaited, so the sketch changes
        /// after the tap event has returned.
        /// </summary>
        private async void Current_KarteGeklickt(object sender, SKPoint e)
        {
            if (Sichtbar)
            {
                _log.TraceStart();
                // Only while the current sketch has no Segemente does a tap first look for a
                // stored sketch nearby. If one is found, the first hit becomes the current sketch
                // and its popup opens. Otherwise the nearest point is added. Once Segemente exist,
                // taps only add points.
                if (!AktuelleSkizze.Segemente.Any())
                {
                    List<GrafikBasisLinienSkizze> erg = Projektmanager.Instanz.GrafikAnzeige.FindeSkizzeInDerNähevon(e);
                    if (erg != null && erg.Any())
                    {
                        AktuelleSkizze = erg[0];
                        SkizzenEigenschaftenZeigen();
                    }
                    else
                    {
                        GrafikPunkt Punkt = await GrafikAnzeige.FindePunktInDerNähevonKartenPunktAsync(e);
                        if (Punkt != null)
                        {
                            SkizzePunktHinzu(Punkt.DatenbankPunkt);
                        }
                    }
                }
                else
                {
                    GrafikPunkt Punkt = await GrafikAnzeige.FindePunktInDerNähevonKartenPunktAsync(e);
                    if (Punkt != null)
                    {
                        SkizzePunktHinzu(Punkt.DatenbankPunkt);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by map taps and measurements: appends the database point and redraws so the new
        /// line shows at once.
        /// </summary>
        private void SkizzePunktHinzu(Punkt Punkt)
        {
            AktuelleSkizze.AddLinienPunkt(Punkt);
            GsTouchCanvasView.Current.InvalidateSurface();
        }

        /// <summary>
        /// Runs the symbol code picker off the event; the step's SY is overwritten and logged only
        /// when the picked code differs.
        /// </summary>
        private void btnSy_Clicked(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                _log.TraceStart();

                string sy = await Formular.Symbolcode.formularSymbolcodeAuswahl.StartAsync();
                if (sy != NächsterBerechnungsschritt.Werte.SY)
                {
                    NächsterBerechnungsschritt.Werte.SY = sy;
                    _log.Debug("Symbolcode: " + NächsterBerechnungsschritt.Werte.SY);
                }
                _log.TraceStop();
            });
        }

        /// <summary>
        /// The top-left corner of the visible map is converted to ETRS and only logged; those
        /// values are not used further.
        /// </summary>
        private async void BtnPunktnummer_Clicked(object sender, EventArgs e)
        {

            SKRect box = GsTouchCanvasView.Current.GetBoundryBox();
            SKPoint ol = new SKPoint(box.Left, box.Top);
            _log.Debug("Oben Links - _WMS_Karte: {Point}", ol);
            Mathe.Punkt OBL_Etrs = GrafikAnzeige.GetEtrsKoordinate(ol);
            _log.Debug("Oben Links - ETRS X: {Point}", OBL_Etrs.X);
            _log.Debug("Oben Links - ETRS Y: {Point}", OBL_Etrs.Y);

            // Only an Ergebnis result takes the point number and object type and marks the step
            // Dirty; any other action leaves the step untouched.
            DialogResult<Punktnummer> erg = await ctrlPnrPopUp.ShowAsync(NächsterBerechnungsschritt);
            if (erg.Aktion == eDialogAction.Ergebnis)
            {
                NächsterBerechnungsschritt.Werte.P1 = erg.Value.Pnr;
                NächsterBerechnungsschritt.Werte.OA = erg.Value.ObjektArt;
                NächsterBerechnungsschritt.Dirty = true;
                _log.Debug("P1: {nr}", NächsterBerechnungsschritt.Werte.P1);
            }
        }

        /// <summary>
        /// Measuring needs a connected GNSS antenna; without one the user sees an alert and the map
        /// form is closed.
        /// </summary>
        private void BtnMessen_Clicked(object sender, EventArgs e)
        {


            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                if (App.Instance.GNSSAntenne != null)
                {
                    Projektmanager.MessungStartenErgebnis erg = await Projektmanager.Instanz.MessungStartenAsync(NächsterBerechnungsschritt);
                    if (erg.Gespeichert)
                    {
                        // The point is read from the active project by the P1 of the step returned
                        // by the measurement, then appended to the sketch.
                        Punkt punkt = await Projektmanager.Instanz.AktivesProjekt.Punkte.GetAsync(erg.Berechnungsschritt.Werte.P1);
                        SkizzePunktHinzu(punkt);
                    }
                }
                else
                {
                    await FormularKarte.Current.DisplayAlert(string.Empty, "Sie sind mit keiner GNSS Antenne verbunden. Messen nicht möglich.", Texte.AllgemeinOK);
                    FormularKarte.Current.Close();
                }
            });

        }

        /// <summary>
        /// Draws the sketch only while the bottom bar is visible, which the Sichtbar setter
        /// controls.
        /// </summary>
        public override void Zeichnen(SKCanvas Zeichenfläche)
        {
            if (BottomControl.IsVisible)
            {
                AktuelleSkizze.Zeichnen_Intern(Zeichenfläche, true);
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Undoes the registration made in the constructor.
        /// </summary>
        public void Dispose()
        {
            Projektmanager.Instanz.GrafikAnzeige.WerkzeugZeichnungen.Remove(this);
        }
        #endregion
    }



}
