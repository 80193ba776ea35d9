using NorbeTia.Datenbank.Projekt;
using NorbeTia.Treiber.NMEA;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Formular;
using NorbeTiaLT.KartenZeichnen.Werkzeuge;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Absteckung.Linien;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Absteckung.Punkte;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Bogenschnitt;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Linienerfassung;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.PunktMessen;
using NorbeTiaLT.KartenZeichnen.WMS;
using NorbeTiaLT.Klassen;
using IXRITRA.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static NorbeTiaLT.Klassen.Konstanten;

namespace NorbeTiaLT.KartenZeichnen
{
    /// <summary>
    /// Die Karte (Route "karte"): die gemeinsame Zeichenfläche, darüber und darunter die Bedienfelder
    /// der Kartenwerkzeuge (immer nur eines sichtbar), rechts oben Knöpfe für Position, Hintergrundkarte
    /// und IMU. Die GNSS-Position jeder Epoche wird als Positionsmarke gezeichnet.
    /// </summary>
    public class FormularKarte : GsMobileLitePage
    {
        private readonly Serilog.ILogger _log = App.Log.ForContext<FormularKarte>();

        public static FormularKarte Current { get; private set; }

        private readonly GsGrafik _grafik;
        private readonly GsMobileButton btnPosition;
        private readonly GsMobileButton btnHintergrund;

        /// <summary>
        /// IMU ein/aus (die Einstellungen sperren ihn bei Antennenhöhe 0)
        /// </summary>
        public GsMobileButton btnImu;

        private bool _erstesErscheinen = true;
        private GPSHandler _gpsHandler;

        public FormularKarte()
        {
            Current = this;
            Title = "Karte";

            _grafik = new GsGrafik(this);

            var gridTop = new Grid { RowSpacing = 0 };
            var gridBottom = new Grid { RowSpacing = 0 };
            foreach (var werkzeug in IAktivKartenWerkzeug.GetKartenwerkzeuge())
            {
                // the panels belong to the tools (one each): a map page opened again takes them from the previous one
                foreach (var v in new[] { werkzeug.TopControl, werkzeug.BottomControl })
                    (v?.Parent as Layout<View>)?.Children.Remove(v);
                if (werkzeug.TopControl != null) gridTop.Children.Add(werkzeug.TopControl);
                if (werkzeug.BottomControl != null) gridBottom.Children.Add(werkzeug.BottomControl);
            }

            btnPosition = new GsMobileButton { Text = "Position", WidthRequest = Größen.GroßerButton * 2, HeightRequest = Größen.KleinerButton };
            btnPosition.Clicked += (s, e) => GsTouchCanvasView.Current.KarteAufPositionZentrieren = true;
            btnHintergrund = new GsMobileButton { Text = "Hintergrund", WidthRequest = Größen.GroßerButton * 2, HeightRequest = Größen.KleinerButton };
            btnHintergrund.Clicked += (s, e) => _ = Konstanten.JoinableTaskFactory.RunAsync(HintergrundWählenAsync);
            btnImu = new GsMobileButton { Text = "IMU", WidthRequest = Größen.GroßerButton * 2, HeightRequest = Größen.KleinerButton };
            btnImu.Clicked += (s, e) => _ = Konstanten.JoinableTaskFactory.RunAsync(ImuUmschaltenAsync);

            var knöpfe = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(5),
                Children = { btnPosition, btnHintergrund, btnImu }
            };

            // panels and map stacked: a grid would measure its auto rows with the page's height, which the line
            // stake-out's panel (star rows in a horizontal stack) takes whole; the map takes the room left
            var gridKarte = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, Children = { _grafik, knöpfe } };
            Content = new StackLayout { Spacing = 0, Children = { gridTop, gridKarte, gridBottom } };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Current = this;
            ImuKnopfAktualisieren();
            if (_gpsHandler != null) _gpsHandler.OnEpochComplete -= Epoche;
            _gpsHandler = App.Instance.GNSSAntenne?.GPSHandler;
            if (_gpsHandler != null) _gpsHandler.OnEpochComplete += Epoche;

            if (_erstesErscheinen)
            {
                _erstesErscheinen = false;
                _ = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                {
                    try
                    {
                        // A step not yet stored (a new project's, else the tools' next step of a map opened before) stays the next step.
                        var schritt = Projektmanager.Instanz.AktuellerSchritt;
                        if (schritt?.ID != 0) schritt = NächsterBerechnungsschritt;
                        if (schritt != null && schritt.ID == 0 && schritt.Werte != null)
                            NächstenSchrittSetzen(schritt);
                        else
                            await NächsteBerechnungssschrittErstellenAsync();
                        WerkzeugZeigen(typeof(KartenWerkzeugNächsterBerechnungsschrittMessung));

                        var letztes = Projektmanager.Instanz.GrafikAnzeige.GrafikObjekte.LastOrDefault();
                        if (letztes != null) await letztes.ZoomToAsync();
                        else Neuzeichnen();
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex);
                    }
                });
            }
            else
            {
                Neuzeichnen();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (_gpsHandler != null) _gpsHandler.OnEpochComplete -= Epoche;
            _gpsHandler = null;
        }

        /// <summary>
        /// Setzt die Positionsmarke auf die UTM-Position jeder Epoche.
        /// </summary>
        private void Epoche(object sender, GPSHandler.GPSEpocheCompletedEventArgs e)
        {
            var k = e.Value?.UtmKoordinate;
            if (k != null && k.Y > 0)
                Projektmanager.Instanz.GrafikAnzeige.AktuellePosition.Schwerpunkt = GrafikAnzeige.GetGrafikKoordinate((decimal)k.X, (decimal)k.Y);
        }

        /// <summary>
        /// Der nächste zu messende Berechnungsschritt (Bindung des Messfeldes)
        /// </summary>
        public Berechnungsschritt NächsterBerechnungsschritt => KartenWerkzeugNächsterBerechnungsschrittMessung.Current?.NächsterBerechnungsschritt;

        /// <summary>
        /// Legt nach dem Speichern/Verwerfen den nächsten Schritt an (Punktnummer + 1, SY und BEM bleiben).
        /// </summary>
        public Task NächsteBerechnungssschrittErstellenAsync() => NächstenSchrittErstellenAsync(true);

        public Task NächsteBerechnungssschrittErstellenOhneSyUndBemerkungAsync() => NächstenSchrittErstellenAsync(false);

        private async Task NächstenSchrittErstellenAsync(bool mitSyUndBemerkung)
        {
            var alt = NächsterBerechnungsschritt ?? Projektmanager.Instanz.AktuellerSchritt;
            var w = alt?.Werte;
            var neu = await Projektmanager.Instanz.GetNächsterBerechnungsschrittAsync(Typdefinitionen_BS.Messung,
                w?.OA ?? string.Empty,
                mitSyUndBemerkung ? w?.SY ?? string.Empty : string.Empty,
                mitSyUndBemerkung ? w?.BEM ?? string.Empty : string.Empty,
                w?.P1 ?? string.Empty);
            if (neu != null)
                NächstenSchrittSetzen(neu);
        }

        /// <summary>
        /// Bindet den nächsten Schritt an jedes Werkzeug, das mit ihm misst (der Bogenschnitt speichert sein Ziel in ihn; seine Eingaben binden seine eigene Berechnung).
        /// </summary>
        private static void NächstenSchrittSetzen(Berechnungsschritt schritt)
        {
            KartenWerkzeugNächsterBerechnungsschrittMessung.Current.BindingContext = schritt;
            GrafikBasisWerkzeugLinienErfassung.Current.BindingContext = schritt;
            GrafikBasisWerkzeugLiveLinienAbsteckung.Current.BindingContext = schritt;
            GrafikBasisWerkzeugBogenschnitt.Current.BindingContext = schritt;
        }

        public void Neuzeichnen()
        {
            GsTouchCanvasView.Current.InvalidateSurface();
        }

        /// <summary>
        /// Zeigt das Kartenwerkzeug dieses Typs, alle anderen werden verborgen.
        /// </summary>
        public void WerkzeugZeigen(Type werkzeugTyp)
        {
            _log.Debug("WerkzeugZeigen {0}", werkzeugTyp.Name);
            var werkzeuge = IAktivKartenWerkzeug.GetKartenwerkzeuge();
            foreach (var w in werkzeuge.Where(x => x.GetType() != werkzeugTyp && x.Sichtbar))
                w.Sichtbar = false;
            foreach (var w in werkzeuge.Where(x => x.GetType() == werkzeugTyp))
                w.Sichtbar = true;
            Neuzeichnen();
        }

        public void BerechnungsschrittAnzeigen(Berechnungsschritt schritt)
        {
            WerkzeugZeigen(typeof(KartenWerkzeugNächsterBerechnungsschrittMessung));
            KartenWerkzeugNächsterBerechnungsschrittMessung.Current.BerechnungsschrittAnzeigen(schritt);
            if (schritt.Werte.X.HasValue && schritt.Werte.Y.HasValue && schritt.Werte.X > 0)
                _ = GsTouchCanvasView.Current.ZoomToAsync(GrafikAnzeige.GetGrafikKoordinate(schritt.Werte.X.Value, schritt.Werte.Y.Value));
        }

        /// <summary>
        /// Steckt den Punkt des Schrittes (nach Punktnummer) mit der Live-Absteckung ab.
        /// </summary>
        public async Task BerechnungsschrittAbsteckenAsync(Berechnungsschritt schritt)
        {
            var punkt = await Projektmanager.Instanz.AktivesProjekt.Punkte.GetAsync(schritt.Werte.P1);
            if (punkt != null)
                PunktAbstecken(punkt);
            else
                await DisplayAlert(string.Empty, $"Punkt {schritt.Werte.P1} ist nicht gespeichert.", Texte.AllgemeinOK);
        }

        public void PunktAbstecken(Punkt punkt)
        {
            GrafikBasisWerkzeugLivePunktAbsteckung.Current.Punkt = punkt;
            WerkzeugZeigen(typeof(GrafikBasisWerkzeugLivePunktAbsteckung));
            _ = GsTouchCanvasView.Current.ZoomToAsync(punkt.GetGrafikKoordinate());
        }

        public void LinieAbstecken(GrafikBasisLinienSkizze skizze)
        {
            GrafikBasisWerkzeugLiveLinienAbsteckung.Current.Skizze = skizze;
            WerkzeugZeigen(typeof(GrafikBasisWerkzeugLiveLinienAbsteckung));
        }

        public void NeuPunktlisteAnzeigen()
        {
            _ = Navigation.PushAsync(new Formular.Punktlisten.FormularNeuPunktListe());
        }

        public void AltPunktlisteAnzeigen()
        {
            _ = Navigation.PushAsync(new Formular.Punktlisten.FormularAltPunktListe());
        }

        /// <summary>
        /// Hintergrundkarte wählen: die WMS-Dienste des Bundeslandes der Position ("Keine" zuerst).
        /// </summary>
        private async Task HintergrundWählenAsync()
        {
            var bundesland = await Funktionen.GetAktuellesBundeslandAsync() ?? new Bundesland(string.Empty, string.Empty);
            var dienste = bundesland.GetWMS_Dienste();
            var wahl = await DisplayActionSheet("Hintergrundkarte", Einstellungen.Konstanten.ABBRUCH, null, dienste.Select(x => x.Bezeichnung).ToArray());
            var dienst = dienste.FirstOrDefault(x => x.Bezeichnung == wahl);
            if (dienst != null)
                await GsTouchCanvasView.Current.SetMapAsync(dienst);
        }

        private async Task ImuUmschaltenAsync()
        {
            var antenne = App.Instance.GNSSAntenne;
            bool an = !Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.ImuVerwenden;
            Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.ImuVerwenden = an;
            if (antenne != null && antenne.HatImu) await antenne.SetImuVerwendenAsync(an);
            ImuKnopfAktualisieren();
        }

        private void ImuKnopfAktualisieren()
        {
            bool an = Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.ImuVerwenden;
            btnImu.Text = an ? "IMU an" : "IMU aus";
            btnImu.BackgroundColor = an ? Farben.Grün : Farben.ControlHintergrundfarbe2;
        }
    }
}
