/*
 * Builds a page that shows live GNSS receiver status: a skyplot of satellite positions, counts per
 * satellite system, precision values, NTRIP correction status, optional IMU data and the current
 * UTM coordinate. The constructor builds the layout once from the antenna's capabilities (skyplot
 * mode, battery support, IMU, local APN profile) and creates only the labels those capabilities
 * need. After that, the handler for the receiver's epoch event stores the latest epoch in a field,
 * writes it into the labels on the main thread and invalidates the canvas. The paint handler then
 * reads that stored epoch to draw the polar plot. OnAppearing and OnDisappearing attach and detach
 * the handler so that a hidden page gets no updates.
 */
namespace NorbeTiaLT.Formular
{
    using NorbeTia.Treiber.GNSS;
    using NorbeTia.Treiber.NMEA;
    using NorbeTiaLT.Controls;
    using NorbeTiaLT.Klassen;
    using static NorbeTiaLT.Klassen.Konstanten;
    using static IXRITRA.Formelsammlung.Geometrie;
    using IXRITRA.Skia;
    using IXRITRA.XF.Controls;
    using Serilog;
    using SkiaSharp;
    using SkiaSharp.Views.Forms;
    using static SkiaSharp.Views.Forms.Extensions;
    using System;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using static NorbeTia.Treiber.NMEA.GSV.Satellite;

    /// <summary>
    /// Status page shown under the Skyplot title; every value it shows comes from
    /// App.Instance.GNSSAntenne and the epochs that antenna raises.
    /// </summary>
    public class FormularSkyplot : GsMobileLitePage
    {
        //-- Fields --------------------------------------------------------

        #region "Fields"

        private GsLabel lblGPS;
        private GsLabel lblGLONASS;
        private GsLabel lblGALILEO;
        private GsLabel lblBEIDOU;
        private GsLabel lblBatterieStatus;
        private SKCanvasView Zeichenfläche;
        private ctrlDOP_horizontal ctrlGenauigkeit;
        private GsLabel lblSatsInView;
        private GsLabel lblSatsInUse;
        private GsLabel lblGST;
        private GsLabel lblDOP;
        private GsLabel lblRtkStatus;
        private GsLabel lblVRSId;
        private GsLabel lblImuStatus;
        private GsLabel lblImuWinkel;
        private GsLabel lblImuGenauigkeit;
        private GsLabel lblImuRichtung;
        private GsLabel lblNtripStatus;
        private GsLabel lblUhzeit;
        private GsLabel lblKoordianteY;
        private GsLabel lblKoordianteX;
        private GsLabel lblHöhe;
        /// <summary>
        /// Latest epoch received from the GNSS handler. It stays null until the first event, so
        /// ZeichneSatelliten draws no satellites before then.
        /// </summary>
        private EpochenAbschluss Epoche;
        private ILogger _log = App.Log.ForContext<FormularSkyplot>();
        /// <summary>
        /// Fill colours for the satellite circles, one per satellite system plus one for unknown
        /// systems. They match the text colours of the four system labels built in the constructor.
        /// </summary>
        private SKColor _Satelliten_GPS_Farbe       = Farben.Grün.ToSKColor();
        private SKColor _Satelliten_GLONASS_Farbe   = Farben.Rot.ToSKColor();
        private SKColor _Satelliten_GALILEO_Farbe   = Farben.Blau.ToSKColor();
        private SKColor _Satelliten_BEIDOU_Farbe    = Farben.Orange.ToSKColor();
        private SKColor _Satelliten_Unbekannt_Farbe = Farben.Lila.ToSKColor();

        #endregion "Fields"

        /// <summary>
        /// Builds the whole layout up front. Which labels exist depends on the antenna, so the
        /// update code must null-check every optional label it writes.
        /// </summary>
        public FormularSkyplot()
        {
            this.Title = Texte.Skyplot;
            this.Padding = new Thickness(5f , 0, 5, 0);

            this.lblGPS = new GsLabel(eFont.Daten , NamedSize.Small)
            {
                TextColor = Farben.Grün,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 5, 0),
            };

            this.lblGLONASS = new GsLabel(eFont.Daten , NamedSize.Small)
            {
                TextColor = Farben.Rot,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 5, 0),
            };

            this.lblGALILEO = new GsLabel(eFont.Daten , NamedSize.Small)
            {
                TextColor = Farben.Blau,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 5, 0),
            };

            this.lblBEIDOU = new GsLabel(eFont.Daten , NamedSize.Small)
            {
                TextColor = Farben.Orange,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 5, 0),
            };

            // Alpha 204 of 255 makes these circles about 80 % opaque, so overlapping satellites
            // and the grid lines beneath stay partly visible.
            this._Satelliten_GPS_Farbe       = this._Satelliten_GPS_Farbe.WithAlpha(204);
            this._Satelliten_GLONASS_Farbe   = this._Satelliten_GLONASS_Farbe.WithAlpha(204);
            this._Satelliten_GALILEO_Farbe   = this._Satelliten_GALILEO_Farbe.WithAlpha(204);
            this._Satelliten_Unbekannt_Farbe = this._Satelliten_Unbekannt_Farbe.WithAlpha(204);

            StackLayout StackMsg = new StackLayout()
            {
                Margin = 10,
                Orientation = StackOrientation.Vertical
            };

            // The DOP bar is bound directly to the antenna object and has its own skyplot turned
            // off, because this page draws its own. OnDisappearing calls Stop on it.
            this.ctrlGenauigkeit = new ctrlDOP_horizontal()
            {
                BindingContext = App.Instance.GNSSAntenne,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = Größen.HorizontalDopHeight,
                mitSkyplot    = false
            };

            StackMsg.Children.Add(this.ctrlGenauigkeit);

            StackLayout StackSkySat = new StackLayout();
            Grid        gridSkySat  = new Grid()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };


            // In simple mode the four system labels sit side by side in one row above the canvas.
            // In any other mode they are placed further down, as rows under "aufgeschlüsselt in".
            if (App.Instance.GNSSAntenne != null)
            {
                if (App.Instance.GNSSAntenne.SkyplotModus == eSkyplotModus.Einfach)
                {
                    gridSkySat.Children.Add(this.lblGPS , 0 , 0);
                    gridSkySat.Children.Add(this.lblGLONASS , 1 , 0);
                    gridSkySat.Children.Add(this.lblGALILEO , 2 , 0);
                    gridSkySat.Children.Add(this.lblBEIDOU , 3 , 0);
                }
            }

            StackSkySat.Children.Add(gridSkySat);

            // Only StackSkySat scrolls. The DOP control above it stays fixed at the top of the
            // page.
            ScrollView Scroller = new ScrollView()
            {
                Content = StackSkySat
            };
            StackMsg.Children.Add(Scroller);

            this.Content = StackMsg;

            {
                #region "Skyplot darstellen"

                // With no antenna, the page shows only the DOP control and an empty scroll area,
                // and no epoch handler is attached.
                if (App.Instance.GNSSAntenne != null)
                {
                    // The exact type check matches only DummyGPS itself. In that case no labels
                    // are created, so lblUhzeit stays null, and OnAppearing relies on that to skip
                    // subscribing.
                    if (App.Instance.GNSSAntenne.GetType() == typeof(DummyGPS))
                    {
                        this.Title += "-im NMEA Treiber nicht verfügbar. (DUMMY)";
                    }
                    else
                    {
                        #region "Zeichenfläche"

                        //-- Callback - Zeichnen --
                        if (App.Instance.GNSSAntenne.SkyplotModus == eSkyplotModus.Einfach)
                        {
                            // The canvas exists only in simple mode. Elsewhere Zeichenfläche stays
                            // null, and the epoch handler checks for that before invalidating.
                            this.Zeichenfläche = new SKCanvasView();
                            this.Zeichenfläche.PaintSurface += this.Zeichenfläche_PaintSurface;
                            this.Zeichenfläche.VerticalOptions = LayoutOptions.FillAndExpand;
                            this.Zeichenfläche.HeightRequest = 250d;
                            this.Zeichenfläche.WidthRequest = 250d;
                            StackSkySat.Children.Add(this.Zeichenfläche);
                        }
                        #endregion

                        #region "Zeitanzeige"

                        // lblUhzeit is created on every non-dummy path. OnAppearing therefore uses
                        // it as the sign that the full UI was built and the handler may be
                        // attached.
                        this.lblUhzeit = new GsLabel();

                        Grid Uhrzeit = ErstelleEintrag("GPS-Zeit" , this.lblUhzeit);
                        Uhrzeit.Margin = new Thickness(0 , 15 , 0 , 0);
                        StackSkySat.Children.Add(Uhrzeit);


                        #endregion

                        #region "Batteriestatus"

                        // lblBatterieStatus is created only when the antenna reports battery
                        // support, so a non-null label later means the battery value can be read.
                        if (App.Instance.GNSSAntenne.UnterstütztBatterieStatus == true)
                        {
                            this.lblBatterieStatus = new GsLabel()
                            {
                                Text = App.Instance.GNSSAntenne.BatterieStatus.ToString() + "%"
                            };

                            Grid Status = ErstelleEintrag("Batteriestatus" , this.lblBatterieStatus);
                            Status.Margin = new Thickness(0 , 15 , 0 , 0);
                            StackSkySat.Children.Add(Status);

                        }

                        #endregion

                        #region "GNSS-Verwendung"

                        var Titel_Verwendung = new GsLabel(eFont.Standard , NamedSize.Medium)
                        {
                            Text = "GNSS-Verwendung" ,
                            FontSize = Device.GetNamedSize(NamedSize.Medium , typeof(GsLabel)) ,
                            TextColor = Farben.TextFarbeHell
                        };

                        StackSkySat.Children.Add(Titel_Verwendung);

                        this.lblSatsInUse = new GsLabel();
                        Grid Satelliten_SolutionSystems = ErstelleEintrag("Satelliten in Verwendung" , this.lblSatsInUse);
                        Satelliten_SolutionSystems.Margin = new Thickness(10 , 15 , 0 , 0);
                        StackSkySat.Children.Add(Satelliten_SolutionSystems);

                        this.lblSatsInView = new GsLabel();
                        Grid Satelliten_InView = ErstelleEintrag("Satelliten in Sicht" , this.lblSatsInView);
                        Satelliten_InView.Margin = new Thickness(10 , 15 , 0 , 0);
                        StackSkySat.Children.Add(Satelliten_InView);

                        // In detailed mode the system labels go through ErstelleEintrag, which
                        // replaces their constellation text colours with the common light text
                        // colour and right-aligns them.
                        if (App.Instance.GNSSAntenne.SkyplotModus != eSkyplotModus.Einfach)
                        {
                            Titel_Verwendung = new GsLabel(eFont.Standard , NamedSize.Medium)
                            {
                                Text = "aufgeschlüsselt in" ,
                                FontSize = Device.GetNamedSize(NamedSize.Medium , typeof(GsLabel)) ,
                                TextColor = Farben.TextFarbeHell
                            };
                            StackSkySat.Children.Add(Titel_Verwendung);

                            Satelliten_SolutionSystems = ErstelleEintrag("GPS" , this.lblGPS);
                            Satelliten_SolutionSystems.Margin = new Thickness(10 , 15 , 0 , 0);
                            StackSkySat.Children.Add(Satelliten_SolutionSystems);

                            Satelliten_SolutionSystems = ErstelleEintrag("GALILEO" , this.lblGALILEO);
                            Satelliten_SolutionSystems.Margin = new Thickness(10 , 15 , 0 , 0);
                            StackSkySat.Children.Add(Satelliten_SolutionSystems);

                            Satelliten_SolutionSystems = ErstelleEintrag("GLONASS" , this.lblGLONASS);
                            Satelliten_SolutionSystems.Margin = new Thickness(10 , 15 , 0 , 0);
                            StackSkySat.Children.Add(Satelliten_SolutionSystems);

                            Satelliten_SolutionSystems = ErstelleEintrag("BEIDOU" , this.lblBEIDOU);
                            Satelliten_SolutionSystems.Margin = new Thickness(10 , 15 , 0 , 0);
                            StackSkySat.Children.Add(Satelliten_SolutionSystems);
                        }
                        #endregion

                        #region "Präzision"

                        Titel_Verwendung = new GsLabel(eFont.Standard , NamedSize.Medium)
                        {
                            Text = "Genauigkeit" ,
                            FontSize = Device.GetNamedSize(NamedSize.Medium , typeof(GsLabel)) ,
                            TextColor = Farben.TextFarbeHell
                        };
                        StackSkySat.Children.Add(Titel_Verwendung);

                        this.lblGST = new GsLabel();
                        Grid tmpGenauigkeit = ErstelleEintrag(Texte.DOP2DKQ , this.lblGST);
                        tmpGenauigkeit.Margin = new Thickness(10 , 15 , 0 , 0);
                        StackSkySat.Children.Add(tmpGenauigkeit);

                        this.lblDOP = new GsLabel();
                        tmpGenauigkeit = ErstelleEintrag(Texte.DOPPDOP , this.lblDOP);
                        tmpGenauigkeit.Margin = new Thickness(10 , 15 , 0 , 0);
                        StackSkySat.Children.Add(tmpGenauigkeit);

                        this.lblRtkStatus = new GsLabel();
                        tmpGenauigkeit = ErstelleEintrag(Texte.FixQualität , this.lblRtkStatus);
                        tmpGenauigkeit.Margin = new Thickness(10 , 15 , 0 , 0);
                        StackSkySat.Children.Add(tmpGenauigkeit);

                        this.lblVRSId = new GsLabel();
                        tmpGenauigkeit = ErstelleEintrag(Texte.VRSID , this.lblVRSId);
                        tmpGenauigkeit.Margin = new Thickness(10 , 15 , 0 , 0);
                        StackSkySat.Children.Add(tmpGenauigkeit);
                        #endregion

                        // Hinzufügen NTRIP-Daten
                        if (App.Instance.GNSSAntenne.APNProfil != null && App.Instance.GNSSAntenne.APNProfil.IstLocal == true)
                        {
                            Titel_Verwendung = new GsLabel(eFont.Standard , NamedSize.Medium) 
                            { 
                                Text = "NTRIP" ,
                                FontSize = Device.GetNamedSize( NamedSize.Medium,typeof(GsLabel)) ,
                                TextColor = Farben.TextFarbeHell
                            };

                            StackSkySat.Children.Add(Titel_Verwendung);

                            this.lblNtripStatus = new GsLabel();
                            Grid Ntriprio = ErstelleEintrag(Texte.NtripStatus , this.lblNtripStatus);
                            // The bottom margin of 10 sets this row apart from the IMU and
                            // coordinate sections that follow.
                            Ntriprio.Margin = new Thickness(10 , 15 , 0 , 10); //letzter Eintrag vor IMU und Koords
                            StackSkySat.Children.Add(Ntriprio);
                        }

                        #region "IMU"

                        // The four IMU labels exist only when the antenna has an IMU, and the
                        // epoch handler repeats the same HatImu check before writing to them.
                        if (App.Instance.GNSSAntenne.HatImu == true)
                        {
                            Titel_Verwendung = new GsLabel(eFont.Standard , NamedSize.Medium) 
                            { 
                                Text = "IMU" ,
                                FontSize = Device.GetNamedSize(NamedSize.Medium , typeof(GsLabel)) ,
                                TextColor = Farben.TextFarbeHell
                            };

                            StackSkySat.Children.Add(Titel_Verwendung);

                            this.lblImuStatus = new GsLabel();
                            Grid IMU_Status = ErstelleEintrag(Texte.ImuStatus , this.lblImuStatus);
                            IMU_Status.Margin = new Thickness(10 , 15 , 0 , 0);
                            StackSkySat.Children.Add(IMU_Status);

                            this.lblImuWinkel = new GsLabel();
                            IMU_Status = ErstelleEintrag(Texte.ImuWinkel , this.lblImuWinkel);
                            IMU_Status.Margin = new Thickness(10 , 15 , 0 , 0);
                            StackSkySat.Children.Add(IMU_Status);

                            this.lblImuRichtung = new GsLabel();
                            IMU_Status = ErstelleEintrag(Texte.ImuRichtung , this.lblImuRichtung);
                            IMU_Status.Margin = new Thickness(10 , 15 , 0 , 0);
                            StackSkySat.Children.Add(IMU_Status);

                            this.lblImuGenauigkeit = new GsLabel();
                            IMU_Status = ErstelleEintrag(Texte.ImuGenauigkeit , this.lblImuGenauigkeit);
                            IMU_Status.Margin = new Thickness(10 , 15 , 0 , 0);
                            StackSkySat.Children.Add(IMU_Status);
                        }

                        #endregion

                        #region "Koordinate"

                        Titel_Verwendung = new GsLabel(eFont.Standard , NamedSize.Medium)
                        {
                            Text = "Koordinate" ,
                            FontSize = Device.GetNamedSize(NamedSize.Medium , typeof(GsLabel)) ,
                            TextColor = Farben.TextFarbeHell
                        };

                        StackSkySat.Children.Add(Titel_Verwendung);

                        // The coordinate labels always exist on the non-dummy path, so the epoch
                        // handler writes to them without null checks.
                        this.lblKoordianteY = new GsLabel();
                        Grid Y_Wert = ErstelleEintrag("Y-Wert" , this.lblKoordianteY);
                        Y_Wert.Margin = new Thickness(10 , 15 , 0 , 0);
                        StackSkySat.Children.Add(Y_Wert);

                        this.lblKoordianteX = new GsLabel();
                        Grid X_Wert = ErstelleEintrag("X-Wert" , this.lblKoordianteX);
                        X_Wert.Margin = new Thickness(10 , 15 , 0 , 0);
                        StackSkySat.Children.Add(X_Wert);

                        this.lblHöhe = new GsLabel();
                        Grid Höhe = ErstelleEintrag("Höhe (Antenne)" , this.lblHöhe);
                        Höhe.Margin = new Thickness(10 , 15 , 0 , 0);
                        StackSkySat.Children.Add(Höhe);

                        this.lblKoordianteX.FontFamily = "CascadiaCode";
                        this.lblKoordianteY.FontFamily = "CascadiaCode";
                        this.lblHöhe.FontFamily = "CascadiaCode";
                        #endregion

                        // This subscription is the only source of updates for the page.
                        // OnDisappearing removes it and OnAppearing attaches it again.
                        App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete += this.GPSHandler_OnEpochComplete;

                        //-- TEST --
                        NorbeTiaLT.Klassen.GsTestPunktKlasse.AddIxritraPunktTest(this , null , null);
                    }
                } 
                #endregion
            }
        }

        //-- Procedures ----------------------------------------------------

        #region "Procedures"

        private void GPSHandler_OnEpochComplete(object sender , GPSHandler.GPSEpocheCompletedEventArgs e)
        {
            // The epoch is stored before the UI call is queued, so a repaint triggered later reads
            // the newest epoch even if several events arrive close together.
            this.Epoche = e.Value;

            // Label and canvas changes must run on the UI thread, and the event may be raised
            // elsewhere. The returned task is not awaited, so the handler returns at once.
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                // The epoch time is converted to device local time and shown to the second, for
                // example "14:05:09".
                this.lblUhzeit.Text = Epoche.DateTime.ToLocalTime().ToString("HH:mm:ss");
                EpochenAbschluss.EpochenUtmKoordinate3D UtmKoordinate = Epoche.UtmKoordinate;
                // Y, X and height are shown with exactly three decimals, for example 5432101.2
                // becomes "5432101.200".
                this.lblKoordianteY.Text = UtmKoordinate.Y.ToString("F3");
                this.lblKoordianteX.Text = UtmKoordinate.X.ToString("F3");
                this.lblHöhe.Text = Epoche.UtmKoordinate.Z.ToString("F3");
                this.lblSatsInUse.Text = Epoche.Genauigkeiten.SatsInUse.ToString();
                this.lblSatsInView.Text = Epoche.Genauigkeiten.SatsInView.ToString();
                this.lblGST.Text = Epoche.Genauigkeiten.KQ2D.ToString("N3");
                this.lblRtkStatus.Text = Epoche.FixQuality.ToString();
                this.lblDOP.Text = Epoche.Genauigkeiten.PDOP.ToString("N1");
                // The VRS id is left-padded with zeros to four characters, for example "12"
                // becomes "0012". Longer ids are left unchanged.
                this.lblVRSId.Text = Epoche.Genauigkeiten.VRS.PadLeft(4 , '0');
                // The battery value is read again from the antenna, not taken from the epoch, and
                // only when the battery label exists.
                if (this.lblBatterieStatus != null)
                    this.lblBatterieStatus.Text = App.Instance.GNSSAntenne.BatterieStatus.Value.ToString() + "%";

                #region "IMU"

                // This check matches the one in the constructor, which guarantees that all four
                // IMU labels are non-null here.
                if (App.Instance.GNSSAntenne.HatImu == true)
                {
                    // An IMU that is off shows a fixed German text. In every other state the
                    // message text supplied by the epoch is shown.
                    if (Epoche.Imu.Status == EpochenAbschluss.EpochenImu.ImuStatusEnum.Aus)
                        this.lblImuStatus.Text = "ausgeschaltet";
                    else
                        this.lblImuStatus.Text = Epoche.Imu.Nachricht;

                    // Angles and accuracy are only meaningful while the IMU is active. Otherwise
                    // all three labels show "-" so no stale values remain.
                    if (Epoche.Imu.Aktiv == true)
                    {
                        // The tilt is shown without its sign and with up to two decimals, for
                        // example -3.456 becomes "3.46°". Heading uses the same format, and
                        // accuracy shows up to three decimals in mm.
                        this.lblImuWinkel.Text = Math.Abs(Epoche.Imu.TiltAngle).ToString("0.##") + "°";
                        this.lblImuRichtung.Text = Epoche.Imu.Heading.ToString("0.##") + "°";
                        this.lblImuGenauigkeit.Text= Epoche.Imu.Accuracy2D.ToString("0.###") + "mm";
                    }
                    else
                    {
                        this.lblImuRichtung.Text = "-";
                        this.lblImuWinkel.Text = "-";
                        this.lblImuGenauigkeit.Text = "-";
                    }
                }
                #endregion

                #region "NTRIP"

                // The NTRIP row exists only for a local APN profile, and the antenna also needs an
                // NTRIP client before any status is written.
                if (this.lblNtripStatus != null && App.Instance.GNSSAntenne.NTRIPClient != null)
                {
                    if (App.Instance.GNSSAntenne.KorrekturDatenVerbunden == true)
                    {
                        if (App.Instance.GNSSAntenne.NTRIPClient.LetzteNtripAntwort != null)
                        {
                            // Shows the age of the last NTRIP answer in seconds with two decimals.
                            // An answer received 2.5 s ago shows "2.50 Sek". A connection with no
                            // answer yet shows "warte".
                            this.lblNtripStatus.Text =
                                 ( DateTime.Now.Subtract(
                                     App.Instance.GNSSAntenne.NTRIPClient.LetzteNtripAntwort.Value ).TotalSeconds).ToString("N2") + " Sek";
                        }
                        else
                        {
                            this.lblNtripStatus.Text = "warte";
                        }
                    }
                    else
                    {
                        this.lblNtripStatus.Text = "n.V.";
                    }
                        


                }
                #endregion

                #region "Sattelitten"

                // In detailed mode the system labels show only the count of visible satellites. In
                // simple mode ZeichneSatelliten fills them during painting instead.
                if (App.Instance.GNSSAntenne.SkyplotModus != eSkyplotModus.Einfach)
                {
                    if (this.lblGPS != null)
                        this.lblGPS.Text = Epoche.GPS_Info.Sichtbar.ToString();
                    if (this.lblGALILEO != null)
                    this.lblGALILEO.Text = Epoche.GALILEO_Info.Sichtbar.ToString();
                    if (this.lblGLONASS != null)
                    this.lblGLONASS.Text = Epoche.GLONASS_Info.Sichtbar.ToString();
                    if (this.lblBEIDOU != null)
                        this.lblBEIDOU.Text = Epoche.BEIDOU_Info.Sichtbar.ToString();  
                }

                // Invalidating only schedules a repaint. The actual drawing happens in
                // Zeichenfläche_PaintSurface, which reads the Epoche field stored above.
                if (Zeichenfläche != null)
                    this.Zeichenfläche.InvalidateSurface();
                #endregion
            });
        }


        /// <summary>
        /// Builds one labelled value row: the caption in the left column, the given value label in
        /// the right column, and a 1-unit separator line under both. The value label is restyled
        /// here, so properties set on it earlier are overwritten.
        /// </summary>
        private Grid ErstelleEintrag(string Label , GsLabel lbl)
        {
            Grid NewGrid = new Grid();
            // Both columns have the same star weight of 4, so caption and value each take half the
            // row width.
            ColumnDefinition cdBreit = new ColumnDefinition() { Width = new GridLength(4 , GridUnitType.Star) };
            NewGrid.ColumnDefinitions.Add(cdBreit);
            ColumnDefinition cdKlein = new ColumnDefinition() { Width = new GridLength(4 , GridUnitType.Star) };
            NewGrid.ColumnDefinitions.Add(cdKlein);

            RowDefinition rdHaupt = new RowDefinition();
            NewGrid.RowDefinitions.Add(rdHaupt);
            // The second row is fixed at height 1 and holds only the separator line.
            RowDefinition rdHint = new RowDefinition() { Height = 1 };
            NewGrid.RowDefinitions.Add(rdHint);

            NewGrid.Children.Add(new GsLabel()
            {
                Text = Label ,
                FontSize = Device.GetNamedSize(NamedSize.Medium , typeof(GsLabel)) ,
                TextColor = Farben.TextFarbeHell
            } , 0 , 0);

            // These settings apply to the caller's label, so every value label built through this
            // method uses the same font, colour and right alignment.
            lbl.SetFont(eFont.Standard , NamedSize.Medium);
            lbl.FontFamily = "CascadiaCode";
            lbl.TextColor = Farben.TextFarbeHell;
            lbl.HorizontalOptions = LayoutOptions.EndAndExpand;
            NewGrid.Children.Add(lbl , 1 , 0);

            // The separator is an empty label with a background colour, made to span both columns.
            GsLabel lblStrich = new GsLabel()
            {
                BackgroundColor = Farben.ControlHintergrundfarbe2,
                HeightRequest = 1,
            };
            NewGrid.Children.Add(lblStrich, 0 , 1);
            Grid.SetColumnSpan(lblStrich , 2);

            return NewGrid;
        }

        /// <summary>
        /// The constructor already attached the handler before the first appearance. Removing it
        /// before adding it again keeps exactly one subscription, however often the page reappears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // lblUhzeit is null for the dummy driver, whose page has no labels to update, so no
            // handler is attached in that case.
            if (App.Instance.GNSSAntenne != null && this.lblUhzeit != null)
            {
                App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete -= this.GPSHandler_OnEpochComplete;
                App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete += this.GPSHandler_OnEpochComplete;
            }
        }

        /// <summary>
        /// Detaching stops label updates while the page is hidden, and the DOP control is stopped
        /// as well.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (App.Instance.GNSSAntenne != null)
                App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete -= this.GPSHandler_OnEpochComplete;

            // ctrlGenauigkeit is always created in the constructor, so it is not null-checked
            // here.
            this.ctrlGenauigkeit.Stop();
        }

        /// <summary>
        /// The canvas is cleared first, then the base grid is drawn and the satellites over it.
        /// This order keeps the satellite circles on top of the grid lines.
        /// </summary>
        private void Zeichenfläche_PaintSurface(object sender , SKPaintSurfaceEventArgs e)
        {
            //-- Locales Property --
            SKCanvas cvs = e.Surface.Canvas;

            cvs.Clear();

            ZeichneBasis(e);
            ZeichneSatelliten(e);
        }

        /// <summary>
        /// Integer division gives the pixel centre of the surface, for example 501 × 400 gives
        /// (250, 200).
        /// </summary>
        private Pxy GetCenterKoordinate(SKPaintSurfaceEventArgs e)
        {
            return new Pxy(e.Info.Width / 2 , e.Info.Height / 2);
        }
        private void ZeichneSatelliten(SKPaintSurfaceEventArgs e)
        {
            // Until the first epoch arrives, only the empty base grid is drawn.
            if (Epoche == null)
                return;

            Pxy CenterPoint = this.GetCenterKoordinate(e);

            //-- ZEICHNEN --

            #region "Satelliten - Codierung - nach ConstellationId"

            int AnzahlSatelliten = Epoche.GPS_Info.Sichtbar;
            // The four system labels are filled during painting as "name\nactive/visible", for
            // example "GPS\n7/10". A system with no visible satellites gets an empty label.
            int Anzahl_Aktiv = Epoche.GPS_Info.Aktiv;
            if (AnzahlSatelliten > 0)
                this.lblGPS.Text = Texte.SkyplotGPS + "\n" + Anzahl_Aktiv.ToString() + "/" + AnzahlSatelliten.ToString();
            else
                this.lblGPS.Text = string.Empty;

            AnzahlSatelliten = Epoche.GLONASS_Info.Sichtbar;
            Anzahl_Aktiv = Epoche.GLONASS_Info.Aktiv;
            if (AnzahlSatelliten > 0)
                this.lblGLONASS.Text = Texte.SkyplotGLONASS + "\n" + Anzahl_Aktiv.ToString() + "/" + AnzahlSatelliten.ToString();
            else
                this.lblGLONASS.Text = string.Empty;

            AnzahlSatelliten = Epoche.GALILEO_Info.Sichtbar;
            Anzahl_Aktiv = Epoche.GALILEO_Info.Aktiv;
            if (AnzahlSatelliten > 0)
                this.lblGALILEO.Text = Texte.SkyplotGALILEO + "\n" + Anzahl_Aktiv.ToString() + "/" + AnzahlSatelliten.ToString();
            else
                this.lblGALILEO.Text = string.Empty;

            AnzahlSatelliten = Epoche.BEIDOU_Info.Sichtbar;
            Anzahl_Aktiv = Epoche.BEIDOU_Info.Aktiv;
            if (AnzahlSatelliten > 0)
                this.lblBEIDOU.Text = Texte.SkyplotBEIDOU + "\n" + Anzahl_Aktiv.ToString() + "/" + AnzahlSatelliten.ToString();
            else
                this.lblBEIDOU.Text = string.Empty;

            #endregion

            #region "Satellitenzeichnung"

            // One paint object is shared by all satellites in the loop, so Style and Color are set
            // again for each satellite before use.
            using ( SKPaint paint = new SKPaint() )
            {
                paint.StrokeWidth = 5;
                paint.TextSize = 30;
                paint.TextAlign = SKTextAlign.Center;
                paint.Style = SKPaintStyle.Fill;
                paint.IsAntialias = true;

                // The height of the digit "1" is measured once and half of it is used to offset
                // the PRN text, so the text sits roughly centred in each circle.
                SKRect Textextent = new SKRect();
                paint.MeasureText("1" , ref Textextent);
                float AbstandText = (Textextent.Height) / 2;

                // The plot radius is half the smaller side of the surface, the same value
                // ZeichneBasis uses for the outer circle.
                float Radius = GetMaxRadius(e);

                foreach (var Sat in Epoche.Satellites)
                {
                    #region "Codierung: durch Position|Farbe"

                    // Only satellites with an azimuth above 0 are drawn, so one reported at
                    // exactly 0° is skipped.
                    if (Sat.Azimuth > 0)
                    {
                        bool IstAktiv = Sat.Aktiv;

                        #region "Winkel"

                        // The compass azimuth, measured clockwise from north, is turned into a
                        // math angle measured counter-clockwise from east, in radians. Azimuth 0
                        // gives 90° (up) and azimuth 90 gives 0° (right).
                        double WinkelGrad = (90.0 - Sat.Azimuth) / 180.0 * Math.PI;
                        // Elevation maps linearly to the fraction of the radius from the centre:
                        // 90° (zenith) gives 0 at the centre, and 0° (horizon) gives 1 at the
                        // outer circle.
                        double Abstand = (90.0 - Sat.Elevation) / 90.0;

                        // Example: centre (250, 200), radius 200, azimuth 90, elevation 45. The
                        // angle is 0 and the fraction 0.5, so X = 250 + 100 = 350 and Y = 200.
                        int X = (int)CenterPoint.X + (int)(Math.Round(Math.Cos(WinkelGrad) * Abstand * Radius));
                        // Y is subtracted because screen y grows downward, so a positive sine,
                        // meaning north, moves the point up.
                        int Y = CenterPoint.Y - (int)(Math.Round(Math.Sin(WinkelGrad) * Abstand * Radius));

                        paint.Style = SKPaintStyle.Fill;

                        // The fill colour is chosen by satellite system, with the same colours the
                        // system labels use.
                        switch (Sat.System)
                        {
                            case SatelliteSystem.GPS:
                                paint.Color = this._Satelliten_GPS_Farbe; break;
                            case SatelliteSystem.BEIDOU:
                                paint.Color = this._Satelliten_BEIDOU_Farbe; break;
                            case SatelliteSystem.GALILEO:
                                paint.Color = this._Satelliten_GALILEO_Farbe; break;
                            case SatelliteSystem.GLONASS:
                                paint.Color = this._Satelliten_GLONASS_Farbe; break;
                            case SatelliteSystem.UNKNOWN:
                                paint.Color = this._Satelliten_Unbekannt_Farbe; break;
                        }

                        // A satellite that is not active is drawn as a coloured ring only, so
                        // active and inactive satellites can be told apart at a glance.
                        if (IstAktiv == false)
                            paint.Style = SKPaintStyle.Stroke;
                        #endregion

                        // Each satellite circle has a fixed radius of 30 pixels, whatever the size
                        // of the canvas.
                        var KreisSatellit = new Kreis(X , Y , 30);
                        e.Surface.Canvas.DrawCircle(KreisSatellit , paint);

                        paint.Style = SKPaintStyle.Fill;
                        paint.Color = paint.Color;

                        // PRN text is white on the filled circles of active satellites. On
                        // inactive rings it keeps the system colour.
                        if (IstAktiv == true)
                            paint.Color = Color.White.ToSKColor();

                        paint.TextAlign = SKTextAlign.Center;

                        // The PRN is drawn at the circle centre, shifted by half the measured
                        // digit height, because DrawText places the text baseline at the given
                        // point.
                        e.Surface.Canvas.DrawText(Sat.PRN , KreisSatellit.Zentrum.VerschubY((int)AbstandText).AlsSKPoint() , paint);
                    }
                    #endregion
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns half the smaller dimension, for example 500 × 300 gives 150.
        /// </summary>
        private float GetMaxRadius(SKPaintSurfaceEventArgs e)
        {
            float Radius = 0;

            // When width equals height, the width is used, which gives the same result.
            if (e.Info.Width > e.Info.Height)
                Radius = e.Info.Height;
            else
                Radius = e.Info.Width;

            Radius /= 2;

            return Radius;
        }
        /// <summary>
        /// Draws the background of the skyplot: a white disc, a grey ring at the configured
        /// elevation mask, a grey cross through the centre, and a black border.
        /// </summary>
        private void ZeichneBasis(SKPaintSurfaceEventArgs e)
        {
            SKPaint paint = new SKPaint()
            {
                Style = SKPaintStyle.Fill ,
                Color = Color.Red.ToSKColor() ,
            };

            //-- Locales Property --
            SKImageInfo myImageInfo = e.Info;
            SKSurface surface = e.Surface;
            SKCanvas cvs = surface.Canvas;

            //-- Mittelpunkt berechnen --

            Pxy MittelPunkt = this.GetCenterKoordinate(e);
            // This repeats GetMaxRadius, so the outer circle and the satellite positions share the
            // same scale.
            float Radius = 0;

            if (myImageInfo.Width > myImageInfo.Height)
                Radius = myImageInfo.Height;
            else
                Radius = myImageInfo.Width;

            Radius /= 2;

            //-- Paint --
            SKPaint BorderPaint = new SKPaint()
            {
                Color = Color.Black.ToSKColor(),
                Style = SKPaintStyle.Stroke,
                StrokeWidth =5,
                IsAntialias =true
            };

            SKPaint TextPaint = new SKPaint()
            {
                Color = Color.Black.ToSKColor() ,
                Style = SKPaintStyle.Fill ,
                TextSize = 50,
                IsStroke =false,
                IsAntialias = true
            };
            SKPaint LinePaint = new SKPaint()
            {
                Color = Color.Gray.ToSKColor(),
                Style = SKPaintStyle.Stroke,
                StrokeWidth =3,
                IsAntialias = true
            };

            SKPaint FillPaint = new SKPaint()
            {
                Color = Color.White.ToSKColor(),
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            };

            //-- Kreise --
            var KreisBase = new Kreis(MittelPunkt.X , MittelPunkt.Y , Radius);
            // The mask ring uses the same linear elevation scale as the satellites, since sin(π/2)
            // is 1. A 10° mask with radius 150 gives 150 × 80 / 90 ≈ 133.3, so satellites outside
            // this ring lie below the mask.
            var KreisStep = new Kreis(MittelPunkt.X , MittelPunkt.Y ,
                ( float ) ( Radius * ( Math.Sin(Math.PI / 2) * ( 90 - Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Elevationswinkel ) / 90 ) ));

            // The white fill is drawn first so the ring and cross lines drawn next lie on top of
            // it.
            cvs.DrawCircle(KreisBase , FillPaint);
            cvs.DrawCircle(KreisStep , LinePaint);

            //-- Linien --

            Pxy P1 = KreisBase.BerechnePunktAufKreis(0);
            Pxy P2 = KreisBase.BerechnePunktAufKreis(180);

            cvs.DrawLine(P1 , P2 , LinePaint);

            P1 = KreisBase.BerechnePunktAufKreis(90);
            P2 = KreisBase.BerechnePunktAufKreis(270);
            cvs.DrawLine(P1 , P2 , LinePaint);
            // The black border is drawn last so it covers the ends of the cross lines at the rim.
            cvs.DrawCircle(KreisBase , BorderPaint);
        }
        #endregion
    }
}
