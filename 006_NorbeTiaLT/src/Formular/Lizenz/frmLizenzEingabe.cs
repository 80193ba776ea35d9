/*
 * Lets the user enter a 16-character license key, or request a demo key, and activates it online
 * for this device. Pressing the activate button turns the key into the dashed 19-character form.
 * It then sends the key, the device name and the installation ID to App.LizenzClient. The returned
 * License is accepted only when its signature verifies against the public key and its status
 * attribute is "aktiv". On success the License is kept in Lizenz and the page closes; every other
 * outcome is shown in an alert and the page stays open.
 */
using DevExpress.XamarinForms.Editors;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.Funktionen;
using Microsoft.VisualStudio.Threading;
using Serilog;
using Standard.Licensing;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Konstanten = NorbeTiaLT.Klassen.Konstanten;
using Texte = NorbeTiaLT.Klassen.Konstanten.Texte;

namespace NorbeTiaLT.Formular.Lizenz
{
    public class frmLizenzEingabe : GsMobileLitePage
    {
        private ILogger _Log = App.Log.ForContext<frmLizenzEingabe>();
        GsMobileLiteTextEdit txtLizenznummer;
        GsMobileButton btnSpeichern;
        GsMobileButton btnDemoAktivieren;
        /// <summary>
        /// Set only after a successful activation; it stays null if the page is closed without one.
        /// </summary>
        public License Lizenz { get; set; }
        /// <summary>
        /// Starts as the constructor argument and is overwritten with the upper-cased, dashed key
        /// just before each activation request, whether or not that request then succeeds.
        /// </summary>
        string _Produktschlüssel;
        /// <summary>Der zuletzt aktivierte Produktschlüssel.</summary>
        public string Produktschlüssel => _Produktschlüssel;

        public frmLizenzEingabe(string Produktschlüssel)
        {
            _Produktschlüssel = Produktschlüssel;
            Title = Texte.Lizenzschlüssel;
            // Four equal star rows: header image, question, key field and buttons.
            var MainLayout = new Grid
            {
                Margin = new Thickness() { Left = 0, Right = 0, Bottom = 0, Top = 0 }
            };
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Image Img = new Image
            {
                BackgroundColor = Konstanten.Farben.Rot,
                Source = Icons.HeaderAppAktivieren,
                IsVisible = Funktionen.HeaderGrafikVerwenden()
            };
            MainLayout.Children.Add(Img);
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            GsMobileLiteLabel label = new GsMobileLiteLabel("Wie lautet Ihre persönliche Lizenz-Nummer?", NamedSize.Medium);
            MainLayout.Children.Add(label, 0, 1);

            // The mask shapes the input into four groups of four separated by dashes; the field is
            // prefilled with the key passed in.
            txtLizenznummer = new GsMobileLiteTextEdit
            {
                Mask = "CCCC-CCCC-CCCC-CCCC",
                LabelText = "Lizenznummer",
                Margin = new Thickness(Konstanten.Größen.Spacing, Konstanten.Größen.Spacing, Konstanten.Größen.Spacing, Konstanten.Größen.Spacing),
                Text = _Produktschlüssel,
            };
            MainLayout.Children.Add(txtLizenznummer, 0, 2);

            FlexLayout fl = new FlexLayout
            {
                Direction = FlexDirection.Row,
                Wrap = FlexWrap.NoWrap,
                JustifyContent = FlexJustify.SpaceAround,
                AlignItems = FlexAlignItems.Center,
                AlignContent = FlexAlignContent.Center
            };

            btnSpeichern = new GsMobileButton(Konstanten.Farben.AkzentFarbe, NamedSize.Medium)
            {
                HeightRequest = Größen.RiesigerButton,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(Konstanten.Größen.Spacing, Konstanten.Größen.Spacing, Konstanten.Größen.Spacing, 0)
            };
            if (Funktionen.IstKleinesDisplay()) { btnSpeichern.HeightRequest = Größen.GroßerButton; }
            btnSpeichern.Text = Texte.LizenzAktivieren;
            btnSpeichern.Clicked += BtnSpeichern_Clicked;
            fl.Children.Add(btnSpeichern);

            #region Lizenz anfordern
            btnDemoAktivieren = new GsMobileButton(Konstanten.Farben.AkzentFarbe, NamedSize.Medium)
            {
                HeightRequest = Größen.RiesigerButton,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(Konstanten.Größen.Spacing, Konstanten.Größen.Spacing, Konstanten.Größen.Spacing, Konstanten.Größen.Spacing)
            };
            if (Funktionen.IstKleinesDisplay()) { btnDemoAktivieren.HeightRequest = Größen.GroßerButton; }
            btnDemoAktivieren.Text = Texte.LizenzDemoAnfrage;
            btnDemoAktivieren.Clicked += BtnDemoAktivieren_Clicked;
            fl.Children.Add(btnDemoAktivieren);
            btnDemoAktivieren.IsVisible = true;
            #endregion
            MainLayout.Children.Add(fl, 0, 3);

            Content = MainLayout;
        }

        private void BtnDemoAktivieren_Clicked(object sender, EventArgs e)
        {
            _Log.Information("BtnDemoAktivieren_Clicked");
            frmDemoAnfordern demo = new frmDemoAnfordern();
            // The click handler returns at once; the demo dialog and the activation that follows
            // run through the shared JoinableTaskFactory.
            JoinableTask task = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                if(await demo.ShowDialogAsync())
                {
                    // The demo key is filled in and locked so it cannot be edited. A second later
                    // it is activated automatically, along the same path as the activate button.
                    txtLizenznummer.Text = demo.Produktschlüssel;
                    txtLizenznummer.IsReadOnly = true;
                    await Task.Delay(1000);
                    BtnSpeichern_Clicked(this, new EventArgs());
                }
            });
        }

        private void BtnSpeichern_Clicked(object sender, EventArgs e)
        {
            JoinableTask task = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                try
                {
                    _Log.Information("BtnSpeichern_Clicked");
                    License LizenzDatei = null;
                    string serienummer = txtLizenznummer.Text;
                    // A key typed without dashes has 16 characters. Dashes are inserted from the
                    // right so the earlier positions stay valid: ABCD1234EFGH5678 becomes
                    // ABCD1234EFGH-5678, then ABCD1234-EFGH-5678, then ABCD-1234-EFGH-5678, which
                    // has 19 characters.
                    if (serienummer.Length == 16)
                    {
                        // Unvollständigen Produktschlüssel ergänzen
                        serienummer = serienummer.Insert(12, "-");
                        serienummer = serienummer.Insert(8, "-");
                        serienummer = serienummer.Insert(4, "-");
                    }
                    // Any other length, including an empty field, skips activation and shows the
                    // incomplete-key alert.
                    if (serienummer.Length == 19)
                    {
                        // The progress form is shown only during the network call and is disposed
                        // before the result is checked.
                        using (frmProgress frmp = new frmProgress())
                        {
                            frmp.Titel = Texte.LizenzProgressLizenzAktivieren;

                            _Produktschlüssel = serienummer.ToUpper();
                            // Only the first group of the key is logged; the rest is masked.
                            _Log.Debug("Produktschlüssel: " + serienummer.Substring(0, 4) + "-****-****-****");

                            IXRITRA.Funktionen.WebApi.Lizenz.Austausch.LizenzAktivierungV1 token = new IXRITRA.Funktionen.WebApi.Lizenz.Austausch.LizenzAktivierungV1 { LizenzSchlüssel = _Produktschlüssel };
                            // The installation ID is sent both inside the computer name and as the
                            // fingerprint, identifying this installation to the server.
                            token.ComputerName = DeviceInfo.Name + " ID:" + Anwendung.InstallationsID();
                            token.Fingerprint = Anwendung.InstallationsID();
                            _Log.Information("App.LizenzClient.AktivierenAsync");
                            LizenzDatei = await App.LizenzClient.AktivierenAsync(token);
                        }
                        // A null result, or a signature that does not verify with the built-in
                        // public key, is treated as an invalid key.
                        if ((LizenzDatei != null) && (LizenzDatei.VerifySignature(IXRITRA.Funktionen.WebApi.Lizenz.Konstanten.ÖffentlicherLizenzSchlüssel)))
                        {
                            // Der Produktschlüssel ist gültig.
                            string Status = LizenzDatei.AdditionalAttributes.Get("status");
                            // A missing status attribute becomes an empty string, so the log and
                            // the comparison below always get a string.
                            if (Status == null) Status = string.Empty;
                            _Log.Debug("Status '" + Status + "'");
                            // Only the status "aktiv" completes activation; any other status is
                            // shown as the alert title.
                            if (Status == "aktiv")
                            {
                                await Task.Delay(1000);
                                Lizenz = LizenzDatei;
                                // https://stackoverflow.com/questions/63660634/android-version-of-xamarin-app-doesnt-displays-activity-properly-when-trying-to
                                // Option 1: Dieser Aufruf ist nicht Thread-safe
                                try  // Try-catch-Block, wenn das Formular über Modal = true geöffnet worden ist
                                {
                                    // If setting DialogResult throws, the page is closed by
                                    // popping the Shell navigation stack instead. If that fails
                                    // too, the failure is ignored and the page stays open.
                                    DialogResult = true;
                                }
                                catch
                                {
                                    // Option 2
                                    try
                                    {
                                        await Shell.Current.Navigation.PopAsync();
                                    }
                                    catch { }
                                }
                            }
                            else
                            {
                                await DisplayAlert(Status, Texte.LizenzProduktschlüsselKonnteNichtaktiviert, NorbeTiaLT.Einstellungen.Konstanten.OK);
                            }
                        }
                        else
                        {
                            _Log.Information("ungültiger Produktschlüssel");
                            await DisplayAlert("", Texte.LizenzUngültig, NorbeTiaLT.Einstellungen.Konstanten.OK);
                        }
                    }
                    else
                    {
                        _Log.Information("Dieser Produktschlüssel kann nicht verwendet werden #1");
                        await DisplayAlert("", Texte.LizenzProduktschlüsselUnvollständig, NorbeTiaLT.Einstellungen.Konstanten.OK);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including one from the activation call, is logged and its
                    // full text is shown to the user; the page stays open.
                    _Log.Error(ex, "");
                    await DisplayAlert("", ex.ToString(), "OK");
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focuses the key field each time the page appears, so the user can start typing at
            // once.
            txtLizenznummer.Focus();
        }
    }
}
