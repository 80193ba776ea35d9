/*
 * Shows a horizontal GNSS status strip with a fix-state icon, the 2D accuracy value, the PDOP and
 * the number of satellites in use. The control expects a GNSS antenna object as its binding
 * context. When that context is set, it reads the handler's current epoch, refreshes the display
 * and subscribes to epoch events. Every epoch then stores the new epoch result and calls
 * `CheckStatus`, which updates the labels and picks the icon on the main thread. Tapping the icon
 * or the satellite count opens the skyplot page.
 */
using System;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using NorbeTia.Treiber.GNSS;
using NorbeTiaLT.Klassen;
using Serilog;
using static NorbeTia.Treiber.NMEA.GPSHandler;
using IXRITRA.XF;
using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using NorbeTiaLT;
using static NorbeTiaLT.Klassen.Konstanten;
using NorbeTia.Treiber.NMEA;
using NorbeTiaLT.Formular;

namespace NorbeTiaLT.Controls
{
    internal class ctrlDOP_horizontal : ContentView
    {

        ILogger Log = App.Log.ForContext<ctrlDOP_horizontal>();

        GsLabel lblGST;
        GsLabel lblGST_Fest;
        GsLabel lblDOP;
        GsLabel lblSats;

        Image imgFix;
        Image imgSats;

        ImageSource fix0;
        ImageSource fix1;
        ImageSource fix2;
        ImageSource fix3;

        /// <summary>
        /// Latest epoch result. It is set from the handler when the binding context changes and
        /// replaced on every epoch event.
        /// </summary>
        EpochenAbschluss EpochenAbschluss;

        /// <summary>
        /// The antenna whose event this control subscribed to, kept so it can be unsubscribed once
        /// the binding context becomes null.
        /// </summary>
        BasisGNSS abonnierteAntenne;

        /// <summary>
        /// When false, taps do nothing.
        /// </summary>
        public bool mitSkyplot { get; set; } = true;
       
        void BuildView()
        {
            Log.TraceStart(nameof(BuildView));

            Grid grid = new Grid();

            StackLayout slMain = new StackLayout() { Orientation = StackOrientation.Horizontal };

            StackLayout slRight = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand };

            lblGST_Fest = new GsLabel { Text = Texte.DOP2DKQ, TextColor = Farben.TextFarbeHell, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(GsLabel)) };
            lblGST = new GsLabel { TextColor = Farben.TextFarbeHell, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(GsLabel)) };
            var lblPDOP_fest = new GsLabel { Text = Texte.DOPPDOP, TextColor = Farben.TextFarbeHell, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(GsLabel)) };
            lblDOP = new GsLabel { TextColor = Farben.TextFarbeHell, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(GsLabel)) };
            lblSats = new GsLabel { TextColor = Farben.TextFarbeHell, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(GsLabel)) };

            imgFix = new Image() { Source = Icons.Fixzustand3.Farbig };
            imgSats = new Image() { Source = Icons.Satellite.Hell, VerticalOptions = LayoutOptions.Center };


            slMain.Children.Add(imgFix);
            slMain.Children.Add(lblGST_Fest);
            slMain.Children.Add(lblGST);
            slMain.Children.Add(lblPDOP_fest);
            slMain.Children.Add(lblDOP); ;
            slRight.Children.Add(imgSats);
            slRight.Children.Add(lblSats);
            slMain.Children.Add(slRight);

            grid.Children.Add(slMain);

            Content = grid;
            HeightRequest = Größen.HorizontalDopHeight;
            MinimumHeightRequest = Größen.HorizontalDopHeight;

            Log.TraceStop(nameof(BuildView));
        }


        /// <summary>
        /// Casts the binding context on every access, so it has the same value as `BindingContext`.
        /// </summary>
        NorbeTia.Treiber.GNSS.BasisGNSS Antenne { get { return (NorbeTia.Treiber.GNSS.BasisGNSS)BindingContext; } }

        public ctrlDOP_horizontal()
        {


            Log.TraceStart(".ctor");
            
            BuildView();

            // In the designer no tap handling is attached and the four fix icons are not loaded.
            if (!DesignMode.IsDesignModeEnabled)
            {
                var clickGestureRecognizer = new TapGestureRecognizer();
                clickGestureRecognizer.Tapped += (s, e) =>
                {

                    if (App.Instance.GNSSAntenne != null)
                    {
                        if (mitSkyplot)
                        {
                            // Pushes the skyplot page without animation, and only while an antenna
                            // is connected.
                            Konstanten.JoinableTaskFactory.RunAsync(async () =>
                            {
                               

                                await Shell.Current.Navigation.PushAsync(new FormularSkyplot(), false);
                            });
                        }
                    }
                };

                imgFix.GestureRecognizers.Add(clickGestureRecognizer);
                imgSats.GestureRecognizers.Add(clickGestureRecognizer);
                lblSats.GestureRecognizers.Add(clickGestureRecognizer);

                fix0 = Icons.Fixzustand0.Farbig;
                fix1 = Icons.Fixzustand1.Farbig;
                fix2 = Icons.Fixzustand2.Farbig;
                fix3 = Icons.Fixzustand3.Farbig;

                lblGST.SetFont(eFont.SubTitle);
                lblDOP.SetFont(eFont.SubTitle);
                lblSats.SetFont(eFont.SubTitle);
            }

             Log.TraceStop(".ctor");
        }

        protected override void OnBindingContextChanged()
        {
            Log.TraceStart(nameof(OnBindingContextChanged));
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                // Accepts a context whose base type or grandparent type is `BasisGNSS`. A direct
                // `BasisGNSS` instance or a deeper subclass is not subscribed.
                if (BindingContext.GetType().BaseType == typeof(BasisGNSS) || BindingContext.GetType().BaseType?.BaseType == typeof(BasisGNSS))
                {
                    EpochenAbschluss = Antenne.GPSHandler.AktuellerEpochenAbschluss;

                    // Shows the handler's last epoch at once, before the first new event arrives.
                    CheckStatus();
                    Antenne.GPSHandler.OnEpochComplete += GPSHandler_OnGGA;
                    abonnierteAntenne = Antenne;
                }

            }
            else
            {
                // A null context is the only path that unsubscribes.
                if (abonnierteAntenne != null)
                    abonnierteAntenne.GPSHandler.OnEpochComplete -= GPSHandler_OnGGA;
                abonnierteAntenne = null;
            }
            Log.TraceStop(nameof(OnBindingContextChanged));
        }

        private void GPSHandler_OnGGA(object sender, GPSEpocheCompletedEventArgs e)
        {
            EpochenAbschluss = e.Value;
            CheckStatus();

        }

        /// <summary>
        /// Only writes trace entries; it does not unsubscribe or stop anything.
        /// </summary>
        public void Stop()
        {
            Log.TraceStart(nameof(Stop));

            Log.TraceStop(nameof(Stop));
        }

        private void CheckStatus()
        {
            try
            {
                // Both checks read the same binding context, so either one returns for an unbound
                // control.
                if (Antenne == null || BindingContext == null)
                {
                    Log.Debug("Antenne oder Bindingcontext Null");
                    return;
                }

                if (EpochenAbschluss == null)
                    return;

                // Epoch events may arrive off the UI thread. The lambda reads the
                // `EpochenAbschluss` field when it runs, so it shows whatever epoch is stored at
                // that moment.
                Device.BeginInvokeOnMainThread(() =>
                {

                    lblSats.Text = EpochenAbschluss.Genauigkeiten.SatsInUse.ToString();
                    lblDOP.Text = EpochenAbschluss.Genauigkeiten.PDOP.ToString();
                    lblGST.Text = EpochenAbschluss.Genauigkeiten.KQ2D.ToString("N3");
                    // Default icon. It is used below only as the comparison value, since each
                    // branch assigns its own icon.
                    var FixImage = fix3;


                    
                    // The accuracy grading applies only with a fix and an antenna that supports
                    // correction data.
                    if (EpochenAbschluss.HasGPSFix && Antenne.UnterstütztKorrekturDaten)
                    {
                        double kq = EpochenAbschluss.Genauigkeiten.KQ2D;

                        // Thresholds on the 2D value: 5 or more gives fix0, above 0.1 gives fix1,
                        // 0.1 or less gives fix2. Example: 0.02 gives fix2 and 0.5 gives fix1.
                        if (kq>=5)
                        {
                            FixImage = fix0;
                        }
                        else if (kq > 0.1)
                        {
                            FixImage = fix1;
                        }
                        else
                        {
                            FixImage = fix2;
                        }
                        // The source is replaced only when it differs, which avoids resetting the
                        // image on every epoch.
                        if (imgFix.Source != FixImage)
                        {
                            imgFix.Source = FixImage;
                        }

                    }
                    else
                    {
                        // gar kein GPS vorhanden
                        if (!EpochenAbschluss.HasGPSFix)
                        {
                            if (imgFix.Source != fix3)
                            {
                                imgFix.Source = fix3;
                            }

                        }
                        //gps vorhanden, aber nicht FIX
                        else if (EpochenAbschluss.HasGPSFix && !Antenne.UnterstütztKorrekturDaten)
                        {
                            // A fix without correction support always shows fix1, whatever the
                            // accuracy value is.
                            if (imgFix.Source != fix1)
                            {
                                imgFix.Source = fix1;
                            }

                        }
                    }

                    // Hides the accuracy value and its caption in this case. Nothing in this
                    // control makes them visible again.
                    if (EpochenAbschluss.HasGPSFix && !Antenne.UnterstütztKorrekturDaten)
                    {

                        if (lblGST.IsVisible)
                        {
                            lblGST.IsVisible = false;
                            lblGST_Fest.IsVisible = false;
                        }


                    }

                });


            }
            catch { }



        }

    }
}
