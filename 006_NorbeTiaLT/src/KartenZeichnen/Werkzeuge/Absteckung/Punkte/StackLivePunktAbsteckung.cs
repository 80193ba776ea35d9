/*
 * Shows live stake-out differences between the current GNSS position and a chosen target point,
 * along with a compass-driven north arrow and an arrow pointing toward the target. The constructor
 * builds a four-column grid of arrow images above value labels, plus a position line across the
 * full width. Start picks the target's Lage, shows its coordinates and height, subscribes to GNSS
 * epochs and compass changes, then starts the compass; Stop ends the compass and removes both
 * subscriptions. The GNSS handler stores the bearing to the target in NordKorrektur, and the
 * compass handler adds it to the rotation of the target arrow, with both handlers updating the
 * view on the main thread.
 */
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.XF.Controls;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Absteckung.Punkte
{
    /// <summary>
    /// Zeigt die Absteckdifferenzen zum Zielpunkt live an.
    /// </summary>
    internal class StackLivePunktAbsteckung : StackLayout
    {
        /// <summary>
        /// Top-row images: imgDeltaL and imgDeltaQ swap their icon with the sign of the
        /// differences, while the two direction images only change their rotation.
        /// </summary>
        private Image imgDeltaL;
        private Image imgDeltaQ;
        private Image imgRichtungPunkt;
        private Image imgRichtungNorden;
        private Label lblNord;
        private Label lblDeltaL;
        private Label lblDeltaQ;
        private GsLabel lblPosition;
        private Label lblCompass;

        /// <summary>
        /// Bearing to the target in degrees, written by the GNSS handler and read by the compass
        /// handler; until the first epoch with positive Y it stays 0, so the target arrow turns
        /// exactly like the north arrow.
        /// </summary>
        private double NordKorrektur = 0;

        /// <summary>
        /// aktive Lage vom Zielpunkt
        /// </summary>
        private NorbeTia.Datenbank.Projekt.Lage AktuelleLage;

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="StackLivePunktAbsteckung"/> Klasse.
        /// </summary>
        public StackLivePunktAbsteckung()
        {
            Orientation = StackOrientation.Vertical;
            HorizontalOptions = LayoutOptions.CenterAndExpand;

            // Each of the four equal columns pairs an image in row 0 with a label in row 1: north,
            // cross difference, longitudinal difference, and target direction with distance.
            var Raster = new Grid();
            Raster.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Raster.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Raster.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Raster.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Raster.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Raster.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            
            imgDeltaL = new Image
            {
                Source = Icons.PfeilHoch.Farbig,
                HorizontalOptions = LayoutOptions.Center
            };
            imgDeltaQ = new Image
            {
                Source = Icons.PfeilLinks.Farbig,
                HorizontalOptions = LayoutOptions.Center
            };
            // Both direction images start with the same north-arrow icon and differ only through
            // the rotation set in Kompass_PropertyChanged.
            imgRichtungPunkt = new Image
            {
                Source = Icons.Nordpfeil.Farbig,
                HorizontalOptions = LayoutOptions.Center
            };
            imgRichtungNorden = new Image
            {
                Source = Icons.Nordpfeil.Farbig,
                HorizontalOptions = LayoutOptions.Center
            };

            lblNord = new GsLabel
            {
                Text = "N",
                TextColor = Farben.TextFarbeHell,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                FontFamily = "CascadiaCode"
            };
            lblDeltaQ = new GsLabel
            {
                Text = Texte.AbsteckungDQ,
                TextColor = Farben.TextFarbeHell,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                FontFamily = "CascadiaCode"
            };
            lblDeltaL = new GsLabel
            {
                Text = Texte.AbsteckungDL,
                TextColor = Farben.TextFarbeHell,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                FontFamily = "CascadiaCode"
            };
            // Later holds the straight-line distance to the target, or "nv." when the device has
            // no compass.
            lblCompass = new GsLabel
            {
                Text = Texte.AbsteckungDL,
                TextColor = Farben.TextFarbeHell,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                FontFamily = "CascadiaCode"
            };


            #region Rasteraufbau

            Raster.Children.Add(imgRichtungNorden, 0, 0);
            Raster.Children.Add(imgDeltaQ, 1, 0);
            Raster.Children.Add(imgDeltaL, 2, 0);
            Raster.Children.Add(imgRichtungPunkt, 3, 0);       

            Raster.Children.Add(lblNord, 0, 1);
            Raster.Children.Add(lblDeltaQ, 1, 1);
            Raster.Children.Add(lblDeltaL, 2, 1);
            Raster.Children.Add(lblCompass, 3, 1);

            lblPosition = new GsLabel
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Farben.TextFarbeHell,
                Margin = new Thickness(0)
            };
            lblPosition.FontFamily = "CascadiaCode";
            // The position line goes into row index 2 and spans all four columns.
            Raster.Children.Add(lblPosition, 0, 2);
            Grid.SetColumnSpan(lblPosition, 4);

            #endregion


            Children.Add(Raster);            
        }


        /// <summary>
        /// Startet den Prozess
        /// </summary>
        public async void Start(NorbeTia.Datenbank.Projekt.Punkt punkt)
        {
            // Rejects a missing point before AktuelleLage is chosen, since the GNSS handler reads
            // that Lage on every epoch.
            if (punkt == null) throw new ArgumentNullException(nameof(punkt));

            #region aktuelle Lage vom Punkt bestimmen

            // A single Lage is taken as is; otherwise the first one with ALT == 0 wins, and the
            // first entry is the fallback when none matches.
            if (punkt.Lagen.Count == 1)
            {
                AktuelleLage = punkt.Lagen[0];
            }
            else
            {
                AktuelleLage = punkt.Lagen.Where(x => x.ALT == 0).FirstOrDefault();
                if (AktuelleLage == null)
                    AktuelleLage = punkt.Lagen[0];
            }

            #endregion
            

            #region Position einblenden

            // Y comes before X, each with three decimals and two spaces between them, e.g. Y
            // 512345.12345 shows as "512345.123"; the first height from the standard Hst is
            // appended with "m" only when the list is non-empty.
            string txt = AktuelleLage.Y.ToString("F3") + "  " + AktuelleLage.X.ToString("F3");
            var hoehen = await Klassen.Projektmanager.Instanz.AktivesProjekt.Hoehen.GetAsync(punkt, Klassen.Projektmanager.Instanz.GetStandardHst());
            if (hoehen != null && hoehen.Any()) txt += "  " + hoehen[0].Z.ToString("F3") + "m";
            lblPosition.Text = txt;

            #endregion

            // The handlers are attached before StartAsync so the first compass change already
            // reaches Kompass_PropertyChanged; GNSS is skipped without an antenna, and a second
            // Start without Stop attaches each handler once more.
            Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                try
                {
                    if (App.Instance.GNSSAntenne != null) App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete += GPSHandler_OnEpochComplete;
                    Klassen.Kompass.Current.PropertyChanged += Kompass_PropertyChanged;
                    await Klassen.Kompass.Current.StartAsync();
                }
                catch (FeatureNotSupportedException)
                {
                    // Only the start fails here; the PropertyChanged subscription made just before
                    // stays in place until Stop.
                    lblCompass.Text = "nv.";
                }
            });
        }

        private void Kompass_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other compass properties are ignored, so only GitterNord changes move the arrows.
            if (e.PropertyName == "GitterNord")
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // Screen rotation is the negative heading: GitterNord 90 gives 270, and 0
                    // gives 360, which is folded to 0; adding NordKorrektur 50 to a heading of 30
                    // gives 330 + 50 = 380, reduced once to 20.
                    double winkel = 360 - Klassen.Kompass.Current.GitterNord;
                    if (winkel == 360) winkel = 0;
                    imgRichtungNorden.Rotation = winkel;
                    winkel += NordKorrektur;
                    if (winkel > 360) winkel -= 360;
                    imgRichtungPunkt.Rotation = winkel;                    
                });
            }
        }

        private void GPSHandler_OnEpochComplete(object sender, NorbeTia.Treiber.NMEA.GPSHandler.GPSEpocheCompletedEventArgs e)
        {
            // Epochs whose UTM Y is zero or negative leave the display unchanged.
            if (e.Value.UtmKoordinate.Y > 0)
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    double deltaQ = 0;
                    double deltaL = 0;

                    // Differences are target minus current position; a positive deltaY shows the
                    // right arrow, and a positive deltaX shows the up arrow.
                    double deltaY = (double)AktuelleLage.Y - e.Value.UtmKoordinate.Y;
                    double deltaX = (double)AktuelleLage.X - e.Value.UtmKoordinate.X;

                    // Berechnung der Zielrichtung
                    double richtung = Math.Atan(deltaY / deltaX);

                    // Atan only returns values between -90° and 90°, so a quadrant offset in gon
                    // is added: e.g. deltaY 1, deltaX -1 gives -π/4 + 200 gon (π) = 135°, and
                    // deltaY -1, deltaX 1 gives -π/4 + 2π = 315°. Zero differences fall into the
                    // 400 branch.
                    int quadrant = 0;
                    if (deltaY > 0 & deltaX > 0) quadrant = 0;
                    else if (deltaY > 0 & deltaX < 0) quadrant = 200;
                    else if (deltaY < 0 & deltaX < 0) quadrant = 200;
                    else quadrant = 400;
                    // π/200 converts gon to radians, and 180/π then converts the sum to degrees
                    // for NordKorrektur.
                    double richtung_quadrant = quadrant * 0.015707963267948967;
                    richtung = richtung + richtung_quadrant;
                    NordKorrektur = richtung * 57.29577951308232;

                    deltaQ = deltaY;
                    deltaL = deltaX;

                    if (deltaY > 0) imgDeltaQ.Source = Icons.PfeilRechts.Farbig;
                    else imgDeltaQ.Source = Icons.PfeilLinks.Farbig;

                    if (deltaX > 0) imgDeltaL.Source = Icons.PfeilHoch.Farbig;
                    else imgDeltaL.Source = Icons.PfeilRunter.Farbig;

                    // Betrag von Deltaq darstellen
                    double delta = Math.Abs(deltaY);
                    lblDeltaQ.Text = delta.ToString("0.000");
                    // Each component is checked on its own against 0.030: red above it, green at
                    // or below it.
                    if (delta > 0.030) lblDeltaQ.BackgroundColor = Color.Red;
                    else lblDeltaQ.BackgroundColor = Farben.Grün;

                    // Betrag Deltal darstellen
                    delta = Math.Abs(deltaX);
                    lblDeltaL.Text = delta.ToString("0.000");
                    if (delta > 0.030) lblDeltaL.BackgroundColor = Color.Red;
                    else lblDeltaL.BackgroundColor = Farben.Grün;

                    // The distance can turn red while both components stay green: 0.025 and 0.025
                    // give about 0.035, which is above 0.03.
                    double strecke = Math.Sqrt(Math.Pow(deltaL, 2) + Math.Pow(deltaQ, 2));
                    lblCompass.Text = Math.Abs(strecke).ToString("0.000");
                    if (strecke > 0.03) lblCompass.BackgroundColor = Color.Red;
                    else lblCompass.BackgroundColor = Farben.Grün;
                });
            }
        }


        /// <summary>
        /// Stoppt den Prozess
        /// </summary>
        public void Stop()
        {
            // Any exception from stopping the compass is swallowed, and the finally block still
            // detaches both handlers.
            try
            {
                Klassen.Kompass.Current.Stop();
            }
            catch
            {
            }
            finally
            {
                // The GPSHandler is checked as well because the antenna may exist without a
                // handler; removing a handler that was never added has no effect.
                if (App.Instance.GNSSAntenne != null && App.Instance.GNSSAntenne.GPSHandler != null) App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete -= GPSHandler_OnEpochComplete;
                Klassen.Kompass.Current.PropertyChanged -= Kompass_PropertyChanged;
            }
        }

    }
}
