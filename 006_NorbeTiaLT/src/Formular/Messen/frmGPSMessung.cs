/*
 * Shows a running GNSS measurement: an accuracy control on top, ctrlLibelle in the middle with a
 * large epoch label drawn over it, and a stop button at the bottom. OnAppearing starts
 * ctrlLibelle, binds the accuracy control to the app's antenna, subscribes to the shared
 * App.GPSMessung object and copies the global GNSS settings into its Einstellung. Stoppen, run
 * from OnDisappearing, removes those subscriptions and calls App.GPSMessung.Stopp last.
 * Measurement property changes drive the label: a countdown of remaining epochs during normal
 * measuring, and timer-driven dots plus a progress dialog during a Nachmessung. The page
 * background is rebuilt from the Shell's background colour whenever that colour changes.
 */
using System;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Klassen;
using IXRITRA.Logging;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular.Messen
{
    public class frmGPSMessung : GsMobileLitePage
    {
        ILogger logger = Log.Logger.ForContext<frmGPSMessung>();
        /// <summary>
        /// Ticks every 500 ms once started; it is started only when a Nachmessung begins.
        /// </summary>
        private readonly System.Timers.Timer tmr = new(500);
        private ctrlLibellendose ctrlLibelle;

        private IXRITRA.XF.Controls.GsLabel lblEpochenInfo;

        private ctrlDOP_horizontal ctrlGenauigkeit;

        private GsMobileButton btnStoppen;

        public frmGPSMessung()
        {
            logger.TraceStart();
            // Builds the page background from the Shell's current colour so it matches from the
            // start; Current_PropertyChanged repeats this on every colour change.
            Color AktuelleFarbe = (Color)Shell.Current.GetValue(Shell.BackgroundColorProperty);
            this.Background = Konstanten.Farben.Verläufe.GetHellDunkelVerlauf(AktuelleFarbe);
            Title = Konstanten.Texte.MessungLäuft;

            var GridContent = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Star},
                    new RowDefinition{Height = GridLength.Auto},

                }
            };
            {
                ctrlGenauigkeit = new ctrlDOP_horizontal
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    mitSkyplot = false
                };
                GridContent.Children.Add(new Frame
                {
                    Content = ctrlGenauigkeit,
                    Margin = 10,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HasShadow = true,
                    BackgroundColor = Konstanten.Farben.ControlHintergrundfarbe
                },
                0, 0);


                ctrlLibelle = new ctrlLibellendose
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill

                };
                GridContent.Children.Add(ctrlLibelle, 0, 1);

                // The "7" is only an initial value; OnAppearing replaces it with the configured
                // epoch count when the page appears.
                lblEpochenInfo = new IXRITRA.XF.Controls.GsLabel
                {
                    FontSize = 192,
                    TextColor = Konstanten.Farben.TextFarbeHell,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Text = "7"
                };
                // Added after ctrlLibelle to the same cell (column 0, row 1), so the label is
                // drawn on top of it.
                GridContent.Children.Add(lblEpochenInfo, 0, 1);


                Thickness Randabstand = Konstanten.Größen.MarginLinksRechtsUnten;
                // Thickness is a struct, so changing Bottom on this local copy leaves the shared
                // margin constant untouched.
                Randabstand.Bottom = 50;
                btnStoppen = new GsMobileButton(Konstanten.Farben.ControlHintergrundfarbe2, NamedSize.Medium)
                {
                    Icon = Konstanten.Icons.FixQualität.Hell,
                    HeightRequest = Konstanten.Größen.GroßerButton,
                    Text = Konstanten.Texte.MessungStoppen,
                    Margin = Randabstand
                };
                GridContent.Children.Add(btnStoppen, 0, 2);
                btnStoppen.Clicked += btnStoppen_Clicked;

            }



            this.Content = GridContent;
            // Stoppen removes this handler again.
            Shell.Current.PropertyChanged += Current_PropertyChanged;
        }

        //Farbe im Flyout geändert
        private void Current_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a BackgroundColor change rebuilds the page background; all other Shell property
            // changes are ignored.
            switch (e.PropertyName)
            {
                case "BackgroundColor":
                    Color AktuelleFarbe = (Color)Shell.Current.GetValue(Shell.BackgroundColorProperty);
                    this.Background = Konstanten.Farben.Verläufe.GetHellDunkelVerlauf(AktuelleFarbe);
                    break;
            }
        }

        protected override void OnDisappearing()
        {
            logger.TraceStart();
            // Each disappearance runs the full teardown, including the ones caused by the stop
            // button and by a completed measurement, since both pop this page.
            Stoppen();
        }

        /// <summary>
        /// Closes this modal page when the measurement reports completion; the pop leads to
        /// OnDisappearing and with it Stoppen.
        /// </summary>
        private void Messung_Messung_Abgeschlossen(object sender, NorbeTia.Treiber.Messverfahren.Messergebnis Messung)
        {
            logger.TraceStart();
            Konstanten.JoinableTaskFactory.RunAsync(async () => await Shell.Current.Navigation.PopModalAsync());
        }



        /// <summary>
        /// Each delay report shows a 400 ms toast with the seconds left; for example, e = 3 shows
        /// "3 Sekunde(n) bis zur Messung".
        /// </summary>
        private void GPSMessung_Messungsverzögerung(object sender, int e) => IXRITRA.XF.UserDialogs.UserDialogs.Instance.Toast($"{e} Sekunde(n) bis zur Messung", new TimeSpan(0, 0, 0, 0, 400));


        protected override void OnAppearing()
        {
            logger.TraceStart();

            // Paired with ctrlLibelle.Stop in Stoppen, so each appearance is matched by one
            // teardown.
            ctrlLibelle.Start();

            Title = Konstanten.Texte.MessungLäuft;

            //Startanzeige-Epochen
            lblEpochenInfo.Text = Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GetAnzahlEpchenZumMessen().ToString();

            //Genauigkeit Horizontal und Vertikal
            ctrlGenauigkeit.BindingContext = App.Instance.GNSSAntenne;
            // These three subscriptions and the timer handler below are added on each appearance
            // and removed in Stoppen; without that pairing, a second appearance would run every
            // handler twice.
            App.GPSMessung.PropertyChanged += Messung_PropertyChanged;
            App.GPSMessung.Messung_Abgeschlossen += Messung_Messung_Abgeschlossen;
            App.GPSMessung.Messungsverzögerung += GPSMessung_Messungsverzögerung;

            //Anzeige Epochen zählt rückwärts
            tmr.Elapsed += Tmr_Elapsed;

            // The settings come from the project's global GNSS parameters and are written after
            // subscribing; AnzahlEpochen uses the same count the label was just set to.
            App.GPSMessung.Einstellung.Messungsverzögerung = Convert.ToInt32(Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Messungsverzögerung);
            App.GPSMessung.Einstellung.AnzahlEpochen = Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GetAnzahlEpchenZumMessen();
            App.GPSMessung.Einstellung.NachmessungsDurchläufe = Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.NachmessungsDurchläufe;
            App.GPSMessung.Einstellung.NachmessungGrenzwert = Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.NachmessungGrenzwert;
        }



        /// <summary>
        /// Animates the label during a Nachmessung by adding one dot per tick: the current text
        /// length picks the next text, so "" → "." → ".." → … → "....." → "" repeats every six
        /// ticks. Any text longer than five characters also falls through to the empty default.
        /// </summary>
        private void Tmr_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The Nachmessung branch starts the timer at 1 ms for an almost immediate first tick;
            // this sets the normal 500 ms pace again.
            tmr.Interval = 500;
            string Epochentext = "";
            switch (lblEpochenInfo.Text.Length)
            {
                case 0:
                    Epochentext = ".";
                    break;
                case 1:
                    Epochentext = "..";
                    break;
                case 2:
                    Epochentext = "...";
                    break;
                case 3:
                    Epochentext = "....";
                    break;
                case 4:
                    Epochentext = ".....";
                    break;
                case 5:
                    Epochentext = "";
                    break;
            }
            SetEpochentext(Epochentext);
        }

        /// <summary>
        /// Timer ticks arrive on a thread-pool thread and measurement events may too, so every
        /// label update is sent to the main thread; the returned task is not awaited.
        /// </summary>
        private void SetEpochentext(string Text) => MainThread.InvokeOnMainThreadAsync(() => lblEpochenInfo.Text = Text);








        //Anpassen des Epochenzählers
        private void Messung_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A fresh token is made on every property change. Cancelling the
            // token stops the Nachmessung by setting NachmessungAbbrechen and clearing
            // Nachmessung.
            System.Threading.CancellationTokenSource cts = new();
            var token = cts.Token;
            token.Register(() => //Delegat für Vorgang: Abbruch
            {
                App.GPSMessung.NachmessungAbbrechen = true;
                App.GPSMessung.Nachmessung = false;
            });

            // While a Nachmessung runs, the dot animation owns the label and epoch updates are
            // ignored. Otherwise the label shows the configured count minus the measured epochs,
            // floored at 1: with 10 configured and 10 measured it shows 1, not 0, and with none
            // measured it shows the full 10.
            if (e.PropertyName == "GemesseneEpochen")
            {
                if (!App.GPSMessung.Nachmessung)
                    if (App.GPSMessung.GemesseneEpochen > 0)
                    {
                        int Epochen = Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GetAnzahlEpchenZumMessen() - App.GPSMessung.GemesseneEpochen;
                        if (Epochen < 1) Epochen = 1;
                        SetEpochentext(Epochen.ToString());
                    }
                    else
                    {
                        SetEpochentext(Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GetAnzahlEpchenZumMessen().ToString());
                    }
            }
            else if (e.PropertyName == "Nachmessung")
            {
                // Passing cts links the dialog to the token whose registered callback ends the
                // Nachmessung. The else branch closes, disposes and clears the dialog; its
                // null-conditional calls do nothing when no dialog exists.
                if (App.GPSMessung.Nachmessung)
                {
                    // The dialog lives in a field from the start of the Nachmessung until it ends.
                    frmNachmessung = new IXRITRA.XF.Forms.Progress.frmProgress(cts);
                    frmNachmessung.Titel = NorbeTiaLT.Klassen.Konstanten.Texte.MessungNachmessungLäuft;
                    //Epochenanzeige ausblenden 
                    SetEpochentext(".");
                    tmr.Interval = 1d;
                    tmr.Start();
                }
                else { frmNachmessung?.Close(); frmNachmessung?.Dispose(); frmNachmessung = null; }
            }
        }
        /// <summary>
        /// Null except while a Nachmessung dialog is open.
        /// </summary>
        IXRITRA.XF.Forms.Progress.frmProgress frmNachmessung;

        /// <summary>
        /// The controls stop and every handler is detached before App.GPSMessung.Stopp, so events
        /// raised while the measurement stops no longer reach this page.
        /// </summary>
        private void Stoppen()
        {
            logger.TraceStart();
            ctrlLibelle.Stop();
            ctrlGenauigkeit.Stop();
            App.GPSMessung.PropertyChanged -= Messung_PropertyChanged;
            App.GPSMessung.Messung_Abgeschlossen -= Messung_Messung_Abgeschlossen;
            App.GPSMessung.Messungsverzögerung -= GPSMessung_Messungsverzögerung;
            Shell.Current.PropertyChanged -= Current_PropertyChanged;
            tmr.Stop();
            tmr.Elapsed -= Tmr_Elapsed;
            App.GPSMessung.Stopp(); // wichtig hier am Schluss sonst feuert auch gefeuerter Stepper wieder, hier einiges speziell wegen ctrl_libelle
        }

        /// <summary>
        /// Cancels the measurement with an empty text and pops the modal page, which leads to
        /// OnDisappearing and so to Stoppen. An exception from either step is logged instead of
        /// escaping from the discarded task.
        /// </summary>
        private void btnStoppen_Clicked(object sender, EventArgs e)
        {
            logger.TraceStart();
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                try
                {
                    App.GPSMessung.Abbruch(""); //abbrechen
                    await Shell.Current.Navigation.PopModalAsync();
                }
                catch (Exception ex)
                {
                    logger.Error(ex, ex.ToString());
                }
            });
        }
    }
}
