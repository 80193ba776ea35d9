/*
 * Map tool that takes two GNSS-measured points, P1 and P2, each with a distance, plus an optional
 * object diameter. It draws circles with those distances as radii around the points, marks the
 * calculation's target point on the canvas, and can save that point into the current calculation
 * step. The single instance is created lazily through Current. Its constructor registers it for
 * drawing and builds the hidden bottom panel. StartAsync must run before any button is used,
 * because it creates the BogenschnittBerechnung that every handler reads, subscribes to its
 * PropertyChanged and sets the binding contexts. Each property change then refreshes the panel
 * through FormularAktualisieren and triggers a canvas redraw, which calls Zeichnen.
 */
using DevExpress.XamarinForms.CollectionView;
using NorbeTiaLT.Controls;
using NorbeTiaLT.KartenZeichnen.Objekte;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.PunktMessen;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using NorbeTiaLT.Mathe;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;
using Grid = Xamarin.Forms.Grid;
using View = Xamarin.Forms.View;
using Binding = Xamarin.Forms.Binding;
using Placemark = Xamarin.Essentials.Placemark;
using NorbeTia.Treiber.Messverfahren;
using static NorbeTia.Treiber.NMEA.EpochenAbschluss;
using Serilog;
using IXRITRA.Logging;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Bogenschnitt
{
    public class GrafikBasisWerkzeugBogenschnitt : GrafikBasis, IDisposable, IAktivKartenWerkzeug, IWerkzeugImButtonAnzeigen
    {
        #region Private Felder

        /// <summary>
        /// Logger tagged with this class as its context, so every TraceStart and Debug entry from
        /// this tool can be filtered.
        /// </summary>
        private ILogger _log = SerilogExtension.Logger.ForContext<GrafikBasisWerkzeugBogenschnitt>();

        private GsMobileImageButtonMessungStart btnP1Messen;
        private GsMobileImageButtonMessungStart btnP2Messen;
        private GsMobileButton btnStrecke1Messen;
        private GsMobileButton btnStrecke2Messen;
        private GsMobileButton btnDurchmesserWahl;
        private GsMobileButton btnSpeichern;

        private GsMobileLiteLabel lblStrecke1;
        private GsMobileLiteLabel lblStrecke2;

        private GsMobileLiteLabel lblObjektDurchmesser;

        private GsMobileLiteLabel lblSchnittwinkelAusgabe;
        private GsMobileLiteLabel lblSchnittwinkel;


        /// <summary>
        /// Numeric editors are bound by property name. The paths only resolve once StartAsync sets
        /// their BindingContext to the current calculation.
        /// </summary>
        private GsMobileLiteNumericEdit txtStrecke1;
        private GsMobileLiteNumericEdit txtStrecke2;

        private GsMobileLiteNumericEdit txtDurchmesser;

        /// <summary>
        /// Null until StartAsync creates it. The click handlers, FormularAktualisieren and the save
        /// step all read it, so StartAsync must come first. Each StartAsync call replaces it with a
        /// fresh instance.
        /// </summary>
        private BogenschnittBerechnung _aktuelleBogenschnittBerechnung;
        /// <summary>
        /// Backing field for Sichtbar. While it is false, Zeichnen draws nothing.
        /// </summary>
        private bool _sichtbar = false;
        #endregion

        #region Propertys

        /// <summary>
        /// Singleton Instanz
        /// </summary>
        private static GrafikBasisWerkzeugBogenschnitt _current;
        /// <summary>
        /// Also written into the map form's title each time the tool is made visible.
        /// </summary>
        public string Bezeichnung => "Bogenschnitt";
        public View TopControl { get; set; }
        public View BottomControl { get; set; }
        /// <summary>
        /// BtnSpeichern casts this to a Berechnungsschritt, so the caller must set it to the step
        /// being measured before the user saves.
        /// </summary>
        public object BindingContext { get; set; }
        /// <summary>
        /// The constructor is private, so this getter is the only way to get an instance. The first
        /// access also runs the constructor's side effects: registering in WerkzeugZeichnungen and
        /// building the panel.
        /// </summary>
        public static GrafikBasisWerkzeugBogenschnitt Current
        {
            get
            {
                if (_current == null)
                    _current = new GrafikBasisWerkzeugBogenschnitt();
                return _current;
            }
        }
        /// <summary>
        /// Showing or hiding the tool only toggles BottomControl, which the constructor always
        /// sets, so the setter can use it directly.
        /// </summary>
        public bool Sichtbar
        {
            get { return _sichtbar; }
            set
            {
                BottomControl.IsVisible = value;
                _sichtbar = value;

                if (value)
                {
                    //Apptitel anpassen
                    FormularKarte.Current.Title = Bezeichnung;
                    // Forces a redraw so the circles and points appear as soon as the tool is
                    // shown, not on the next unrelated repaint.
                    GsTouchCanvasView.Current.InvalidateSurface();
                }
            }
        }


        #endregion

        #region [Methoden]

        /// <summary>
        /// Builds the whole bottom panel once. Only visibility and binding contexts change later,
        /// never the layout.
        /// </summary>
        private GrafikBasisWerkzeugBogenschnitt()
        {
            _log.TraceStart();

            // Registers the instance in the graphic display's drawing list. Dispose removes it
            // again.
            Projektmanager.Instanz.GrafikAnzeige.WerkzeugZeichnungen.Add(this);

            StackLayout buttonLayout = new StackLayout();
            buttonLayout.Orientation = StackOrientation.Horizontal;
            buttonLayout.Margin = new Thickness(5);


            btnP1Messen = new GsMobileImageButtonMessungStart();
            var buttonHeigt = btnP1Messen.Height;

            btnP1Messen.Präfix = "P1";
            btnP1Messen.TextColor = Farben.TextFarbeHell;
            btnP1Messen.Icon = Icons.Plus.Hell;

            btnP1Messen.Clicked += BtnP1Messen_Clicked;
            btnP1Messen.HeightRequest = Größen.GroßerButton;

            btnP2Messen = new GsMobileImageButtonMessungStart();

            btnP2Messen.Präfix = "P2";
            btnP2Messen.Icon = Icons.Plus.Hell;
            btnP2Messen.TextColor = Farben.TextFarbeHell;
            btnP2Messen.Clicked += BtnP2Messen_Clicked;
            btnP2Messen.HeightRequest = Größen.GroßerButton;

            lblStrecke1 = new GsMobileLiteLabel(NamedSize.Medium)
            {
                Text = "Strecke 1"
            };

            lblStrecke2 = new GsMobileLiteLabel(NamedSize.Medium)
            {
                Text = "Strecke 2"
            };

            lblObjektDurchmesser = new GsMobileLiteLabel("Ø Objekt", NamedSize.Medium)
            {
            };

            lblSchnittwinkel = new GsMobileLiteLabel("Schnittwinkel", NamedSize.Medium)
            {
            };


            txtStrecke1 = new GsMobileLiteNumericEdit();
            // Writes to and reads from Strecke1 on the calculation once StartAsync has set the
            // binding context.
            txtStrecke1.SetBinding(DevExpress.XamarinForms.Editors.NumericEdit.ValueProperty, new Binding("Strecke1"));
            // A minimum of 0 keeps negative distances out. Three decimals plus the N3 format keep
            // input and display at the same precision.
            txtStrecke1.MinValue = 0;
            txtStrecke1.MaxDecimalDigitCount = 3;
            txtStrecke1.DisplayFormat = "N3";
            txtStrecke1.HorizontalOptions = LayoutOptions.FillAndExpand;

            txtStrecke2 = new GsMobileLiteNumericEdit();
            txtStrecke2.MinValue = 0;
            txtStrecke2.MaxDecimalDigitCount = 3;
            txtStrecke2.DisplayFormat = "N3";
            txtStrecke2.SetBinding(DevExpress.XamarinForms.Editors.NumericEdit.ValueProperty, new Binding("Strecke2"));
            txtStrecke2.HorizontalOptions = LayoutOptions.FillAndExpand;

            txtDurchmesser = new GsMobileLiteNumericEdit();
            txtDurchmesser.MaxDecimalDigitCount = 3;
            txtDurchmesser.MinValue = 0;
            txtDurchmesser.DisplayFormat = "N3";
            txtDurchmesser.SetBinding(DevExpress.XamarinForms.Editors.NumericEdit.ValueProperty, new Binding("ObjektDurchmesser"));
            txtDurchmesser.HorizontalOptions = LayoutOptions.FillAndExpand;


            btnStrecke1Messen = new GsMobileButton();
            btnStrecke1Messen.Icon = Icons.DistoAn.Hell;
            btnStrecke1Messen.Clicked += btnStrecke1Messen_Click;

            btnStrecke2Messen = new GsMobileButton();
            btnStrecke2Messen.Icon = Icons.DistoAn.Hell;
            btnStrecke2Messen.Clicked += btnStrecke2Messen_Click;

            btnDurchmesserWahl = new GsMobileButton();
            btnDurchmesserWahl.Icon = Icons.ABC.Hell;
            btnDurchmesserWahl.Clicked += btnDurchmesserWahl_Clicked;

            btnSpeichern = new GsMobileButton();
            btnSpeichern.BackgroundColor = Farben.Grün;
            btnSpeichern.TextColor = Farben.TextFarbeHell;
            btnSpeichern.Text = "Punkt speichern";
            btnSpeichern.HeightRequest = Größen.GroßerButton;
            btnSpeichern.Clicked += BtnSpeichern_Clicked;

            // Starts empty. FormularAktualisieren fills it with Ergebnis.Meldung and colours it
            // red or green depending on WarnungFehler.
            lblSchnittwinkelAusgabe = new GsMobileLiteLabel("", NamedSize.Subtitle)
            {
                TextColor = Farben.Rot,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            // Both grids get the same three columns from SetGridColRow, so the labels, editors and
            // buttons line up across the two blocks.
            Grid row1 = new Grid();
            SetGridColRow(ref row1);

            Grid row2 = new Grid();
            SetGridColRow(ref row2);


            // Four auto-sized rows, of which three are filled: distance 2, object diameter and the
            // message row.
            row2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            row2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            row2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            row2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            row1.Children.Add(lblStrecke1, 0, 0);
            row1.Children.Add(txtStrecke1, 1, 0);
            row1.Children.Add(btnStrecke1Messen, 2, 0);

            row2.Children.Add(lblStrecke2, 0, 0);
            row2.Children.Add(txtStrecke2, 1, 0);
            row2.Children.Add(btnStrecke2Messen, 2, 0);

            row2.Children.Add(lblObjektDurchmesser, 0, 1);
            row2.Children.Add(txtDurchmesser, 1, 1);
            row2.Children.Add(btnDurchmesserWahl, 2, 1);

            row2.Children.Add(lblSchnittwinkel, 0, 2);
            row2.Children.Add(lblSchnittwinkelAusgabe, 1, 2);
            // Spanning columns 1 and 2 lets the message use the star-sized column as well as the
            // narrow editor column.
            Grid.SetColumnSpan(lblSchnittwinkelAusgabe, 2);


            // The horizontal order follows the workflow: measure P1, its distance, measure P2, its
            // distance and diameter, then save.
            buttonLayout.Children.Add(btnP1Messen);
            buttonLayout.Children.Add(row1);
            buttonLayout.Children.Add(btnP2Messen);
            buttonLayout.Children.Add(row2);
            buttonLayout.Children.Add(btnSpeichern);

            // Hidden until Sichtbar is set to true.
            buttonLayout.IsVisible = false;

            BottomControl = buttonLayout;

        }


        /// <summary>
        /// Saves only when the result carries no warning or error; otherwise the click does
        /// nothing. The button's IsEnabled follows the same flag in FormularAktualisieren.
        /// </summary>
        private async void BtnSpeichern_Clicked(object sender, EventArgs e)
        {
            _log.TraceStart();

            BogenschnittErgebnis ergebnis = _aktuelleBogenschnittBerechnung.Ergebnis;

            _log.Debug("Ergebnis {@ergebnis}",ergebnis);

            if (!ergebnis.WarnungFehler)
            {
                _log.Debug("Messergebnis {@Messergebnis}", _aktuelleBogenschnittBerechnung.Messergebnis);
                _log.Verbose("Übernehme berechnete Werte als gemessene Werte");


                // Replaces the measured coordinate with the calculated target point, so the step
                // is filled with the target point rather than the last GNSS fix.
                _aktuelleBogenschnittBerechnung.Messergebnis.GemesseneKoordinate = new EpochenUtmKoordinate3D
                    (ergebnis.ZielPunkt.X,
                    ergebnis.ZielPunkt.Y,
                    ergebnis.ZielPunkt.Z);

                // Requires BindingContext to hold the current Berechnungsschritt; any other type
                // throws here.
                NorbeTia.Datenbank.Projekt.Berechnungsschritt aktuellerSchritt = (NorbeTia.Datenbank.Projekt.Berechnungsschritt)BindingContext;

                aktuellerSchritt.Werte = await Funktionen.FülleBerechnungsschrittAsync(aktuellerSchritt.Werte, _aktuelleBogenschnittBerechnung.Messergebnis);

                var Offset = Projektmanager.Instanz.Einstellung.Globalparameter.LaserDistanzer.Offset;
                var strecke1 = _aktuelleBogenschnittBerechnung.Strecke1;
                var strecke2 = _aktuelleBogenschnittBerechnung.Strecke2;
                // F3 uses the current culture, so a German culture yields commas. Replace turns
                // them into dots: 12.3456 gives "12,346", which becomes "12.346". Each point is
                // written as Y / X. Example: distances 3.5 and 4.25 with message M give "IM 3.500
                // 4.250 (M) [P1: y / x] [P2: y / x]".
                string bemerkung = "IM " + strecke1.ToString("F3").Replace(",", ".")
                                    + " " + strecke2.ToString("F3").Replace(",", ".") + " ("
                                    + lblSchnittwinkelAusgabe.Text + ") [P1: "
                                    + _aktuelleBogenschnittBerechnung.Punkt1.Y.ToString("F3").Replace(",", ".") + " / "
                                    + _aktuelleBogenschnittBerechnung.Punkt1.X.ToString("F3").Replace(",", ".")
                                    + "] [P2: " + _aktuelleBogenschnittBerechnung.Punkt2.Y.ToString("F3").Replace(",", ".") + " / "
                                    + _aktuelleBogenschnittBerechnung.Punkt2.X.ToString("F3").Replace(",", ".") + "]";

                _log.Information(bemerkung);

                aktuellerSchritt.Werte.BEM = bemerkung;

                //Zielpunkt Anzeigen 
                FormularKarte.Current.WerkzeugZeigen(typeof(KartenWerkzeugNächsterBerechnungsschrittMessung));
                KartenWerkzeugNächsterBerechnungsschrittMessung.Current.BerechnungsschrittAnzeigen(aktuellerSchritt);
            }
        }

        /// <summary>
        /// Offers fixed object diameters in an action sheet and writes the chosen one into the
        /// calculation. The binding then updates txtDurchmesser.
        /// </summary>
        private async void btnDurchmesserWahl_Clicked(object sender, EventArgs e)
        {
            _log.TraceStart();

            List<double> listeMöglicherBaumdurchmesser = new List<double>();
            // Repeatedly adding 0.1 drifts, for example to 0.30000000000000004. Math.Round(i, 1)
            // cleans each label. The last sum, about 0.8999999999999999, still passes <= 0.9, so
            // there are 10 entries, 0.0 to 0.9, plus 1, giving 11 choices.
            for (double i = 0.0; i <= 0.9; i += 0.1)
                listeMöglicherBaumdurchmesser.Add(Math.Round(i, 1));
            listeMöglicherBaumdurchmesser.Add(1);

            // x + " Meter" formats with the current culture, for example "0,3 Meter" in German.
            // Parsing below uses the same culture, so the two match.
            string[] lstWahl = listeMöglicherBaumdurchmesser.Select(x => x + " Meter").ToArray();

            string erg = await FormularKarte.Current.DisplayActionSheet($"Ø Objekt wählen", "Abbruch", null, lstWahl);
            // The sheet returns null when dismissed and "Abbruch" for the cancel button. Both
            // leave the diameter unchanged.
            if (erg != null && erg != "Abbruch" && !string.IsNullOrWhiteSpace(erg))
            {
                _log.Debug("Benutzerwahl: {0}", erg);
                // Removing the last 6 characters strips " Meter" (a space plus five letters): "0,3
                // Meter" becomes "0,3".
                var d = double.Parse(erg.Remove(erg.Length - 6)); //Meter entfernen   
                _aktuelleBogenschnittBerechnung.ObjektDurchmesser = d;
            }
        }

        /// <summary>
        /// Runs the measurement through JoinableTaskFactory without awaiting it, so the click
        /// handler returns at once.
        /// </summary>
        private void BtnP2Messen_Clicked(object sender, EventArgs e)
        {
            var x = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                // Without a GNSS antenna, no measurement can run. The alert is shown and then the
                // map form is closed.
                if (App.Instance.GNSSAntenne != null)
                {
                    var erggebnis = await _aktuelleBogenschnittBerechnung.Punkt2MessenAsync();
                    // Only after a successful measurement is the matching distance measured
                    // automatically, and only if the Disto is connected. Otherwise the user enters
                    // or measures the distance by hand.
                    if (erggebnis == true)
                    {
                        // Runs the distance step on the main thread, because the handler below can
                        // touch UI-bound state.
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            _log.Information("Wenn App mit Dist verbunden, dann direkt strecke messen");
                            if (App.Instance.Disto.IstVerbunden)
                            {
                                btnStrecke2Messen_Click(null, null);
                            }
                        });

                    }
                }
                else
                {
                    await FormularKarte.Current.DisplayAlert(string.Empty, "Sie sind mit keiner GNSS Antenne verbunden. Messen nicht möglich.", Konstanten.Texte.AllgemeinOK);
                    FormularKarte.Current.Close();
                }
            });

        }

        /// <summary>
        /// Same flow as BtnP2Messen_Clicked, but for P1 and distance 1.
        /// </summary>
        private void BtnP1Messen_Clicked(object sender, EventArgs e)
        {
            _log.TraceStart();

            var x = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {

                if (App.Instance.GNSSAntenne != null)
                {
                    var erggebnis = await _aktuelleBogenschnittBerechnung.Punkt1MessenAsync();
                    if (erggebnis == true)
                    {
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            if (App.Instance.Disto.IstVerbunden)
                            {
                                btnStrecke1Messen_Click(null, null);
                            }
                        });
                    }
                }
                else
                {
                    await FormularKarte.Current.DisplayAlert(string.Empty, "Sie sind mit keiner GNSS Antenne verbunden. Messen nicht möglich.", Konstanten.Texte.AllgemeinOK);
                    FormularKarte.Current.Close();
                }

            });
        }

        /// <summary>
        /// Passes null sender and args when called from the P1 flow. Any property change the
        /// calculation raises refreshes the panel and the canvas through the PropertyChanged
        /// handler.
        /// </summary>
        private async void btnStrecke1Messen_Click(object sender, EventArgs e)
        {
            _log.TraceStart();

            await _aktuelleBogenschnittBerechnung.Strecke1MessenAsync();
        }

        private async void btnStrecke2Messen_Click(object sender, EventArgs e)
        {
            _log.TraceStart();

            await _aktuelleBogenschnittBerechnung.Strecke2MessenAsync();
        }

        /// <summary>
        /// Column layout shared by both grids: 140 units for the label, 75 for the editor, and the
        /// rest for the button or message.
        /// </summary>
        private void SetGridColRow(ref Grid grid)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        /// <summary>
        /// alles was im PMFeldCanvas gezeichnet werden soll bitte hier reinschreiben
        /// </summary>
        /// <param name="Zeichenfläche"></param>
        public override void Zeichnen(SKCanvas Zeichenfläche)
        {
            // Every drawing error is caught and logged, so a failing draw does not break the
            // canvas redraw.
            try
            {
                // Draws nothing while hidden or before StartAsync has created a calculation.
                if (Sichtbar)
                {

                    _log.TraceStart();
                    _log.Debug("Sichtbar {0}", Sichtbar);

                    if (_aktuelleBogenschnittBerechnung != null)
                    {
                        //Standpunkt 1

                        if (_aktuelleBogenschnittBerechnung.Punkt1.IstDefiniert())
                        {
                            var p1 = _aktuelleBogenschnittBerechnung.Punkt1.GetGrafikPunkt();
                            // Small 0.1-radius dot marking the point. The distance circle below
                            // uses Strecke1 directly as its radius in the same canvas units.
                            Zeichenfläche.DrawCircle(p1, 0.1f, ZeichenStifte.BogenschnittStandpunkt1);
                            // The circle is drawn only for a positive distance; 0 means not yet
                            // entered or measured.
                            if (_aktuelleBogenschnittBerechnung.Strecke1 > 0)
                            {
                                Zeichenfläche.DrawCircle(p1,
                                    Convert.ToSingle(_aktuelleBogenschnittBerechnung.Strecke1),
                                    ZeichenStifte.LinienVerlängerungAbsteckung);
                            }
                        }

                        if (_aktuelleBogenschnittBerechnung.Punkt2.IstDefiniert())
                        {
                            var p2 = _aktuelleBogenschnittBerechnung.Punkt2.GetGrafikPunkt();
                            // P2 uses the same paint as P1, so both points look alike.
                            Zeichenfläche.DrawCircle(p2, 0.1f, ZeichenStifte.BogenschnittStandpunkt1);
                            if (_aktuelleBogenschnittBerechnung.Strecke2 > 0)
                            {
                                Zeichenfläche.DrawCircle(p2,
                                    Convert.ToSingle(_aktuelleBogenschnittBerechnung.Strecke2),
                                    ZeichenStifte.LinienVerlängerungAbsteckung);
                            }
                        }

                        // The target point gets a 0.8 radius, much larger than the 0.1 point
                        // markers, so it stands out.
                        var e = _aktuelleBogenschnittBerechnung.Ergebnis;
                        if (e != null && e.ZielPunkt.IstDefiniert())
                        {
                            Zeichenfläche.DrawCircle(
                                e.ZielPunkt.GetGrafikPunkt(),
                                0.8f,
                                ZeichenStifte.BogenschnittZielPunkt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Starts a fresh calculation each time, dropping points and distances from any earlier
        /// run.
        /// </summary>
        public Task<bool> StartAsync()
        {
            if (_aktuelleBogenschnittBerechnung != null)
            {
                // Unsubscribes the old instance so its later changes cannot refresh the panel.
                _aktuelleBogenschnittBerechnung.PropertyChanged -= _aktuelleBogenschnittBerechnung_PropertyChanged;
            }
            _aktuelleBogenschnittBerechnung = new BogenschnittBerechnung();
            _aktuelleBogenschnittBerechnung.PropertyChanged += _aktuelleBogenschnittBerechnung_PropertyChanged;

            // The panel and each editor get the calculation as their binding context explicitly,
            // so the bindings set in the constructor resolve.
            BottomControl.BindingContext = _aktuelleBogenschnittBerechnung;
            txtStrecke1.BindingContext = _aktuelleBogenschnittBerechnung;
            txtStrecke2.BindingContext = _aktuelleBogenschnittBerechnung;
            txtDurchmesser.BindingContext = _aktuelleBogenschnittBerechnung;

            FormularKarte.Current.WerkzeugZeigen(GetType());

            FormularAktualisieren();

            // Finishes synchronously and always reports true.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Any property change refreshes the buttons and message, and requests a redraw so the
        /// circles follow the new values.
        /// </summary>
        private void _aktuelleBogenschnittBerechnung_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _log.TraceStart();

            FormularAktualisieren();

            GsTouchCanvasView.Current.InvalidateSurface();
        }

        /// <summary>
        /// Runs on the main thread whichever thread raised the change, because it only sets UI
        /// state.
        /// </summary>
        private void FormularAktualisieren()
        {
            _log.TraceStart();

            MainThread.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    _log.Debug("Punkt1.IstDefiniert {0}", _aktuelleBogenschnittBerechnung.Punkt1.IstDefiniert());
                    _log.Debug("Strecke1 {0}", _aktuelleBogenschnittBerechnung.Strecke1);
                    _log.Debug("Punkt2.IstDefiniert {0}", _aktuelleBogenschnittBerechnung.Punkt2.IstDefiniert());
                    _log.Debug("Strecke2 {0}", _aktuelleBogenschnittBerechnung.Strecke2);

                    bool P1 = false;
                    bool S1 = false;
                    bool P2 = false;
                    bool S2 = false;


                    // The flags build on each other: S1 requires P1, P2 requires S1, S2 requires
                    // P2. Example: P1 defined, Strecke1 = 0, P2 defined gives P1 true and S1, P2
                    // and S2 false, so P2 still shows orange with a plus icon.
                    if (_aktuelleBogenschnittBerechnung.Punkt1.IstDefiniert())
                    {
                        P1 = true;
                        if (_aktuelleBogenschnittBerechnung.Strecke1 > 0)
                        {
                            S1 = true;

                            if (_aktuelleBogenschnittBerechnung.Punkt2.IstDefiniert())
                            {
                                P2 = true;

                                if (_aktuelleBogenschnittBerechnung.Strecke2 > 0)
                                {
                                    S2 = true;
                                }
                            }
                        }
                    }

                    // P1 can always be measured again, so its button is never disabled.
                    btnP1Messen.IsEnabled = true;
                    btnP1Messen.BackgroundColor = P1 ? Farben.Grün : Farben.Orange;
                    // A check icon marks a finished step, a plus icon an open one.
                    btnP1Messen.Icon = P1 ? Konstanten.Icons.Haken.Hell : Konstanten.Icons.Plus.Dunkel;
                    btnP1Messen.TextColor = Farben.TextFarbeHell;


                    btnStrecke1Messen.IsEnabled = P1;
                    txtStrecke1.IsEnabled = P1;
                    btnStrecke1Messen.BackgroundColor = S1 ? Farben.Grün : Farben.Orange;
                    btnStrecke1Messen.TextColor = S1 ? Farben.TextFarbeHell : Farben.TextFarbeDunkel;
                    // When P1 is missing, the button is disabled and keeps the light icon.
                    // Otherwise the icon is light once a distance exists and dark while it is
                    // missing.
                    if (P1)
                    {
                        btnStrecke1Messen.Icon = S1 ? Konstanten.Icons.DistoAn.Hell : Konstanten.Icons.DistoAn.Dunkel;
                    }
                    else
                    {
                        btnStrecke1Messen.Icon = Konstanten.Icons.DistoAn.Hell;
                    }



                    // The second point can only be measured after point 1 and distance 1 exist,
                    // which enforces the order P1, S1, P2, S2.
                    btnP2Messen.IsEnabled = S1;
                    btnP2Messen.BackgroundColor = P2 ? Farben.Grün : Farben.Orange;
                    btnP2Messen.Icon = P2 ? Konstanten.Icons.Haken.Hell : Konstanten.Icons.Plus.Dunkel;
                    btnP2Messen.TextColor = S1 ? Farben.TextFarbeHell : Farben.TextFarbeDunkel;


                    btnStrecke2Messen.IsEnabled = P2;
                    txtStrecke2.IsEnabled = P2;
                    btnStrecke2Messen.BackgroundColor = S2 ? Farben.Grün : Farben.Orange;
                    btnStrecke2Messen.TextColor = S2 ? Farben.TextFarbeHell : Farben.TextFarbeDunkel;
                    if (P2)
                    {
                        btnStrecke2Messen.Icon = S2 ? Konstanten.Icons.DistoAn.Hell : Konstanten.Icons.DistoAn.Dunkel;
                    }
                    else
                    {
                        btnStrecke2Messen.Icon = Konstanten.Icons.DistoAn.Hell;
                    }

                    // Save follows the same WarnungFehler flag that BtnSpeichern checks.
                    btnSpeichern.IsEnabled = !_aktuelleBogenschnittBerechnung.Ergebnis.WarnungFehler;

                    // The result message shows in red while a warning or error exists and in green
                    // otherwise.
                    lblSchnittwinkelAusgabe.Text = _aktuelleBogenschnittBerechnung.Ergebnis.Meldung;
                    if (_aktuelleBogenschnittBerechnung.Ergebnis.WarnungFehler)
                    {
                        lblSchnittwinkelAusgabe.TextColor = Konstanten.Farben.Rot;
                    }
                    else
                    {
                        lblSchnittwinkelAusgabe.TextColor = Konstanten.Farben.Grün;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            });
        }


        /// <summary>
        /// Overrides the P1 and P2 backgrounds with a status colour. The next FormularAktualisieren
        /// sets them back to green or orange.
        /// </summary>
        public void SetStatusColor(Color StatusbarColor)
        {
            btnP1Messen.BackgroundColor = StatusbarColor;
            btnP2Messen.BackgroundColor = StatusbarColor;
        }


        #endregion

        #region [IDisposable Support]

        /// <summary>
        /// Removes the registration the constructor added to WerkzeugZeichnungen.
        /// </summary>
        public void Dispose()
        {
            Projektmanager.Instanz.GrafikAnzeige.WerkzeugZeichnungen.Remove(this);
        }
        #endregion
    }
}
