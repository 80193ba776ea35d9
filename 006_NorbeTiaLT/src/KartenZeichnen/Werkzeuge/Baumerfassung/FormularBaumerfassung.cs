/*
 * Runs a two-point tree survey page: the user measures GNSS point P1 and a distance, then point P2
 * and a second distance, and enters trunk diameter, crown diameter, eaves height, tree height and
 * species, by typing or by picking from action sheets. Every value lives in one
 * BaumerfassungBerechnung object, which is the binding context of the page. Each PropertyChanged
 * event from it calls FormularAktualisieren, which enables the steps in strict order (P1, Strecke
 * 1, P2, Strecke 2) and shows the result message. Saving writes the computed target point and the
 * tree attributes into the map form's next calculation step, then offers to clear the page for
 * another tree or close it.
 */
using DevExpress.XamarinForms.Editors;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Einstellungen.Eingabehilfen;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Bogenschnitt;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using NorbeTiaLT.Mathe;
using IXRITRA.Logging;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.VisualStudio.Threading;
using static NorbeTia.Treiber.NMEA.EpochenAbschluss;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Baumerfassung
{
    public class FormularBaumerfassung : GsMobileLitePage
    {
        #region Properties

        /// <summary>
        /// Contextual logger created in the constructor; every handler calls TraceStart on it
        /// first.
        /// </summary>
        Serilog.ILogger _log;

        /// <summary>
        /// Start GNSS point measurements; FormularAktualisieren colours them green with a check
        /// icon once the point is defined, orange with a plus icon before that.
        /// </summary>
        GsMobileImageButtonMessungStart btnP1Messen;
        GsMobileImageButtonMessungStart btnP2Messen;

        /// <summary>
        /// Start distance measurements; these handlers are also called directly after a successful
        /// point measurement when a Disto is connected.
        /// </summary>
        GsMobileButton btnStrecke1Messen;
        GsMobileButton btnStrecke2Messen;
        /// <summary>
        /// These buttons open action sheets of preset values (in metres) for the numeric field in
        /// the same grid row.
        /// </summary>
        GsMobileButton btnDurchmesserWahl;
        GsMobileButton btnSpeichern;

        GsMobileLiteLabel lblStrecke1;
        GsMobileLiteLabel lblStrecke2;
        GsMobileLiteLabel lblObjektDurchmesser;
        /// <summary>
        /// Shows Ergebnis.Meldung in red while Ergebnis.WarnungFehler is set and in green
        /// otherwise; lblSchnittwinkel next to it is only the caption.
        /// </summary>
        GsMobileLiteLabel lblSchnittwinkelAusgabe;
        GsMobileLiteLabel lblSchnittwinkel;

        GsMobileLiteNumericEdit txtStrecke1;
        GsMobileLiteNumericEdit txtStrecke2;
        GsMobileLiteNumericEdit txtDurchmesser;

        GsMobileLiteLabel lblKroneBeschriftung;
        GsMobileLiteNumericEdit txtKroneDurchmesser;
        GsMobileButton btnKroneDurchmesserWahl;

        GsMobileLiteLabel lblTraufHöheBeschriftung;
        GsMobileLiteNumericEdit txtTraufHöhe;
        GsMobileButton btnTraufHöheWahl;

        GsMobileLiteLabel lblBaumhöheBeschriftung;
        GsMobileLiteNumericEdit txtBaumhöhe;
        GsMobileButton btnBaumhöheWahl;

        GsMobileLiteLabel lblBaumartBeschriftung;
        GsMobileLiteTextEditor txtBaumart;
        GsMobileButton btnBaumArtBaumartWahl;

        /// <summary>
        /// Created on the first Appearing and reused on later ones, so entered values persist when
        /// the page is left and shown again; every button handler reads it.
        /// </summary>
        BaumerfassungBerechnung _aktuelleBogenschnittBerechnung;

        /// <summary>
        /// Fixed caption; the page title set in the constructor comes from
        /// WerkzeugBaumerfassung.Current.Bezeichnung, not from this property.
        /// </summary>
        public String Bezeichnung
        {
            get { return "Bogenschnitt - Baumerfassung"; }
        }
        #endregion

        #region ctor
        /// <summary>
        /// Builds all controls and the layout but sets no BindingContext; the name-based bindings
        /// resolve only once the Appearing handler assigns the calculation object.
        /// </summary>
        public FormularBaumerfassung()
        {
            _log = SerilogExtension.Logger.ForContext<FormularBaumerfassung>();

            lblKroneBeschriftung = new GsMobileLiteLabel("Ø Krone", NamedSize.Medium);
            lblTraufHöheBeschriftung = new GsMobileLiteLabel("Traufe", NamedSize.Medium);
            lblBaumhöheBeschriftung = new GsMobileLiteLabel("Höhe", NamedSize.Medium);
            lblBaumartBeschriftung = new GsMobileLiteLabel("Baumart", NamedSize.Medium);

            _log.TraceStart();

            // The calculation is created in this handler, so it must run before any button handler
            // can use the object.
            Appearing += FormularBaumerfassung_Appearing;

            var lay = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 5, 5, 5)
            };

            #region Messen Button P1

            btnP1Messen = new GsMobileImageButtonMessungStart();
            btnP1Messen.Präfix = "P1";
            btnP1Messen.TextColor = Farben.TextFarbeHell;
            btnP1Messen.Clicked += BtnP1Messen_Clicked;
            btnP1Messen.HeightRequest = (double)Größen.GroßerButton;

            #endregion

            #region Messen Button P2

            btnP2Messen = new GsMobileImageButtonMessungStart();

            btnP2Messen.Präfix = "P2";
            btnP2Messen.TextColor = Farben.TextFarbeHell;
            btnP2Messen.Clicked += BtnP2Messen_Clicked;
            btnP2Messen.HeightRequest = (double)Größen.GroßerButton;
            #endregion

            #region Strecke1 Ausgeben

            lblStrecke1 = new GsMobileLiteLabel(NamedSize.Medium);
            lblStrecke1.Text = "Strecke 1";

            lblStrecke2 = new GsMobileLiteLabel(NamedSize.Medium);
            lblStrecke2.Text = "Strecke 2";

            lblObjektDurchmesser = new GsMobileLiteLabel("Ø Stamm",NamedSize.Medium);

            lblSchnittwinkel = new GsMobileLiteLabel("Schnittwinkel", NamedSize.Medium);

            txtStrecke1 = new GsMobileLiteNumericEdit();
            // The path "Strecke1" resolves against the calculation object assigned as
            // BindingContext in the Appearing handler.
            txtStrecke1.SetBinding(NumericEdit.ValueProperty, "Strecke1");
            // MinValue 0 prevents negative distances; values show and accept three decimal places
            // (format N3).
            txtStrecke1.MinValue = 0;
            txtStrecke1.MaxDecimalDigitCount = 3;
            txtStrecke1.DisplayFormat = "N3";
            txtStrecke1.HorizontalOptions = LayoutOptions.FillAndExpand;

            txtStrecke2 = new GsMobileLiteNumericEdit();
            txtStrecke2.MinValue = 0;
            txtStrecke2.MaxDecimalDigitCount = 3;
            txtStrecke2.DisplayFormat = "N3";
            txtStrecke2.SetBinding(NumericEdit.ValueProperty, "Strecke2");
            txtStrecke2.HorizontalOptions = LayoutOptions.FillAndExpand;

            txtDurchmesser = new GsMobileLiteNumericEdit();
            txtDurchmesser.MaxDecimalDigitCount = 3;
            txtDurchmesser.MinValue = 0;
            txtDurchmesser.DisplayFormat = "N3";
            txtDurchmesser.SetBinding(NumericEdit.ValueProperty, "ObjektDurchmesser");
            txtDurchmesser.HorizontalOptions = LayoutOptions.FillAndExpand;

            txtKroneDurchmesser = new GsMobileLiteNumericEdit();
            txtKroneDurchmesser.MaxDecimalDigitCount = 3;
            txtKroneDurchmesser.MinValue = 0;
            txtKroneDurchmesser.DisplayFormat = "N3";
            txtKroneDurchmesser.SetBinding(NumericEdit.ValueProperty, "KroneDurchmesser");
            txtKroneDurchmesser.HorizontalOptions = LayoutOptions.FillAndExpand;

            txtTraufHöhe = new GsMobileLiteNumericEdit();
            txtTraufHöhe.MaxDecimalDigitCount = 3;
            txtTraufHöhe.MinValue = 0;
            txtTraufHöhe.DisplayFormat = "N3";
            txtTraufHöhe.SetBinding(NumericEdit.ValueProperty, "TraufHöhe");
            txtTraufHöhe.HorizontalOptions = LayoutOptions.FillAndExpand;

            txtBaumhöhe = new GsMobileLiteNumericEdit();
            txtBaumhöhe.MaxDecimalDigitCount = 3;
            txtBaumhöhe.MinValue = 0;
            txtBaumhöhe.DisplayFormat = "N3";
            txtBaumhöhe.SetBinding(NumericEdit.ValueProperty, "Baumhöhe");
            txtBaumhöhe.HorizontalOptions = LayoutOptions.FillAndExpand;

            // The species text binds through Editor.TextProperty to Baumart and is also set by the
            // species action sheet.
            txtBaumart = new GsMobileLiteTextEditor();
            txtBaumart.SetBinding(Editor.TextProperty, "Baumart");
            txtBaumart.HorizontalOptions = LayoutOptions.FillAndExpand;

            btnStrecke1Messen = new GsMobileButton();
            // Starting icon only; FormularAktualisieren swaps between the light and dark variants
            // depending on the measuring state.
            btnStrecke1Messen.Icon = Icons.DistoAn.Hell;
            btnStrecke1Messen.Clicked += btnStrecke1Messen_Click;

            btnStrecke2Messen = new GsMobileButton();
            btnStrecke2Messen.Icon = Icons.DistoAn.Hell;
            btnStrecke2Messen.Clicked += btnStrecke2Messen_Click;

            btnDurchmesserWahl = new GsMobileButton();
            // The ABC icon marks buttons that open a choice list rather than a measurement.
            btnDurchmesserWahl.Icon = Icons.ABC.Hell;
            btnDurchmesserWahl.Clicked += btnDurchmesserWahl_Clicked;

            btnKroneDurchmesserWahl = new GsMobileButton();
            btnKroneDurchmesserWahl.Icon = Icons.ABC.Hell;
            btnKroneDurchmesserWahl.Clicked += btnKroneWahl_Click;

            btnTraufHöheWahl = new GsMobileButton();
            btnTraufHöheWahl.Icon = Icons.ABC.Hell;
            btnTraufHöheWahl.Clicked += btnTraufeWahl_Click;

            btnBaumhöheWahl = new GsMobileButton();
            btnBaumhöheWahl.Icon = Icons.ABC.Hell;
            btnBaumhöheWahl.Clicked += btnBaumHöheWahl_Click;

            btnBaumArtBaumartWahl = new GsMobileButton();
            btnBaumArtBaumartWahl.Icon = Icons.ABC.Hell;
            btnBaumArtBaumartWahl.Clicked += btnBaumArtWahl_Click;


            // Enabled or disabled in FormularAktualisieren according to Ergebnis.WarnungFehler.
            btnSpeichern = new GsMobileButton();
            btnSpeichern.BackgroundColor = Farben.Grün;
            btnSpeichern.TextColor = Farben.TextFarbeHell;
            btnSpeichern.Text = "Punkt speichern";
            btnSpeichern.HeightRequest = (double)Größen.GroßerButton;
            btnSpeichern.Clicked += BtnSpeichern_Clicked;

            #endregion

            #region Ausgabe Schnittwinkel

            // Empty until FormularAktualisieren writes Ergebnis.Meldung into it.
            lblSchnittwinkelAusgabe = new GsMobileLiteLabel("",NamedSize.Large);
            lblSchnittwinkelAusgabe.TextColor = Farben.Rot;
            lblSchnittwinkelAusgabe.HorizontalOptions = LayoutOptions.CenterAndExpand;
            #endregion

            #region GridStrecke1

            var GridStrecke1 = new Grid();
            // Three columns: 140 for the caption, 75 for the value, and the rest for the button.
            SetGridColRow(ref GridStrecke1);
            #endregion

            #region GridStrecke2

            var GridStrecke2 = new Grid();
            SetGridColRow(ref GridStrecke2);
            // Four Auto rows are defined explicitly, while the children below occupy rows 0 to 6
            // of this grid.
            GridStrecke2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridStrecke2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridStrecke2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridStrecke2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Each row places the caption in column 0, the editor in column 1 and the action
            // button in column 2.
            GridStrecke1.Children.Add(this.lblStrecke1, 0, 0);
            GridStrecke1.Children.Add(this.txtStrecke1, 1, 0);
            GridStrecke1.Children.Add(this.btnStrecke1Messen, 2, 0);

            GridStrecke2.Children.Add(this.lblStrecke2, 0, 0);
            GridStrecke2.Children.Add(this.txtStrecke2, 1, 0);
            GridStrecke2.Children.Add(this.btnStrecke2Messen, 2, 0);

            GridStrecke2.Children.Add(this.lblObjektDurchmesser, 0, 1);
            GridStrecke2.Children.Add(this.txtDurchmesser, 1, 1);
            GridStrecke2.Children.Add(this.btnDurchmesserWahl, 2, 1);

            GridStrecke2.Children.Add(this.lblKroneBeschriftung, 0, 2);
            GridStrecke2.Children.Add(this.txtKroneDurchmesser, 1, 2);
            GridStrecke2.Children.Add(this.btnKroneDurchmesserWahl, 2, 2);

            GridStrecke2.Children.Add(this.lblTraufHöheBeschriftung, 0, 3);
            GridStrecke2.Children.Add(this.txtTraufHöhe, 1, 3);
            GridStrecke2.Children.Add(this.btnTraufHöheWahl, 2, 3);

            GridStrecke2.Children.Add(this.lblBaumhöheBeschriftung, 0, 4);
            GridStrecke2.Children.Add(this.txtBaumhöhe, 1, 4);
            GridStrecke2.Children.Add(this.btnBaumhöheWahl, 2, 4);

            GridStrecke2.Children.Add(this.lblBaumartBeschriftung, 0, 5);
            GridStrecke2.Children.Add(this.txtBaumart, 1, 5);
            GridStrecke2.Children.Add(this.btnBaumArtBaumartWahl, 2, 5);

            GridStrecke2.Children.Add(this.lblSchnittwinkel, 0, 6);
            GridStrecke2.Children.Add(this.lblSchnittwinkelAusgabe, 1, 6);
            // The result message takes the value and button columns together, so longer messages
            // have room.
            Grid.SetColumnSpan(this.lblSchnittwinkelAusgabe, 2);
            #endregion

            // The vertical order follows the measuring order: P1, distance 1, P2, then the
            // remaining fields and Save.
            lay.Children.Add(btnP1Messen);
            lay.Children.Add(GridStrecke1);
            lay.Children.Add(btnP2Messen);
            lay.Children.Add(GridStrecke2);
            lay.Children.Add(btnSpeichern);
            lay.IsVisible = true;

            // Wrapped in a ScrollView so the whole form stays reachable when it is taller than the
            // screen.
            Content = new ScrollView { Content = lay };
            Title = WerkzeugBaumerfassung.Current.Bezeichnung;
        }

        /// <summary>
        /// The PropertyChanged subscription is added only when the object is created, so repeated
        /// Appearing events never attach the handler twice.
        /// </summary>
        private void FormularBaumerfassung_Appearing(object sender, EventArgs e)
        {
            if (_aktuelleBogenschnittBerechnung == null)
            {
                _aktuelleBogenschnittBerechnung = new BaumerfassungBerechnung();
                _aktuelleBogenschnittBerechnung.PropertyChanged += _aktuelleBogenschnittBerechnung_PropertyChanged;
            }
            // The calculation is assigned to the page and again to the three numeric fields that
            // carry explicit bindings; the refresh then sets button states from the current
            // values.
            BindingContext = _aktuelleBogenschnittBerechnung;
            txtStrecke1.BindingContext = _aktuelleBogenschnittBerechnung;
            txtStrecke2.BindingContext = _aktuelleBogenschnittBerechnung;
            txtDurchmesser.BindingContext = _aktuelleBogenschnittBerechnung;
            FormularAktualisieren();
        }
        #endregion

        #region Fenster schließen

        /// <summary>
        /// Save flow: check the diameter, replace the measured coordinate with the computed target
        /// point, fill and upsert the map's next step, then ask whether to start a new tree or
        /// close the page.
        /// </summary>
        private async void BtnSpeichern_Clicked(object sender, EventArgs e)
        {
            _log.TraceStart();

            BogenschnittErgebnis ergebnis = _aktuelleBogenschnittBerechnung.Ergebnis;

            _log.Debug("Ergebnis {@ergebnis}", ergebnis);

            // A trunk diameter of zero or less stops the save before anything is modified or
            // written.
            if (_aktuelleBogenschnittBerechnung.ObjektDurchmesser <= 0)
            {
                _log.Debug("Kein Stammdurchmesser angegeben");
                await DisplayAlert("", "Bitte Stammdurchmesser angeben um speichern zu können", "OK");
                return;
            }

            _log.Debug("Messergebnis {@Messergebnis}", _aktuelleBogenschnittBerechnung.Messergebnis);

            _log.Verbose("Übernehme berechnete Werte als gemessene Werte");
            // The step is stored with the computed ZielPunkt coordinates, not with the raw
            // position taken at P1 or P2.
            _aktuelleBogenschnittBerechnung.Messergebnis.GemesseneKoordinate = new EpochenUtmKoordinate3D(ergebnis.ZielPunkt.X,ergebnis.ZielPunkt.Y,ergebnis.ZielPunkt.Z);

            // The next step of the map form receives the tree; FülleBerechnungsschrittAsync fills
            // its values from the measurement result.
            var aktuellerSchritt = FormularKarte.Current.NächsterBerechnungsschritt;

            // Daten in Schritt füllen
            aktuellerSchritt.Werte = await Funktionen.FülleBerechnungsschrittAsync(aktuellerSchritt.Werte, _aktuelleBogenschnittBerechnung.Messergebnis);

            // Every SY input helper with a tree function overwrites SY and the remark and appends
            // the tree attribute fields. If several match, the last one's SY wins and the fields
            // are appended once per match. If none match, the values from
            // FülleBerechnungsschrittAsync stay.
            var erg = Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.SY.FindAll();

            foreach (Eingabehilfe_SY itm in erg)
            {
                if (itm.HatBaumfunktion())
                {
                    aktuellerSchritt.Werte.SY = itm.SY;
                    aktuellerSchritt.Werte.BEM = itm.Bezeichnung;

                    aktuellerSchritt.Werte.lstSachdaten.AddRange(_aktuelleBogenschnittBerechnung.ErstelleSachdatenFelder());

                    // SachdatenFeldBemerkung takes the helper's designation and returns the final
                    // remark, which is also logged.
                    aktuellerSchritt.Werte.BEM = _aktuelleBogenschnittBerechnung.SachdatenFeldBemerkung(aktuellerSchritt.Werte.BEM);
                    _log.Information(aktuellerSchritt.Werte.BEM);
                }
            }


            // The step is persisted first, then the save sound plays and the map redraws with the
            // new point.
            await Projektmanager.Instanz.UpsertBerechnungsschrittAsync(aktuellerSchritt, true);

            AudioManager.PlayAudio(AudioManager.eAudioFile.Speichern);

            FormularKarte.Current.Neuzeichnen();

            // Prepares the following step, without SY or remark, before the user decides how to
            // continue.
            await FormularKarte.Current.NächsteBerechnungssschrittErstellenOhneSyUndBemerkungAsync();

            // The choice is compared by item text; any other return value, including dismissing
            // the sheet, closes the page through DialogResult = true.
            var ergebenis = await GsActionSheet.DisplayActionSheetAsync(this, Title, null, null, new GsActionSheet.GsActionSheetItem("Neuen Baum erfassen") {Icon = Icons.Plus.Hell },
                                                                                                new GsActionSheet.GsActionSheetItem("Fenster schließen") { Icon = Icons.Close.Hell });
            if (ergebenis == "Neuen Baum erfassen")
            {
                // Clears both points, all distances and measurements and the species, then
                // refreshes the form so that only P1 can be measured again.
                _aktuelleBogenschnittBerechnung.Punkt1 = new Punkt();
                _aktuelleBogenschnittBerechnung.Punkt2 = new Punkt();
                _aktuelleBogenschnittBerechnung.Strecke1 = 0;
                _aktuelleBogenschnittBerechnung.Strecke2 = 0;
                _aktuelleBogenschnittBerechnung.ObjektDurchmesser = 0;
                _aktuelleBogenschnittBerechnung.KroneDurchmesser = 0;
                _aktuelleBogenschnittBerechnung.TraufHöhe = 0;
                _aktuelleBogenschnittBerechnung.Baumhöhe = 0;
                _aktuelleBogenschnittBerechnung.Baumart = "";
                FormularAktualisieren();
            }
            else
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// Builds the trunk choices by adding 0.1 from 0 while the value is at most 0.9 (ten
        /// entries), then appends 1, so the sheet shows eleven options.
        /// </summary>
        private async void btnDurchmesserWahl_Clicked(object sender, EventArgs e)
        {
            _log.TraceStart();

            List<double> listeMöglicherBaumdurchmesser = new List<double>();
            for (double i = 0; i <= 0.9; i += 0.1)
            {
                listeMöglicherBaumdurchmesser.Add(i);
            }
            listeMöglicherBaumdurchmesser.Add(1);

            // Each option is the number in the current culture followed by " Meter"; the parse
            // below removes those six trailing characters.
            var lstWahl = listeMöglicherBaumdurchmesser.Select(x => x.ToString() + " Meter").ToArray();

            var erg = await FormularKarte.Current.DisplayActionSheet("Ø Objekt wählen", "Abbruch", null, lstWahl);

            if ((erg != null) && (!String.IsNullOrWhiteSpace(erg)))
            {
                _log.Debug("Benutzerwahl: {0}", erg);

                double d = 0;

                // Example: "0.5 Meter" loses its last six characters to become "0.5" and parses to
                // 0.5. A returned text whose leading part is not a number fails TryParse and
                // leaves the diameter unchanged.
                if (double.TryParse(erg.Remove(erg.Length - 6, 6), out d))
                    _aktuelleBogenschnittBerechnung.ObjektDurchmesser = d;
            }
        }

        /// <summary>
        /// Crown choices are 0 followed by 5 to 20 in steps of 1, seventeen options in all, parsed
        /// the same way as the trunk diameter.
        /// </summary>
        private async void btnKroneWahl_Click(object sender, EventArgs e)
        {
            _log.TraceStart();

            List<double> lstAuswahlmöglichkeiten = new List<double>();

            lstAuswahlmöglichkeiten.Add(0);

            for (double i = 5; i <= 20; i += 1)
            {
                lstAuswahlmöglichkeiten.Add(i);
            }

            var lstWahl = lstAuswahlmöglichkeiten.Select(x => x.ToString() + " Meter").ToArray();

            var erg = await FormularKarte.Current.DisplayActionSheet("Ø Krone wählen", "Abbruch", null, lstWahl);

            if ((erg != null) && (!String.IsNullOrWhiteSpace(erg)))
            {
                _log.Debug("Benutzerwahl: {0}", erg);

                double d = 0;

                if (double.TryParse(erg.Remove(erg.Length - 6, 6), out d))
                    _aktuelleBogenschnittBerechnung.KroneDurchmesser = d;
            }
        }
        /// <summary>
        /// Eaves height choices run from 0 to 10 in steps of 1, eleven options, parsed by removing
        /// " Meter".
        /// </summary>
        private async void btnTraufeWahl_Click(object sender, EventArgs e)
        {
            _log.TraceStart();

            List<double> lstAuswahlmöglichkeiten = new List<double>();

            for (double i = 0; i <= 10; i += 1)
            {
                lstAuswahlmöglichkeiten.Add(i);
            }

            var lstWahl = lstAuswahlmöglichkeiten.Select(x => x.ToString() + " Meter").ToArray();

            var erg = await FormularKarte.Current.DisplayActionSheet("Traufhöhe wählen", "Abbruch", null, lstWahl);

            if ((erg != null) && (!String.IsNullOrWhiteSpace(erg)))
            {
                _log.Debug("Benutzerwahl: {0}", erg);

                double d = 0;

                if (double.TryParse(erg.Remove(erg.Length - 6, 6), out d))
                    _aktuelleBogenschnittBerechnung.TraufHöhe = d;
            }
        }

        /// <summary>
        /// Tree height choices are 0 followed by 10 to 30, twenty-two options, parsed by removing "
        /// Meter".
        /// </summary>
        private async void btnBaumHöheWahl_Click(object sender, EventArgs e)
        {
            _log.TraceStart();

            List<double> lstAuswahlmöglichkeiten = new List<double>();

            lstAuswahlmöglichkeiten.Add(0);

            for (double i = 10; i <= 30; i++)
            {
                lstAuswahlmöglichkeiten.Add(i);
            }

            var lstWahl = lstAuswahlmöglichkeiten.Select(x => x.ToString() + " Meter").ToArray();

            var erg = await FormularKarte.Current.DisplayActionSheet("Baumhöhe wählen", "Abbruch", null, lstWahl);

            if ((erg != null) && (!String.IsNullOrWhiteSpace(erg)))
            {
                _log.Debug("Benutzerwahl: {0}", erg);

                double d = 0;

                if (double.TryParse(erg.Remove(erg.Length - 6, 6), out d))
                    _aktuelleBogenschnittBerechnung.Baumhöhe = d;

            }
        }

        /// <summary>
        /// Ten fixed species names; the chosen text is assigned unchanged, because these entries
        /// carry no unit suffix to remove.
        /// </summary>
        private async void btnBaumArtWahl_Click(object sender, EventArgs e)
        {
            _log.TraceStart();

            List<string> lstAuswahlmöglichkeiten = new List<string>();

            lstAuswahlmöglichkeiten.Add("Laubbaum");
            lstAuswahlmöglichkeiten.Add("Nadelbaum");
            lstAuswahlmöglichkeiten.Add("Fichte");
            lstAuswahlmöglichkeiten.Add("Kiefer");
            lstAuswahlmöglichkeiten.Add("Rotbuche");
            lstAuswahlmöglichkeiten.Add("Eiche");
            lstAuswahlmöglichkeiten.Add("Lärche");
            lstAuswahlmöglichkeiten.Add("Tanne");
            lstAuswahlmöglichkeiten.Add("Hainbuche");
            lstAuswahlmöglichkeiten.Add("Linde");

            var lstWahl = lstAuswahlmöglichkeiten.Select(x => x.ToString()).ToArray();

            var erg = await FormularKarte.Current.DisplayActionSheet("Baumart wählen", "Abbruch", null, lstWahl);

            if ((erg != null) && (!String.IsNullOrWhiteSpace(erg)))
            {
                _log.Debug("Benutzerwahl: {0}", erg);

                _aktuelleBogenschnittBerechnung.Baumart = erg;

            }
        }

        #endregion

        #region Messen

        /// <summary>
        /// Messung P2
        /// </summary>
        private void BtnP2Messen_Clicked(object sender, EventArgs e)
        {
            // The synchronous click handler starts the async work through the shared
            // JoinableTaskFactory and does not wait for it. Without a GNSS antenna it shows an
            // alert and closes the map form instead of measuring.
            NorbeTiaLT.Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                if (App.Instance.GNSSAntenne != null)
                {
                    bool erggebnis = await _aktuelleBogenschnittBerechnung.Punkt2MessenAsync();
                  
                    if (erggebnis)
                    {
                        // After a successful P2 measurement, the Disto check and the distance 2
                        // handler run on the main thread, so the distance is measured at once when
                        // a Disto is connected.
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
                    await FormularKarte.Current.DisplayAlert(string.Empty,
                        "Sie sind mit keiner GNSS Antenne verbunden. Messen nicht möglich.", Texte.AllgemeinOK);
                    // Closes the map form, not only this page, when no antenna is available.
                    FormularKarte.Current.Close();
                }
            });
        }

        /// <summary>
        /// Messung P1
        /// </summary>
        private void BtnP1Messen_Clicked(object sender, EventArgs e)
        {
            // Same flow as for P2: measure P1 only when an antenna exists, then start distance 1
            // on the main thread if a Disto is connected.
            NorbeTiaLT.Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                if (App.Instance.GNSSAntenne != null)
                {
                  bool erggebnis =  await _aktuelleBogenschnittBerechnung.Punkt1MessenAsync();

                    if (erggebnis)
                    {
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            if (App.Instance.Disto.IstVerbunden)
                            {
                                // The handler is called with null sender and arguments; it uses
                                // neither.
                                btnStrecke1Messen_Click(null, null);
                            }
                        });
                    }
                }                
                else
                {
                    await FormularKarte.Current.DisplayAlert(string.Empty,
                        "Sie sind mit keiner GNSS Antenne verbunden. Messen nicht möglich.", Texte.AllgemeinOK);
                    FormularKarte.Current.Close();
                }
            });
        }

        /// <summary>
        /// Distanz Messen Strecke 1
        /// </summary>
        private async void btnStrecke1Messen_Click(object sender, EventArgs e)
        {
            _log.TraceStart();

           // No return value is used here; the new distance reaches the form through its binding
           // and the PropertyChanged handler.
           await _aktuelleBogenschnittBerechnung.Strecke1MessenAsync();
        }


        /// <summary>
        /// Distanz Messen Strecke 2
        /// </summary>
        private async void btnStrecke2Messen_Click(object sender, EventArgs e)
        {
            _log.TraceStart();

            // Same as distance 1, but for Strecke2 of the calculation.
            await _aktuelleBogenschnittBerechnung.Strecke2MessenAsync();
        }
        #endregion

        /// <summary>
        /// Every grid built with this gets the same three column widths, so the captions, values
        /// and buttons in both grids line up.
        /// </summary>
        private void SetGridColRow(ref Grid grid)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }



        #region Berechnung/Anzeige
        /// <summary>
        /// Any property change refreshes the controls and invalidates the shared canvas, so the map
        /// drawing follows the current values.
        /// </summary>
        private void _aktuelleBogenschnittBerechnung_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _log.TraceStart();

            FormularAktualisieren();

            GsTouchCanvasView.Current.InvalidateSurface();
        }

        /// <summary>
        /// Derives four chained flags; each can only be true if the one before it is. Example: P1
        /// defined, Strecke1 = 0, P2 defined gives P1Gemessen true and the other three false, so P2
        /// shows as not measured.
        /// </summary>
        private void FormularAktualisieren()
        {
            _log.TraceStart();

            // Queued on the main thread and not awaited; an exception inside is logged by the
            // catch below and never reaches the caller.
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    _log.Debug("Punkt1.IstDefiniert {0}", _aktuelleBogenschnittBerechnung.Punkt1.IstDefiniert());
                    _log.Debug("Strecke1 {0}", _aktuelleBogenschnittBerechnung.Strecke1);
                    _log.Debug("Punkt2.IstDefiniert {0}", _aktuelleBogenschnittBerechnung.Punkt2.IstDefiniert());
                    _log.Debug("Strecke2 {0}", _aktuelleBogenschnittBerechnung.Strecke2);

                    bool P1Gemessen = false;
                    bool Strecke1Gemessen = false;
                    bool P2Gemessen = false;
                    bool Strecke2Gemessen = false;

                    if (_aktuelleBogenschnittBerechnung.Punkt1.IstDefiniert())
                    {
                        P1Gemessen = true;
                        // A distance counts as measured only when it is greater than zero, so a
                        // value of zero, such as the one the reset sets, means not yet measured.
                        if (_aktuelleBogenschnittBerechnung.Strecke1 > 0)
                        {
                            Strecke1Gemessen = true;

                            if (_aktuelleBogenschnittBerechnung.Punkt2.IstDefiniert())
                            {
                                P2Gemessen = true;
                                if (_aktuelleBogenschnittBerechnung.Strecke2 > 0)
                                {
                                    Strecke2Gemessen = true;
                                }
                            }
                        }
                    }

                    // P1 is always enabled; green with a check icon once measured, orange with a
                    // plus icon before that.
                    btnP1Messen.IsEnabled = true;
                    btnP1Messen.BackgroundColor = P1Gemessen ? Farben.Grün : Farben.Orange;
                    btnP1Messen.Icon = P1Gemessen ? Icons.Haken.Hell : Icons.Plus.Dunkel;
                    btnP1Messen.TextColor = Farben.TextFarbeHell;

                    // Distance 1 (button and field) becomes usable only after P1; its colours show
                    // whether a distance greater than zero exists.
                    btnStrecke1Messen.IsEnabled = P1Gemessen;
                    txtStrecke1.IsEnabled = P1Gemessen;
                    btnStrecke1Messen.BackgroundColor = Strecke1Gemessen ? Farben.Grün : Farben.Orange;
                    btnStrecke1Messen.TextColor = Strecke1Gemessen ? Farben.TextFarbeHell : Farben.TextFarbeDunkel;
                    if (P1Gemessen)
                    {
                        btnStrecke1Messen.Icon = Strecke1Gemessen ? Icons.DistoAn.Hell : Icons.DistoAn.Dunkel;
                    }
                    else
                    {
                        // Before P1 exists, the disabled distance button keeps the light icon.
                        btnStrecke1Messen.Icon = Icons.DistoAn.Hell;
                    }

                    btnP2Messen.IsEnabled = Strecke1Gemessen;
                    btnP2Messen.BackgroundColor = P2Gemessen ? Farben.Grün : Farben.Orange;
                    btnP2Messen.Icon = P2Gemessen ? Icons.Haken.Hell : Icons.Plus.Dunkel;
                    // P2's text colour follows whether P2 is enabled (Strecke 1 measured), not
                    // whether P2 itself is measured.
                    btnP2Messen.TextColor = Strecke1Gemessen ? Farben.TextFarbeHell : Farben.TextFarbeDunkel;

                    // Distance 2 becomes usable only after P2 counts as measured, mirroring the
                    // rules for distance 1.
                    btnStrecke2Messen.IsEnabled = P2Gemessen;
                    txtStrecke2.IsEnabled = P2Gemessen;
                    btnStrecke2Messen.BackgroundColor = Strecke2Gemessen ? Farben.Grün : Farben.Orange;
                    btnStrecke2Messen.TextColor = Strecke2Gemessen ? Farben.TextFarbeHell : Farben.TextFarbeDunkel;
                    if (P2Gemessen)
                    {
                        btnStrecke2Messen.Icon = Strecke2Gemessen ? Icons.DistoAn.Hell : Icons.DistoAn.Dunkel;
                    }
                    else
                    {
                        btnStrecke2Messen.Icon = Icons.DistoAn.Hell;
                    }

                    // Saving is blocked while the result reports a warning or error, except when a
                    // debugger is attached, which forces the button on.
                    btnSpeichern.IsEnabled = !_aktuelleBogenschnittBerechnung.Ergebnis.WarnungFehler;
                    if (System.Diagnostics.Debugger.IsAttached)
                        btnSpeichern.IsEnabled = true;

                    // The result message is always shown; its colour signals whether saving is
                    // possible.
                    lblSchnittwinkelAusgabe.Text = _aktuelleBogenschnittBerechnung.Ergebnis.Meldung;

                    if (_aktuelleBogenschnittBerechnung.Ergebnis.WarnungFehler)
                    {
                        lblSchnittwinkelAusgabe.TextColor = Farben.Rot;
                    }
                    else
                    {
                        lblSchnittwinkelAusgabe.TextColor = Farben.Grün;
                    }
                }
                catch (Exception ex)
                {
                    // Logs the error only; the form keeps whatever state the controls had before
                    // the failure.
                    _log.Error(ex);
                }
            });
        }
        #endregion

        /// <summary>
        /// Overrides the background of both point buttons; the next FormularAktualisieren call sets
        /// them back to green or orange.
        /// </summary>
        public void SetStatusColor(Color StatusbarColor)
        {
            btnP1Messen.BackgroundColor = StatusbarColor;
            btnP2Messen.BackgroundColor = StatusbarColor;
        }
    }
}
