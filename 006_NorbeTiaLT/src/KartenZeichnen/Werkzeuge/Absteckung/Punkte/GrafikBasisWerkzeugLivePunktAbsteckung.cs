/*
 * Runs the map tool for live staking out of one stored point. The constructor builds a top status
 * stack and a bottom grid, registers the instance in the display's tool drawing list and makes it
 * the static Current. While the tool is visible, a map click picks the nearest stored point as the
 * target, and Zeichnen draws a dashed line from the current GPS position to that target. The
 * measure button turns the target number and the symbol code and remark button texts into the next
 * measurement step and starts the measurement. Sichtbar starts and stops the top stack together
 * with showing and hiding both controls.
 */
using System;
using System.Collections.Generic;
using DevExpress.XamarinForms.Editors;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Formular.Symbolcode;
using NorbeTiaLT.HilfsKlassen;
using NorbeTiaLT.KartenZeichnen.Objekte;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Klassen.Converter;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.Logging;
using SkiaSharp;
using Serilog;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Absteckung.Punkte
{
    /// <summary>
    /// The display calls the Zeichnen override of the GrafikBasis base for each entry in its tool
    /// drawing list.
    /// </summary>
    public class GrafikBasisWerkzeugLivePunktAbsteckung : GrafikBasis, IDisposable, IAktivKartenWerkzeug
    {
        private ILogger _log = App.Log.ForContext<GrafikBasisWerkzeugLivePunktAbsteckung>();
        public View TopControl { get; set; }
        /// <summary>
        /// The object is created inline as a Grid, and the constructor and other members cast it
        /// back to Grid, so assigning any other View type would break those casts.
        /// </summary>
        public View BottomControl { get; set; } = new Grid();
        private bool _Sichtbar = false;
        public GsMobileImageButtonMessungStart btnMessen;
        private GsMobileButton btnPunktnummer;
        private GsMobileButton btnSymbolcode;
        private GsMobileButton btnBemerkung;
        private NorbeTia.Datenbank.Projekt.Punkt _Punkt;
        /// <summary>
        /// Each constructor call overwrites this, so Current is the most recently built instance.
        /// </summary>
        public static GrafikBasisWerkzeugLivePunktAbsteckung Current { get; set; }
        public object BindingContext { get; set; }

        public GrafikBasisWerkzeugLivePunktAbsteckung() : base()
        {
            Current = this;
            // Dispose takes the instance out of this list again.
            Projektmanager.Instanz.GrafikAnzeige.WerkzeugZeichnungen.Add(this);

            TopControl = new StackLivePunktAbsteckung();
            // The grid has three star columns in the ratio 3:8:2 and four auto rows. Of 13 star
            // units, an inner width of 260 gives columns of 60, 160 and 40. Row 0 holds the
            // measure button across all columns, and rows 1 to 3 hold a label in column 0 and a
            // button across columns 1 and 2.
            BottomControl.Margin = new Thickness(10, 5, 10, 0);
            (BottomControl as Grid).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            (BottomControl as Grid).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8, GridUnitType.Star) });
            (BottomControl as Grid).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });

            (BottomControl as Grid).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            (BottomControl as Grid).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            (BottomControl as Grid).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            (BottomControl as Grid).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            btnMessen = new GsMobileImageButtonMessungStart()
            {
                HeightRequest = Größen.GroßerButton,
                CornerRadius = Größen.GroßerButton / 2,
                Padding = 15,
                BackgroundColor = Farben.Rot
            };

            btnMessen.Clicked += BtnMessen_Clicked;

            (BottomControl as Grid).Children.Add(btnMessen, 0, 0);
            Grid.SetColumnSpan(btnMessen, 3);

            // The placeholder text lasts only until the Punkt setter writes the point number. This
            // button has no click handler and no binding.
            btnPunktnummer = new GsMobileButton()
            {
                HeightRequest = Größen.KleinerButton,
                Padding = 0,
                Text = "1000\nPNR",
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
            };

            btnSymbolcode = new GsMobileButton()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Größen.KleinerButton,
                Padding = 0,
                Text = "4-Kanaldeckel\nSY",
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell
            };
            // The text follows Werte.SY of the button's binding context one way, through
            // SYKonverter.
            btnSymbolcode.SetBinding(GsMobileButton.TextProperty, new Binding("Werte.SY", BindingMode.OneWay, new SYKonverter(), ""));

            btnBemerkung = new GsMobileButton()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Größen.KleinerButton,
                Padding = 0,
                Text = "<leer>\nBemerkung",
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell
            };
            btnBemerkung.SetBinding(GsMobileButton.TextProperty, new Binding("Werte.BEM", BindingMode.OneWay, new TextTextKonverterKartenMessung(), ""));

            (BottomControl as Grid).Children.Add(new GsMobileLiteLabel("PNR"), 0, 1);
            (BottomControl as Grid).Children.Add(btnPunktnummer, 1, 1);
            Grid.SetColumnSpan(btnPunktnummer, 2);

            (BottomControl as Grid).Children.Add(new GsMobileLiteLabel("SY"), 0, 2);
            (BottomControl as Grid).Children.Add(btnSymbolcode, 1, 2);
            Grid.SetColumnSpan(btnSymbolcode, 2);

            (BottomControl as Grid).Children.Add(new GsMobileLiteLabel("BEM"), 0, 3);
            (BottomControl as Grid).Children.Add(btnBemerkung, 1, 3);
            Grid.SetColumnSpan(btnBemerkung, 2);

            btnSymbolcode.Clicked += BtnSY_Clicked;
            btnBemerkung.Clicked += BtnBemerkung_Clicked;
            // Map clicks arrive at all times, and the handler drops them while the tool is hidden.
            GsTouchCanvasView.Current.KarteGeklickt += Current_KarteGeklickt;
            // Hiding during construction calls Stop on the top stack, because no target point
            // exists yet.
            Sichtbar = false;
        }

        /// <summary>
        /// The code picker runs detached on the JoinableTaskFactory. A null result leaves
        /// everything unchanged. The remark is cleared only when the code actually changed and the
        /// local setting asks for it.
        /// </summary>
        private void BtnSY_Clicked(object sender, EventArgs e)
        {
            Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                _log.TraceStart(nameof(BtnSY_Clicked));
                string sy = await formularSymbolcodeAuswahl.StartAsync();
                if (sy != null)
                {
                    if (btnSymbolcode.Text != sy)
                    {
                        btnSymbolcode.Text = sy;
                        _log.Debug("Symbolcode: " + btnSymbolcode.Text);
                        if (Projektmanager.Instanz.Einstellung.LokaleEinstellungen.BemerkungNachSyWechselLeeren == true)
                        {
                            btnBemerkung.Text = string.Empty;
                            _log.Debug("Bemerkung durch Option 'BemerkungNachSyWechselLeeren' geleert ");
                        }
                    }
                }
                _log.TraceStop(nameof(BtnSY_Clicked));
            });
        }
        private void BtnBemerkung_Clicked(object sender, EventArgs e)
        {
            Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                _log.TraceStart(nameof(BtnBemerkung_Clicked));
                // The dialog opens with the current remark text as its starting value.
                DialogResult<string> erg = await Projektmanager.BemerkungWählen.StartAsync(btnBemerkung.Text);
                switch (erg.Aktion)
                {
                    // Ergebnis and Manuell both adopt the dialog value, and Leeren clears the
                    // text. Any other action leaves the remark unchanged, but it is still logged.
                    case eDialogAction.Ergebnis:
                    case eDialogAction.Manuell:
                        if (btnBemerkung.Text != erg.Value) btnBemerkung.Text = erg.Value;
                        break;

                    case eDialogAction.Leeren:
                        btnBemerkung.Text = string.Empty;
                        break;
                }
                _log.Debug("Bemerkung: " + btnBemerkung.Text);
                _log.TraceStop(nameof(BtnBemerkung_Clicked));
            });
        }

        /// <summary>
        /// A target must already be set, because Punkt.PNR is read first. The symbol code and
        /// remark are taken from the button texts exactly as they are displayed.
        /// </summary>
        private async void BtnMessen_Clicked(object sender, EventArgs e)
        {
            await Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                string PNR = Punkt.PNR;
                string sy = btnSymbolcode.Text;
                string bem = btnBemerkung.Text;

                NorbeTia.Datenbank.Projekt.Berechnungsschritt Schritt = await Projektmanager.Instanz.GetNächsterBerechnungsschrittAsync(NorbeTia.Datenbank.Projekt.Typdefinitionen_BS.Messung, string.Empty, sy, bem, PNR);
                // P1 is written explicitly after the step is created, so the target number ends up
                // in P1.
                Schritt.Werte.P1 = PNR;
                await Projektmanager.Instanz.MessungStartenAsync(Schritt);
            });
        }

        public NorbeTia.Datenbank.Projekt.Punkt Punkt
        {
            get { return _Punkt; }
            // The setter writes the button texts, clears the remark, stores the point and restarts
            // the top stack with it. It reads value.PNR first, so a null value throws before any
            // state changes. The restart happens even while the tool is hidden.
            set
            {
                btnPunktnummer.Text = value.PNR;
                btnBemerkung.Text = "";
                btnSymbolcode.Text = value.SY;
                _Punkt = value;
                (TopControl as StackLivePunktAbsteckung).Start(Punkt);
            }
        }

        public bool Sichtbar
        {
            get { return _Sichtbar; }
            // Showing sets the page title, starts the top stack with the current target and
            // invalidates the canvas so that Zeichnen redraws the line. Hiding only stops the
            // stack.
            set
            {
                _log.TraceStart(nameof(Sichtbar));
                BottomControl.IsVisible = value;
                TopControl.IsVisible = value;

                if (value == true)
                {
                    FormularKarte.Current.Title = "Absteckung";
                    (TopControl as StackLivePunktAbsteckung).Start(Punkt);
                    GsTouchCanvasView.Current.InvalidateSurface();
                }
                else
                {
                    (TopControl as StackLivePunktAbsteckung).Stop();
                 }
                // The field is updated last, so the getter still returns the old state while Start
                // or Stop is running.
                _Sichtbar = value;
            }
        }

        /// <summary>
        /// The nearest graphic point to the clicked map coordinate becomes the target through the
        /// Punkt setter. When no point is found, the current target stays.
        /// </summary>
        private async void Current_KarteGeklickt(object sender, SKPoint e)
        {
            if (Sichtbar == true)
            {
                _log.TraceStart(nameof(Current_KarteGeklickt));
                GrafikPunkt gp = await GrafikAnzeige.FindePunktInDerNähevonKartenPunktAsync(e, nameof(Current_KarteGeklickt));
                if (gp != null)
                {
                    Punkt = gp.DatenbankPunkt;
                }
            }
        }

        /// <summary>
        /// The only work here is removing the instance from the tool drawing list, guarded against
        /// a null list.
        /// </summary>
        public void Dispose()
        {
            if (Projektmanager.Instanz.GrafikAnzeige.WerkzeugZeichnungen != null) Projektmanager.Instanz.GrafikAnzeige.WerkzeugZeichnungen.Remove(this);
        }

        /// <summary>
        /// Drawing only happens while the tool is visible and needs a target, since its graphic
        /// coordinate is read.
        /// </summary>
        public override void Zeichnen(SKCanvas Zeichenfläche)
        {
            if (Sichtbar == true)
            {
                _log.TraceStart(nameof(Zeichnen));
                SKPoint Ziel = Punkt.GetGrafikKoordinate();
                GrafikAktuelleGPSPosition dPoi = Klassen.Projektmanager.Instanz.GrafikAnzeige.AktuellePosition;

                _log.Debug("zeichne Luft-Linie von {0} nach {1}", dPoi.Schwerpunkt, Ziel);
                SKPath sk = new SKPath();
                SKPoint posError = new SKPoint();
                // The path always starts at whichever endpoint has the smaller X. With a position
                // at X 120 and a target at X 80, it runs from 80 to 120.
                if (dPoi.Schwerpunkt.X > Ziel.X)
                {
                    sk.MoveTo(Ziel);
                    sk.LineTo(dPoi.Schwerpunkt);
                    posError = new SKPoint(0, -1);
                }
                else
                {
                    posError = new SKPoint(0, -1);
                    sk.MoveTo(dPoi.Schwerpunkt);
                    sk.LineTo(Ziel);
                }

                Zeichenfläche.DrawPath(sk, ZeichenStifte.LinieGestricheltEigenePositionZumZiel);

            }
        }

    }
}
