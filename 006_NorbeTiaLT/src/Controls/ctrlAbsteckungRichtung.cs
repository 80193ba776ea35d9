/*
 * Shows a stake-out direction display: a north arrow, an arrow pointing at a target position, and
 * the offsets and distance from the current GNSS position to that target. The constructor takes
 * the target position, builds a row of images and labels, and subscribes to GNSS epoch events and
 * compass changes. Each GNSS epoch recomputes the offsets, distance and bearing to the target and
 * stores the bearing in `NordKorrektur`. Each compass change rotates both arrows, adding that
 * stored bearing for the target arrow. `Dispose` stops the compass and removes both subscriptions.
 */
using DevExpress.XamarinForms.Editors;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using NorbeTia.Datenbank.Projekt;
using IXRITRA.XF.Controls;
using Microsoft.VisualStudio.Threading;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using NorbeTia.Treiber.NMEA;

namespace NorbeTiaLT.Controls
{
    internal class ctrlAbsteckungRichtung : StackLayout, IDisposable
    {
        Xamarin.Forms.Image imgDeltaL;
        Xamarin.Forms.Image imgDeltaQ;
        Xamarin.Forms.Image imgRichtungPunkt;
        Xamarin.Forms.Image imgRichtungNorden;

        Label lblNord;
        Label lblDeltaL;
        Label lblDeltaQ;
        Label lblCompass;

        Lage AktuelleLage;

        /// <summary>
        /// Bearing from the current position to the target in degrees, written by the GNSS handler
        /// and read by the compass handler; it stays 0 until the first epoch with a positive UTM Y
        /// arrives.
        /// </summary>
        double NordKorrektur = 0;
        public ctrlAbsteckungRichtung(Lage Lage)
        {
            Lage = Lage ?? throw new ArgumentNullException(nameof(Lage));

            // The target position that every epoch's offsets are measured against.
            AktuelleLage = Lage;

            this.Orientation = StackOrientation.Horizontal;
            this.HeightRequest = Größen.StandardButton;
            this.HorizontalOptions = LayoutOptions.CenterAndExpand;
            imgDeltaL = new Xamarin.Forms.Image() { Source = Icons.PfeilHoch.Farbig };
            imgDeltaQ = new Xamarin.Forms.Image() { Source = Icons.PfeilLinks.Farbig };
            imgRichtungPunkt = new Xamarin.Forms.Image() { Source = Icons.Nordpfeil.Farbig };
            imgRichtungNorden = new Xamarin.Forms.Image() { Source = Icons.Nordpfeil.Farbig };

            lblNord = new GsLabel { Text = "N", TextColor = Farben.TextFarbeHell, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Button)) };
            lblDeltaQ = new GsLabel { Text = Texte.AbsteckungDQ, TextColor = Farben.TextFarbeHell, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Button)) };
            lblDeltaL = new GsLabel { Text = Texte.AbsteckungDL, TextColor =Farben.TextFarbeHell, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Button)) };
            lblCompass= new GsLabel { Text = Texte.AbsteckungDL, TextColor = Farben.TextFarbeHell, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Button)) };
            this.Children.Add(imgRichtungNorden);
            this.Children.Add(lblNord);
            this.Children.Add(imgDeltaQ);
            this.Children.Add(lblDeltaQ);
            this.Children.Add(imgDeltaL);
            this.Children.Add(lblDeltaL);
            this.Children.Add(imgRichtungPunkt);
        
            // Added last, after the target arrow; it shows the straight-line distance once an
            // epoch arrives.
            this.Children.Add(lblCompass);

            // Subscribing runs as a background task, so the constructor returns before the compass
            // has started.
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                try
                {
                    if(App.Instance.GNSSAntenne!=null)
                    App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete += GPSHandler_OnEpochComplete;

                    Kompass.Current.PropertyChanged += this.Kompass_PropertyChanged;
                    await Kompass.Current.StartAsync();
                }
                catch (FeatureNotSupportedException)
                {
                    // The GNSS subscription made above stays active; only the distance label is
                    // replaced, and later epochs overwrite it.
                    lblCompass.Text = "nv.";
                    // Feature not supported on device
                }
            });
        }

        private void Kompass_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Turns the grid-north reading into a counter-rotation so the arrow points north
                // on screen; a reading of 90 gives 270, and a reading of 0 gives 360, which the
                // next step folds to 0.
                double AktuelleRichtung = 360 - Kompass.Current.GitterNord;

                if (AktuelleRichtung == 360)
                    AktuelleRichtung = 0;

                imgRichtungNorden.Rotation = AktuelleRichtung;

                // Adds the bearing to the target, so this arrow turns to the target and not to
                // north; 270 plus a bearing of 45 gives 315, which needs no wrap.
                AktuelleRichtung = AktuelleRichtung + NordKorrektur;

                if (AktuelleRichtung > 360)
                    AktuelleRichtung = AktuelleRichtung - 360;

                imgRichtungPunkt.Rotation = AktuelleRichtung;
            });
        }

        /// <summary>
        /// Runs once per completed GNSS epoch and skips epochs whose UTM Y is not positive.
        /// </summary>
        private void GPSHandler_OnEpochComplete(object sender, GPSHandler.GPSEpocheCompletedEventArgs e)
        {
            //GPS Daten Liegen vor
            if (e.Value.UtmKoordinate.Y > 0)
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    double dPosQ = 0;
                    double dPosL = 0;
                    double dStrecke = 0;
                
                    // Offsets from the current position to the target: y feeds the cross offset
                    // and x feeds the along offset.
                    double y = (double)AktuelleLage.Y - e.Value.UtmKoordinate.Y;
                    double x = (double)AktuelleLage.X - e.Value.UtmKoordinate.X;
                    // Atan alone only covers half a turn, so the quadrant value below adds a
                    // multiple of π. 200 times the factor gives π and 400 gives 2π. Example: y =
                    // -3 and x = 4 falls to the else branch, so atan(-0.75) = -0.6435 rad plus 2π
                    // gives 5.6397 rad, about 323.13°.
                    double angl = Math.Atan(y / x);
                    int dKqds = 0;
                    // The else branch also takes the cases where y or x is exactly 0.
                    if (y > 0 & x > 0)
                        dKqds = 0;
                    else if (y > 0 & x < 0)
                        dKqds = 200;
                    else if (y < 0 & x < 0)
                        dKqds = 200;
                    else
                    dKqds = 400;

                    var dKorr = dKqds * 0.015707963267948967;

                    angl = angl + dKorr;
                    // Converts radians to degrees; the next compass change uses the value.
                    NordKorrektur = angl * 57.29577951308232;
                    dPosQ = y;
                    dPosL = x;

                    //Pfeilgrafik aktualisieren
                    if (y > 0)
                        imgDeltaQ.Source = Icons.PfeilRechts.Farbig;
                    else
                        imgDeltaQ.Source = Icons.PfeilLinks.Farbig;


                    if (x > 0)
                        imgDeltaL.Source = Icons.PfeilHoch.Farbig;
                    else
                        imgDeltaL.Source = Icons.PfeilRunter.Farbig;

                    lblDeltaQ.Text = Math.Abs(y).ToString("0.000");
                    lblDeltaL.Text = Math.Abs(x).ToString("0.000");

                    // Example: offsets of 3 and 4 give a distance of 5.000.
                    dStrecke = Math.Sqrt(Math.Pow(dPosL, 2) + Math.Pow(dPosQ, 2));

                    lblCompass.Text = Math.Abs(dStrecke).ToString("0.000");
                    
                });
                
            }
        }

        /// <summary>
        /// Stops the compass with any error ignored. The `finally` block then removes both
        /// handlers, so a disposed control gets no further updates.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Kompass.Current.Stop();
            }
            catch { }
            finally
            {
                if (App.Instance.GNSSAntenne?.GPSHandler != null)
                    App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete -= GPSHandler_OnEpochComplete;
                Kompass.Current.PropertyChanged -= this.Kompass_PropertyChanged;
            }
        }
    }
}
