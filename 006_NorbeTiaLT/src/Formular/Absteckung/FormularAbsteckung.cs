/*
 * Stake-out page for one point, showing horizontal accuracy, the point number, a start-measurement
 * button, a direction control for the given Lage, and a map. The constructor builds the view,
 * binds the page to the Punkt and wires the button. OnAppearing hooks the GNSS antenna's epoch
 * event; OnDisappearing unhooks it and restores the map's auto-centering, which the page turns off
 * while it is built. Each completed epoch with a positive UTM Y zooms the map once to the point
 * whenever _zentrieren is set. A valid, uncancelled measurement is stored as a BSA_NMEA_ST
 * calculation step under the point's number.
 */
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Editors;
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Treiber;
using NorbeTia.Treiber.NMEA;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Einstellungen.Eingabehilfen;
using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using Serilog;
using Serilog.Events;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using IXRITRA.XF.Controls;

namespace NorbeTiaLT.Formular.Absteckung
{
    /// <summary>
    /// Formular für Absteckungen
    /// </summary>
    class FormularAbsteckung : GsMobileLitePage
    {
        private Punkt _aktuellerPunkt;
        private Lage _aktuelleLage;

        public FormularAbsteckung(Punkt Punkt, Lage Lage) : base()
        {
            _aktuellerPunkt = Punkt;
            _aktuelleLage = Lage;
            // ViewLaden must run before the binding and the Clicked hookup. It creates
            // btnPunktnummer, whose PNR binding resolves against the Punkt set as BindingContext
            // next, and btnMessungStarten, which is null until then.
            ViewLaden();

            BindingContext = Punkt;

            btnMessungStarten.Clicked += BtnMessungStarten_Clicked;
        }

        private ToolbarItem btnEpochen;
        private ctrlDOP_horizontal ctrlGenauigkeit;
        private GsMobileButton btnPunktnummer;
        private GsMobileButton btnMessungStarten;
        private ctrlAbsteckungRichtung controlAbsteckungsRichtung;

        private GsGrafik grafik;
        private StackLayout stackContainer;

        private double _nordKorrektur = 0;

        /// <summary>
        /// One-shot request to zoom to the stake-out point on the next usable epoch. It is set by
        /// the centre toolbar button and on first appearance, and cleared once the zoom has been
        /// started.
        /// </summary>
        private bool _zentrieren = true;
        /// <summary>
        /// The map's own auto-centering setting, saved in ViewLaden and written back in
        /// OnDisappearing.
        /// </summary>
        private bool _karteAufPositionZentrieren = false;

        #region Formular Initialisierung

        private void ViewLaden()
        {
            // The epoch toolbar item exists only when automatic ending is enabled at construction;
            // its text shows the current epoch count.
            if (Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Messung_automatisch_beenden)
            {
                btnEpochen = new ToolbarItem($"{Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Messung_automatisch_beenden_Epochen} {Texte.EpochenKurz}", null, () =>
                                               {
#pragma warning disable VSTHRD110 // Observe result of async calls
                                                   Konstanten.JoinableTaskFactory.RunAsync(async () =>
                                                    {
                                                        // Checked again on each tap, since the setting is
                                                        // read at that moment rather than when the page was
                                                        // built.
                                                        if (Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Messung_automatisch_beenden)
                                                        {
                                                            var intEpoch = await Funktionen.EpochenWählenAsync();

                                                            // Only a positive choice is stored; 0 or less leaves
                                                            // both the setting and the label unchanged.
                                                            if (intEpoch > 0)
                                                            {
                                                                Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Messung_automatisch_beenden_Epochen = intEpoch;
                                                                btnEpochen.Text = $"{intEpoch} {Texte.EpochenKurz}";
                                                            }
                                                        }
                                                    });
#pragma warning restore VSTHRD110 // Observe result of async calls
                                               }, ToolbarItemOrder.Default, 0);
                ToolbarItems.Add(btnEpochen);

            }

            ToolbarItems.Add(new ToolbarItem(Texte.AbsteckungToolBarZentrieren, Icons.FixQualität.Hell, () =>
            {
                _zentrieren = true;
            }, ToolbarItemOrder.Default, 0));

            Title = "Absteckung";

            // Children stack top to bottom: accuracy, label, point number, start button, direction
            // control, and then the map filling the remaining height.
            stackContainer = new StackLayout
            {
                Margin = new Thickness(10, 0, 10, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            ctrlGenauigkeit = new Controls.ctrlDOP_horizontal()
            {
                Margin = 10,
                MinimumHeightRequest = Größen.HorizontalDopHeight,
                HeightRequest= Größen.HorizontalDopHeight
            };
            stackContainer.Children.Add(ctrlGenauigkeit);

            stackContainer.Children.Add(new GsLabel
            {
                TextColor = Farben.TextFarbeHell,
                Text = Texte.PunktPunktnummerLang,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            });

            btnPunktnummer = new GsMobileButton(Farben.ControlHintergrundfarbe, NamedSize.Large)
            {
                Text = "",
                HeightRequest = Größen.GroßerButton,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button))
            };
            stackContainer.Children.Add(btnPunktnummer);

            // Binding für Punktnummer setzen.
            btnPunktnummer.SetBinding(DevExpress.XamarinForms.Editors.SimpleButton.TextProperty, new Binding("PNR"));


            btnMessungStarten = new GsMobileButton(Farben.AkzentFarbe, NamedSize.Large)
            {
                Margin = new Thickness(0, 14, 0, 0),
                HeightRequest = Größen.GroßerButton,
                VerticalOptions = LayoutOptions.Center,
                Text = Texte.MessungStarten
            };
            stackContainer.Children.Add(btnMessungStarten);

            controlAbsteckungsRichtung = new ctrlAbsteckungRichtung(_aktuelleLage);
            stackContainer.Children.Add(controlAbsteckungsRichtung);

            grafik = new GsGrafik(this)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // With it turned off, centering is left to the zoom to the stake-out point in
            // GPSHandler_OnEpochComplete.
            _karteAufPositionZentrieren = grafik.Karte.KarteAufPositionZentrieren;
            grafik.Karte.KarteAufPositionZentrieren = false;

            stackContainer.Children.Add(grafik);

            Content = stackContainer;
        }


        #endregion Formular Initialisierung ENDE

        private bool _FirstAppearing = true;

        private async Task PositionierenAsync()
        {

            // Runs only on the first appearance; later appearances keep the binding and do not
            // request centering again.
            if (_FirstAppearing)
            {
                // Short delay before binding the accuracy control to the antenna, which may be
                // null.
                await Task.Delay(50);
                ctrlGenauigkeit.BindingContext = App.Instance.GNSSAntenne;
                _zentrieren = true;
                _FirstAppearing = false;

                // A position whose ALT is exactly 0 tints the point number button text.
                if (_aktuelleLage.ALT == 0)
                    btnPunktnummer.TextColor = Color.FromHex("#D69D76");
            }
        }

        protected override void OnAppearing()
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                base.OnAppearing();

                // Permission and unsupported-feature exceptions are swallowed so that the page
                // still opens.
                try
                {
                    // Without an antenna the start button is disabled and no epoch handler is
                    // attached, though PositionierenAsync still runs.
                    if (App.Instance.GNSSAntenne == null)
                        btnMessungStarten.IsEnabled = false;
                    else
                    {

                        // Subscribed on every appearance and removed in OnDisappearing, so each
                        // visible period holds one subscription.
                        App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete += GPSHandler_OnEpochComplete;
                        btnMessungStarten.IsEnabled = true;
                    }
                    await PositionierenAsync();
                }
                catch (Xamarin.Essentials.PermissionException)
                {
                }
                catch (Xamarin.Essentials.FeatureNotSupportedException)
                {
                }
            });
        }

        private void BtnMessungStarten_Clicked(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                // A null result, or one that is invalid or cancelled, is discarded without storing
                // anything.
                var messung = await Funktionen.GNSSMessungStartenAsync(this);
                if (messung != null)
                {
                    if (messung.IstGültig && !messung.IstAbgebrochen)
                    {
                        string PNR = _aktuellerPunkt.PNR;
                        // Fetches the next BSA_NMEA_ST step for this point number and fills its
                        // values from the measurement. P1 is set afterwards, so the stored step
                        // carries the stake-out point's number regardless of what the filling
                        // wrote there.
                        var Schritt = await Projektmanager.Instanz.GetNächsterBerechnungsschrittAsync(Typdefinitionen_BS.BSA_NMEA_ST, string.Empty, string.Empty, string.Empty, PNR);
                        Schritt.Werte = await Funktionen.FülleBerechnungsschrittAsync(Schritt.Werte, messung);
                        Schritt.Werte.P1 = PNR;
                        await Projektmanager.Instanz.UpsertBerechnungsschrittAsync(Schritt, true);
                    }
                }
            });
        }

        /// <summary>
        /// Event der aufgerufen wird wenn das Formular geschlossen wird.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The antenna or its handler may be null here, in which case there is nothing to
            // unhook.
            if (App.Instance.GNSSAntenne?.GPSHandler != null)
                App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete -= GPSHandler_OnEpochComplete;


            grafik.Karte.KarteAufPositionZentrieren = _karteAufPositionZentrieren;
        }


        /// <summary>
        /// Wird nach jeder vollständigen GNSS-Epoche aufgerufen
        /// </summary>
        private void GPSHandler_OnEpochComplete(object sender, GPSHandler.GPSEpocheCompletedEventArgs e)
        {
            // Epochs with a UTM Y of 0 or less are ignored.
            if (e.Value.UtmKoordinate.Y > 0)
            {

                // _zentrieren and the map are only touched on the main thread; the returned task
                // is not awaited.
                Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() =>
                {
                    if (_zentrieren)
                    {
#pragma warning disable VSTHRD110 // Observe result of async calls
                        Konstanten.JoinableTaskFactory.RunAsync(async () =>
                        {
                            // The zoom target is the stake-out point's map coordinate, not the
                            // received position; the epoch only triggers the zoom.
                            await grafik.Karte.ZoomToAsync(_aktuellerPunkt.GetGrafikKoordinate(), -1);
                        });
#pragma warning restore VSTHRD110 // Observe result of async calls
                        // Cleared right after the zoom starts, so later epochs do not zoom again
                        // until the centre button sets it.
                        _zentrieren = false;
                    }

                });


            }
        }
    }
}
