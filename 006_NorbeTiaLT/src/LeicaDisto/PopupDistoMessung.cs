/*
 * Builds a popup in code for measuring a distance twice with the Disto device and accepting the
 * result. The BindingContext must be a DistoStreckenMessung. The popup follows its PropertyChanged
 * events and re-evaluates the model's status, which sets the instruction text and whether the
 * accept button is enabled. While the popup is open, it listens to the device's distance and
 * connection events. Each received distance is reduced to a horizontal distance if an angle
 * arrives within one second, then written to the first or second distance according to the current
 * status. When the second distance makes the model Gültig, accept runs automatically, removes the
 * device handlers and sets the dialog result to true.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;


using NorbeTiaLT.Controls;
using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.Klassen;

using IXRITRA.Logging;

using Serilog;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using NorbeTiaLT.Mathe;

namespace NorbeTiaLT.LeicaDisto
{
    public class PopupDistoMessung : IXRITRA.XF.Controls.GsPopup
    {
        readonly ILogger _log = IXRITRA.Logging.SerilogExtension.Logger.ForContext<PopupDistoMessung>();

        /// <summary>
        /// These are the choices of the deviation combo box, whose SelectedItem is bound two-way by
        /// path to the model's StandardAbweichnung property.
        /// </summary>
        private static readonly DistoStreckenMessung.Abweichung[] StandardMittelAbweichungen = {
            new DistoStreckenMessung.Abweichung(0.03),
            new DistoStreckenMessung.Abweichung(0.05),
            new DistoStreckenMessung.Abweichung(0.1),
            new DistoStreckenMessung.Abweichung(0.2),
            new DistoStreckenMessung.Abweichung(0.5),
        };


        /// <summary>
        /// Assigned only in the BindingContextChanged handler, and null unless the context is
        /// exactly a DistoStreckenMessung. The status and distance handlers dereference it, so a
        /// model must be bound before the device sends distances.
        /// </summary>
        DistoStreckenMessung _distoEinzelMessungModel = null;
        public DistoStreckenMessung DistoEinzelMessungModel
        {
            get { return _distoEinzelMessungModel; }
        }

        GsMobileLiteLabel lblAnleitung = null;
        StackLayout pnlAnleitung = null;
        GsMobileButton btnMitDistoVerbinden = null;
        GsMobileButton btnSpeichern = null;
       

        /// <summary>
        /// Builds the whole layout and wires the popup's lifecycle events. Device events are
        /// attached only when the popup opens, not here.
        /// </summary>
        public PopupDistoMessung() : base(16, 16)
        {
            _log.TraceStart(".ctor");

            AllowScrim = false;


            var stlMain = new GsScrollableStackLayout();
            stlMain.Margin = new Thickness(5d);
            stlMain.AddChildren(IXRITRA.XF.Controls.GsLabel.ÜberschriftErstellen("DISTO - MESSUNG"));

            // The instruction panel is visible only while the device is connected, and its label
            // text follows the model status in CheckStatus.
            pnlAnleitung = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Klassen.Konstanten.Farben.Grün,
                Children ={
                    new Image(){Source = Klassen.Konstanten.Icons.DistoAn.Hell}
                },
                HeightRequest = Klassen.Konstanten.Größen.GroßerButton
            };
            lblAnleitung = new GsMobileLiteLabel("1. Strecke messen", NamedSize.Large)
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,

                HeightRequest = Klassen.Konstanten.Größen.GroßerButton,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            pnlAnleitung.Children.Add(lblAnleitung);
            stlMain.AddChildren(pnlAnleitung);

            // This button is visible only while no device is connected. CheckStatus toggles it and
            // the instruction panel in opposite directions.
            btnMitDistoVerbinden = new GsMobileButton(Klassen.Konstanten.Farben.Rot, NamedSize.Large)
            {
                Text = "Hier klicken, um DISTO zu suchen...".ToUpper(),
                Icon = Klassen.Konstanten.Icons.DistoAn.Hell
            };
            btnMitDistoVerbinden.Clicked += BtnMitDistoVerbinden_Clicked;
            stlMain.AddChildren(btnMitDistoVerbinden);

            stlMain.AddChildren(new GsMobileLiteLabel("Abweichung vom Mittel", NamedSize.Large));


            var cmbStandardAbweichung = new DevExpress.XamarinForms.Editors.ComboBoxEdit()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = PopupDistoMessung.StandardMittelAbweichungen,
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                BackgroundColor = Klassen.Konstanten.Farben.ControlHintergrundfarbe2
            };

            // The path spelling StandardAbweichnung must match both the model property and the
            // name checked in the PropertyChanged handler. A rename on one side breaks the binding
            // or the status refresh without an error.
            cmbStandardAbweichung.SetBinding(DevExpress.XamarinForms.Editors.ComboBoxEdit.SelectedItemProperty, "StandardAbweichnung");
            stlMain.AddChildren(cmbStandardAbweichung);

            // Two equal columns hold the labels in row 0 and the edits in row 1, with the first
            // distance in column 0 and the second in column 1.
            var gridStrecken = new Grid();
            gridStrecken.ColumnDefinitions.Add(new ColumnDefinition());
            gridStrecken.ColumnDefinitions.Add(new ColumnDefinition());
            gridStrecken.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridStrecken.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Three decimals match the rounding to three places applied to each received distance.
            var edtStrecke1 = new GsMobileLiteNumericEdit
            {
                Suffix = "Meter",
                DisplayFormat = "N3",
                MaxDecimalDigitCount = 3
            };
            edtStrecke1.SetBinding(DevExpress.XamarinForms.Editors.NumericEdit.ValueProperty, "Strecke1");

            var edtStrecke2 = new GsMobileLiteNumericEdit
            {
                Suffix = "Meter",
                DisplayFormat = "N3",
                MaxDecimalDigitCount = 3
            };
            edtStrecke2.SetBinding(DevExpress.XamarinForms.Editors.NumericEdit.ValueProperty, "Strecke2");

            gridStrecken.Children.Add(new GsMobileLiteLabel("1. Strecke", NamedSize.Large));
            gridStrecken.Children.Add(edtStrecke1, 0, 1);
            gridStrecken.Children.Add(new GsMobileLiteLabel("2. Strecke", NamedSize.Large), 1, 0);
            gridStrecken.Children.Add(edtStrecke2, 1, 1);
            stlMain.AddChildren(gridStrecken);


            stlMain.AddChildren(new GsMobileLiteLabel("gemittelte Strecke", NamedSize.Large));

            // Read-only, because the averaged distance comes from the model's GemittelteStrecke
            // property and not from user input.
            var edtMittelStrecke = new GsMobileLiteNumericEdit
            {
                Suffix = "Meter",
                DisplayFormat = "N3",
                MaxDecimalDigitCount = 3,
                IsReadOnly = true
            };

            edtMittelStrecke.SetBinding(DevExpress.XamarinForms.Editors.NumericEdit.ValueProperty, "GemittelteStrecke");
            stlMain.AddChildren(edtMittelStrecke);

            btnSpeichern = new GsMobileButton(Klassen.Konstanten.Farben.Grün, NamedSize.Large)
            {
                Text = "übernehmen",
                HeightRequest = Klassen.Konstanten.Größen.GroßerButton
            };
            btnSpeichern.Clicked += BtnSpeichern_Clicked;
            stlMain.AddChildren(btnSpeichern);

            // Device handlers are attached on Opening and removed on Closing or on accept, so the
            // shared App.Instance.Disto only calls into this popup while it is open.
            this.Opening += PopupDistoMessung_Opening;
            this.Closing += PopupDistoMessung_Closing;
            this.BindingContextChanged += PopupDistoMessung_BindingContextChanged;

            this.CornerRadius = 5;
            this.Content = new GsMobileLiteFrame()
            {
                BackgroundColor = Klassen.Konstanten.Farben.FensterHintergrundfarbe,
                Padding = new Thickness(5, 5, 5, 0),
                Content = stlMain
            };
        }

        /// <summary>
        /// Shows a progress form while the scan runs and hands the scan the form's
        /// CancellationTokenSource. The form is disposed only after the scan task completes.
        /// </summary>
        async void BtnMitDistoVerbinden_Clicked(object sender, EventArgs e)
        {
            _log.TraceStart("BtnMitDistoVerbinden_Clicked");
            using (var frmp = new IXRITRA.XF.Forms.Progress.frmProgress())
            {
                frmp.Titel = "Bitte schalten Sie Ihren Leica Disto ein...";
                await App.Instance.Disto.StartScanningIfNotScanningAsync(frmp.CancellationTokenSource);
            }
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the previous model to the new one, so only
        /// the current model triggers status checks. The type test is exact, so a subclass of
        /// DistoStreckenMessung leaves the model null.
        /// </summary>
        private void PopupDistoMessung_BindingContextChanged(object sender, EventArgs e)
        {
            _log.TraceStart("PopupDistoMessung_BindingContextChanged");
            if(_distoEinzelMessungModel != null)
            {
                _distoEinzelMessungModel.PropertyChanged -= _distoEinzelMessungModel_PropertyChanged;
            }
            if (BindingContext != null && BindingContext.GetType() == typeof(DistoStreckenMessung))
            {
                _distoEinzelMessungModel = (DistoStreckenMessung)BindingContext;
                _distoEinzelMessungModel.PropertyChanged += _distoEinzelMessungModel_PropertyChanged;
            }
            else
            {
                _distoEinzelMessungModel = null;
            }


        }

        private void _distoEinzelMessungModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _log.TraceStart("_distoEinzelMessungModel_PropertyChanged");
            _log.Debug("PropertyName {0}", e.PropertyName);
            
            // Only these property names re-run CheckStatus. They are compared as strings, so they
            // must match the model's property names exactly.
            if(e.PropertyName == "Strecke1" ||
               e.PropertyName == "Strecke2" ||
               e.PropertyName == "GemittelteStrecke" ||
               e.PropertyName == "StandardAbweichnung")
            {
                CheckStatus();
            }
        }

        private void PopupDistoMessung_Closing(object sender, CancelEventArgs e)
        {
            // BtnSpeichern_Clicked removes the same handlers before setting the dialog result.
            App.Instance.Disto.DistanzEmpfangen -= Disto_DistanzEmpfangen;
            App.Instance.Disto.VerbindungsstatusAktualisiert -= Disto_VerbindungsstatusAktualisiert;
        }

        private void PopupDistoMessung_Opening(object sender, CancelEventArgs e)
        {
            App.Instance.Disto.DistanzEmpfangen += Disto_DistanzEmpfangen;
            App.Instance.Disto.VerbindungsstatusAktualisiert += Disto_VerbindungsstatusAktualisiert;
        }
        /// <summary>
        /// Marshals its work to the main thread because it touches controls and is called from
        /// model and device events. The returned task is not awaited, so the caller continues
        /// before the UI updates. The accept button is disabled first and re-enabled only for
        /// Gültig. Exceptions, including a null model, are logged rather than thrown.
        /// </summary>
        private void CheckStatus()
        {
            _log.TraceStart("CheckStatus");
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    btnMitDistoVerbinden.IsVisible = !App.Instance.Disto.IstVerbunden;
                    pnlAnleitung.IsVisible = App.Instance.Disto.IstVerbunden;
                    btnSpeichern.IsEnabled = false;

                    var status = _distoEinzelMessungModel.GetStatus();
                    _log.Debug("_distoEinzelMessungModel.GetStatus() => {0}", status);
                    switch (status)
                    {

                        case DistoStreckenMessung.StatusOption.Gültig:
                            btnSpeichern.IsEnabled = true;
                            break;
                        case DistoStreckenMessung.StatusOption.Strecke1Leer:
                            lblAnleitung.Text = "1. Strecke messen";
                            break;
                        case DistoStreckenMessung.StatusOption.Strecke2Leer:
                            lblAnleitung.Text = "2. Strecke messen";
                            break;
                        case DistoStreckenMessung.StatusOption.AbweichungZuHoch:
                            lblAnleitung.Text = "Abweichung zu hoch; erneut messen";
                            break;
                        // Any other status keeps the button disabled and leaves the previous
                        // instruction text in place.
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CheckStatus");
                }
            });
        }
       
        private void Disto_VerbindungsstatusAktualisiert(object sender, EventArgs e)
        {
            _log.TraceStart("Disto_VerbindungsstatusAktualisiert");
            CheckStatus();
        }

        private async void Disto_DistanzEmpfangen(object sender, DistValueEventHandler e)
        {
            App.Instance.Disto.ResetWinkel();

            _log.TraceStart("Disto_DistanzEmpfangen");

            // The status is read before the await, so the slot for this distance is chosen from
            // the state at the moment the distance arrives.
            var status = _distoEinzelMessungModel.GetStatus();
            _log.Debug("Strecke {0} Meter", Math.Round((double)e.value, 2));
            _log.Debug("_distoEinzelMessungModel.GetStatus", status);

            double dinstanz = e.value;            
            // Waits at most 1000 ms for an angle, and WhenAny does not cancel the angle task. If
            // the delay finishes first, the distance is used as received.
            var taskwinkel = App.Instance.Disto.LetzterWinkelCompletionSource.Task;
            var taskdelay = Task.Delay(1000);
            var ret = await Task.WhenAny(taskwinkel, taskdelay);
            _log.Debug("Hat Winkel: {0}", ret != taskdelay);
            // If the angle task faulted, reading Result throws an AggregateException. That is
            // logged here, and the unreduced distance is kept.
            try
            {
                if (ret != taskdelay)
                {
                    var winkelwert = taskwinkel.Result;
                    _log.Debug("Hat Winkel: {0}", winkelwert);
                    // The angle value is taken as Gradmaß and converted to Bogenmaß for Math.Cos.
                    // For example, 10.000 m at 30 gives cos(30°) × 10 ≈ 8.660 m.
                    NorbeTiaLT.Mathe.Winkel winkel = new NorbeTiaLT.Mathe.Winkel(NorbeTiaLT.Mathe.eWinkelArt.Gradmaß, winkelwert);
                    //Horizontalstrecke = Neigungsstrecke * cos(Neigung)
                    dinstanz = Math.Cos(winkel.Bogenmaß) * dinstanz;
                }
                else
                {
                    _log.Debug("kein Winkel innerhalb von 1000ms erhalten");
                }
            }
            catch (Exception exc)
            {
                _log.Error(exc);

            }

            // Strecke1Leer fills the first distance. Strecke2Leer fills the second and may accept
            // automatically. AbweichungZuHoch and Gültig both restart the pair, using the new
            // reading as the first distance and setting the second to 0.
            switch (status)
            {

                case DistoStreckenMessung.StatusOption.Strecke1Leer:
                    // Rounded to three places, so for example 8.66025 is stored as 8.660.
                    _distoEinzelMessungModel.Strecke1 = Math.Round(System.Convert.ToDouble(dinstanz),3);
                    Vibration.Vibrate(250);
                    break;
                case DistoStreckenMessung.StatusOption.Strecke2Leer:
                    _distoEinzelMessungModel.Strecke2 = Math.Round(System.Convert.ToDouble(dinstanz),3);
                    Vibration.Vibrate(250);

                    // The status is re-read because Strecke2 has just changed, and only a valid
                    // pair triggers the beep and automatic accept.
                    if(_distoEinzelMessungModel.GetStatus() == DistoStreckenMessung.StatusOption.Gültig)
                    {
                        Klassen.AudioManager.Beep();
                        // Accept runs on the main thread because it sets the dialog result from
                        // within a device event.
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            BtnSpeichern_Clicked(null, null);
                        });
                        
                    }

                    break;
                case DistoStreckenMessung.StatusOption.AbweichungZuHoch:
                    _log.Information("Messung wird wiederholt; vorherige Messungen weisen einen zu hohe Abweichung auf");
                    _distoEinzelMessungModel.Strecke1 = Math.Round(System.Convert.ToDouble(dinstanz), 3);
                    _distoEinzelMessungModel.Strecke2 = 0;
                    break;
                case DistoStreckenMessung.StatusOption.Gültig:                    
                    _log.Information("Messung wird erneut gestartet");
                    _distoEinzelMessungModel.Strecke1 = Math.Round(System.Convert.ToDouble(dinstanz), 3);
                    _distoEinzelMessungModel.Strecke2 = 0;
                    Vibration.Vibrate(250);
                    break;
                default:
                    break;
            }
        }


        

        /// <summary>
        /// Also called with null arguments for the automatic accept. It removes the device handlers
        /// first, so no later distance overwrites the accepted values, then reports true as the
        /// dialog result.
        /// </summary>
        private void BtnSpeichern_Clicked(object sender, EventArgs e)
        {
            App.Instance.Disto.DistanzEmpfangen -= Disto_DistanzEmpfangen;
            App.Instance.Disto.VerbindungsstatusAktualisiert -= Disto_VerbindungsstatusAktualisiert;
            this.SetDialogResult(true);
        }


    }
}
