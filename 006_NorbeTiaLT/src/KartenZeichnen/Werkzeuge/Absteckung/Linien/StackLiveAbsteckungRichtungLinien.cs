/*
 * Shows a live stake-out display for a line as a 3×3 grid: a direction image, a caption and a
 * distance label for each of the line's start point, its end point and the foot of the
 * perpendicular. Start stores the sketch, subscribes to GNSS epochs and compass changes, and
 * starts the compass. Each epoch projects the current UTM position onto the sketch's first segment
 * and updates the three distances, their colours and the arrow rotations. It also stores a bearing
 * in NordKorrektur, which the compass handler adds to its rotation. Stop stops the compass and
 * removes both handlers, so each Start should be paired with a Stop.
 */
using IXRITRA.Funktionen.MVVM;
using NorbeTia.Treiber.NMEA;
using static NorbeTia.Treiber.NMEA.EpochenAbschluss;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Linienerfassung;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using NorbeTiaLT.Mathe;
using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using Serilog;
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Math = System.Math;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Absteckung.Linien
{
    class StackLiveAbsteckungRichtungLinien : StackLayout
    {
        #region Eigenschaften
        private Image imgDeltaL1;
        private Image imgDeltaL2;
        private Image imgRichtungPunkt;
        private Label lblLA;
        private Label lblLE;
        private Label lblLOT;
        private Label lblDeltaL1;
        private Label lblDeltaL2;
        private Label lblDeltaLotfußpunkt;
        private Serilog.ILogger _logger = IXRITRA.Logging.SerilogExtension.Logger.ForContext<StackLiveAbsteckungRichtungLinien>();
        public Serilog.ILogger Logger => _logger;
        /// <summary>
        /// Set by Start; the GPS handler reads its first segment, so Start must run before any
        /// epoch arrives.
        /// </summary>
        private GrafikBasisLinienSkizze Skizze;
        /// <summary>
        /// A bearing in degrees, written by the GPS handler and read by the compass handler. Both
        /// run inside InvokeOnMainThreadAsync, so they touch it only on the main thread.
        /// </summary>
        private double NordKorrektur = 0;
        #endregion


        public StackLiveAbsteckungRichtungLinien()
        {
            #region Designer
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            // Each column is one target: column 0 is the line start (LA), column 1 the line end
            // (LE) and column 2 the perpendicular foot (LOT). The rows hold the image, the caption
            // and the distance.
            Grid GridRichtungsanzeige = new Grid();
            GridRichtungsanzeige.ColumnDefinitions.Add(new ColumnDefinition());
            GridRichtungsanzeige.ColumnDefinitions.Add(new ColumnDefinition());
            GridRichtungsanzeige.ColumnDefinitions.Add(new ColumnDefinition());
            GridRichtungsanzeige.RowDefinitions.Add(new RowDefinition());
            GridRichtungsanzeige.RowDefinitions.Add(new RowDefinition());
            GridRichtungsanzeige.RowDefinitions.Add(new RowDefinition());
            imgDeltaL1 = new Image() {
                Source = Icons.PfeilHoch.Farbig,
                HorizontalOptions = LayoutOptions.Center,
            };
            imgDeltaL2 = new Image() {
                Source = Icons.PfeilHoch.Farbig,
                HorizontalOptions = LayoutOptions.Center,
            };
            // This image is rotated by the compass handler, not by the GPS handler.
            imgRichtungPunkt = new Image() {
                Source = Icons.Nordpfeil.Farbig,
            };
            lblLA = new GsLabel() {
                Text = "LA",
                TextColor = Farben.TextFarbeHell,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button)),
                FontFamily = "CascadiaCode",
            };
            lblLE = new GsLabel() {
                Text = "LE",
                TextColor = Farben.TextFarbeHell,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button)),
                FontFamily = "CascadiaCode",
            };
            lblLOT = new GsLabel() {
                Text = "LOT",
                TextColor = Farben.TextFarbeHell,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button)),
                FontFamily = "CascadiaCode",
            };
            lblDeltaL1 = new GsLabel() {
                Text = Texte.AbsteckungDL,
                TextColor = Farben.TextFarbeHell,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button)),
                FontFamily = "CascadiaCode",
            };
            lblDeltaL2 = new GsLabel() {
                Text = Texte.AbsteckungDL,
                TextColor = Farben.TextFarbeHell,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button)),
                FontFamily = "CascadiaCode",
            };
            lblDeltaLotfußpunkt = new GsLabel() {
                Text = Texte.AbsteckungDL,
                TextColor = Farben.TextFarbeHell,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button)),
                FontFamily = "CascadiaCode",
            };
            // Children.Add(view, column, row) places each view in the column of its target.
            GridRichtungsanzeige.Children.Add(imgDeltaL1, 0, 0);
            GridRichtungsanzeige.Children.Add(lblLA, 0, 1);
            GridRichtungsanzeige.Children.Add(lblDeltaL1, 0, 2);
            GridRichtungsanzeige.Children.Add(imgDeltaL2, 1, 0);
            GridRichtungsanzeige.Children.Add(lblLE, 1, 1);
            GridRichtungsanzeige.Children.Add(lblDeltaL2, 1, 2);
            GridRichtungsanzeige.Children.Add(imgRichtungPunkt, 2, 0);
            GridRichtungsanzeige.Children.Add(lblLOT, 2, 1);
            GridRichtungsanzeige.Children.Add(lblDeltaLotfußpunkt, 2, 2);
            Children.Add(GridRichtungsanzeige);
            #endregion
        }
        #region Events
        public void Start(GrafikBasisLinienSkizze Skizze)
        {
            this.Skizze = Skizze;
            // Runs the subscriptions and compass start asynchronously, so Start returns before the
            // compass is running.
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                try
                {
                    // GPS Ereignis
                    if (App.Instance.GNSSAntenne != null)
                    {
                        // Removing the handler before adding it keeps repeated Start calls from
                        // attaching it twice to the same GPS handler.
                        App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete -= GPSHandler_OnEpochComplete;
                        App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete += GPSHandler_OnEpochComplete;
                    }
                    // Kompass
                    Kompass.Current.PropertyChanged += Kompass_PropertyChanged;
                    // Device compass support is checked here; a FeatureNotSupportedException is
                    // caught below.
                    await Kompass.Current.StartAsync();

                }
                catch (FeatureNotSupportedException ex)
                {
                    // Without compass support, the perpendicular-foot label shows "nv." instead of
                    // a distance until the next epoch overwrites it.
                    lblDeltaLotfußpunkt.Text = "nv.";
                }
            });
        }

        private void Kompass_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only grid-north changes rotate the image; other property notifications are ignored.
            if (e.PropertyName == nameof(Kompass.GitterNord))
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // Example: GitterNord 90 gives 270. With NordKorrektur 120 this becomes 390,
                    // which wraps to 30. A reading of 0 gives 360, which is reset to 0 first.
                    var A = 360 - Kompass.Current.GitterNord;
                    if (A == 360) A = 0;
                    A += NordKorrektur;
                    if (A > 360) A -= 360;
                    imgRichtungPunkt.Rotation = A;
                });
            }
        }

        private void GPSHandler_OnEpochComplete(object sender, GPSHandler.GPSEpocheCompletedEventArgs e)
        {
            // Epochs with a UTM Y of 0 or less are ignored.
            if(e.Value.UtmKoordinate.Y > 0)
            {
                // Label and image updates run on the main thread, because the epoch event may be
                // raised on another thread.
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Punkt Standpunkt = e.Value.UtmKoordinate.GetPunkt();

                    // Uses only the sketch's first segment; the sketch must have at least one, and
                    // a null line ends this update without changing the display.
                    NorbeTiaLT.Mathe.Linie l = Skizze.Segemente[0].GetLinie();
                    if (l == null) return;

                    // Projects the current position onto the line. The three distances below are
                    // from position to foot, from foot to the line start and from foot to the line
                    // end.
                    Punkt Lotfußpunkt = l.Lotfußpunkt(Standpunkt);
                    Linie deltalotfußpunkt = Lotfußpunkt.StreckeZu(Standpunkt);
                    Linie deltaPunktePA = new Linie(Lotfußpunkt, new Punkt(l.P1));
                    Linie deltaPunktePE = new Linie(Lotfußpunkt, new Punkt(l.P2));

                    Logger.Debug("Geografische Koordinate {@geo}; UTM {@standpunkt}", e.Value.UtmKoordinate, Standpunkt);
                    Logger.Debug("Linie Anfang {@pa}}", l.P1);
                    Logger.Debug("Linie Ende {@pa}", l.P2);
                    Logger.Debug("Lotfußpunkt {@Lotfußpunkt}", Lotfußpunkt);

                    Logger.Debug("delta Strecke zu LotfußpunktPA {@Lotfußpunkt}", deltaPunktePA.Stecke);
                    Logger.Debug("delta Strecke zu LotfußpunktPE {@Lotfußpunkt}", deltaPunktePE.Stecke);
                    Logger.Debug("delta Strecke zu Lotfußpunkt {@Lotfußpunkt}", deltalotfußpunkt.Stecke);

                    double dY = Lotfußpunkt.Y - Standpunkt.Y;
                    double dX = Lotfußpunkt.X - Standpunkt.X;
                    // Bearing from the current position to the foot. The quadrant offset is in gon
                    // (200 gon = π) and is converted to radians, then to degrees. Example: dY=1,
                    // dX=1 gives 45°; dY=1, dX=-1 gives -45°+180°=135°; dY=-1, dX=1 gives
                    // -45°+360°=315°.
                    double z = Math.Atan(dY / dX);
                    int Quadrant = 0;
                    if (dY > 0 & dX > 0) Quadrant = 0;
                    else if (dY > 0 & dX < 0) Quadrant = 200;
                    else if (dY < 0 & dX < 0) Quadrant = 200;
                    else Quadrant = 400;
                    double qZ = Quadrant * Math.PI / 200;
                    z += qZ;
                    // Stored for the next compass update, which adds it to the grid-north
                    // rotation.
                    NordKorrektur = z * 180 / Math.PI;

                    double Delta = deltaPunktePA.Stecke;
                    // Distances are shown with three decimals, padded to six characters.
                    lblDeltaL1.Text = Delta.ToString("0.000").PadLeft(6, ' ');
                    // Above 0.03 the label turns red, otherwise green.
                    if (Delta > 0.03) lblDeltaL1.BackgroundColor = Color.Red;
                    else lblDeltaL1.BackgroundColor = Farben.Grün;

                    //Richtung anzeigen
                    imgDeltaL1.Rotation = deltaPunktePA.Richtungswinkel.Gradmaß;

                    Delta = deltaPunktePE.Stecke;
                    lblDeltaL2.Text = Delta.ToString("0.000").PadLeft(6, ' ');
                    if (Delta > 0.03) lblDeltaL2.BackgroundColor = Color.Red;
                    else lblDeltaL2.BackgroundColor = Farben.Grün;

                    //Richtung anzeigen
                    imgDeltaL2.Rotation = deltaPunktePE.Richtungswinkel.Gradmaß;

                    // Lotfußpunkt Delta
                    Delta = deltalotfußpunkt.Stecke;
                    // The displayed value is the absolute distance, while the colour test below
                    // compares the raw Delta with 0.03.
                    lblDeltaLotfußpunkt.Text = Math.Abs(Delta).ToString("0.000").PadLeft(6, ' ');
                    if (Delta > 0.03) lblDeltaLotfußpunkt.BackgroundColor = Color.Red;
                    else lblDeltaLotfußpunkt.BackgroundColor = Farben.Grün;

                });


            }
        }
        /// <summary>
        /// Stops the compass and detaches both handlers so the view no longer receives updates.
        /// </summary>
        public void Stop()
        {
            try
            {
                // Any exception from stopping the compass is swallowed, and the finally block
                // still removes the handlers.
                Kompass.Current.Stop();
            }
            catch
            {

            }
            finally
            {
                // The GPS handler is removed only when both the antenna and its GPSHandler are
                // present.
                if ((App.Instance.GNSSAntenne != null) && (App.Instance.GNSSAntenne.GPSHandler != null)) App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete -= GPSHandler_OnEpochComplete;
                Kompass.Current.PropertyChanged -= Kompass_PropertyChanged;
            }

        }
        #endregion
    }

}
