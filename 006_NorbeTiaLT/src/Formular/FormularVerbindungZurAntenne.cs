/*
 * Builds the page where the user picks a GNSS profile, height system, undulation table and antenna
 * height, then connects to the receiver and, if the receiver supports it, to a correction-data
 * service before moving on to the map. The page is a single lazily created instance, so its chosen
 * profile, event subscriptions and button state carry over between visits. The selected profile
 * lives in aktuelleAntenne, while the live driver is always read through App.Instance.GNSSAntenne.
 * A connect goes through AntenneRegistrierenAsync, which creates the driver and subscribes to its
 * events, then through AntenneVerbindenAsync and optionally KorrekturDatenVerbindenAsync, ending
 * in GotoMapAsync. Button captions are refreshed by BeschreibeParameter and
 * BeschreibeAntenneVerbunden, including when a driver broadcasts a connection message.
 */
using DevExpress.XamarinForms.Editors;
using NorbeTia.Datenbank.GeoId;
using NorbeTia.Treiber.GNSS;
using NorbeTia.Treiber.Zugangsprofile;
using NorbeTiaLT.Controls;
using NorbeTiaLT.HilfsKlassen;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Klassen.Converter;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Forms.Progress;
using LiteDB;
using Microsoft.VisualStudio.Threading;
using Serilog;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular
{
    public class FormularVerbindungZurAntenne : GsMobileLitePage
    {
        /// <summary>
        /// Created on first access to Instanz and reused afterwards, so the constructor and its
        /// subscriptions run once per process.
        /// </summary>
        private static FormularVerbindungZurAntenne _instanz;
        public static FormularVerbindungZurAntenne Instanz { get { if (_instanz == null) _instanz = new FormularVerbindungZurAntenne(); return _instanz; } }

        private GNSSProfil _aktuelleAntenne;
        /// <summary>
        /// Besides storing the profile, the setter rebuilds the selection button caption: profile
        /// text plus a suffix chosen from the profile's APN entry, where a local APN gets a suffix
        /// by device idiom (desktop, phone, tablet, else generic) and any other APN gets " - GNSS
        /// RTK". If the connected driver defines its own antenna height, that height also
        /// overwrites the global GPS_AH. Assigning null shows "keine Antenne ausgewählt".
        /// </summary>
        public GNSSProfil aktuelleAntenne { get { return _aktuelleAntenne; } set { _aktuelleAntenne = value; if (value != null) { btnAntenne.Text = value.ToString(); var apn = GetApnProfil(value); if (apn != null) { if (apn.IstLocal) { if (Xamarin.Essentials.DeviceInfo.Idiom == Xamarin.Essentials.DeviceIdiom.Desktop) btnAntenne.Text += " - Desktop RTK"; else if (DeviceInfo.Idiom == Xamarin.Essentials.DeviceIdiom.Phone) btnAntenne.Text += " - Telefon RTK"; else if (DeviceInfo.Idiom == Xamarin.Essentials.DeviceIdiom.Tablet) btnAntenne.Text += " - Tablet RTK"; else btnAntenne.Text += " - lokales RTK"; } else btnAntenne.Text += " - GNSS RTK"; } if (Antenne != null) { if (Antenne.AntennenHöheVonAntenneDefiniert) { Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GPS_AH = Antenne.AntennenHöhe; } } } else btnAntenne.Text = "keine Antenne ausgewählt"; } }
        private ILogger _log = App.Log.ForContext<FormularVerbindungZurAntenne>();
        #region Konstruktor
        private FormularVerbindungZurAntenne()
        {

            // Logs unhandled exceptions from the whole app domain, not only from this page.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException; ;
            Title = Texte.VerbindungAufbauenTitel;
            Grid Root = new Grid();
            Root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Ten auto-height rows; rows 0 to 7 are filled below.
            Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            imgHeader = new Image { BackgroundColor = Farben.Rot, Source = Icons.HeaderAntenneEinrichten };

            Root.Children.Add(imgHeader);
            // The header row is forced to height 0, while the image's IsVisible still follows the
            // header setting.
            Root.RowDefinitions[0].Height = 0;
            imgHeader.IsVisible = Funktionen.HeaderGrafikVerwenden();

            // Label und Auswahl GNSS-Profil
            var lbl = new GsLabel { TextColor = Farben.TextFarbeHell, Text = Texte.VerbindungGNSSAuswahl, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Margin = new Thickness(Größen.Spacing, 0, Größen.Spacing, 0) };
            Root.Children.Add(lbl, 0, 1);
            btnAntenne = new GsMobileButton(Farben.ControlHintergrundfarbe2) { TextColor = Farben.TextFarbeHell, HeightRequest = Größen.GroßerButton, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(Größen.Spacing, 0, Größen.Spacing, 0) };
            Root.Children.Add(btnAntenne, 0, 2);

            // Höhensystem
            lbl = new GsLabel { TextColor = Farben.TextFarbeHell, Text = Texte.VerbindungHSTAuswahl, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Margin = new Thickness(Größen.Spacing, 0, Größen.Spacing, 0) };
            Root.Children.Add(lbl, 0, 3);
            btnHST = new GsMobileButton(Farben.ControlHintergrundfarbe2) { TextColor = Farben.TextFarbeHell, HeightRequest = Größen.GroßerButton, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(Größen.Spacing, 0, Größen.Spacing, 0) };
            Root.Children.Add(btnHST, 0, 4);
            btnHST.Clicked += BtnHST_Clicked;

            // Undulationsdaten
            btnUndulation = new GsMobileButton(Farben.ControlHintergrundfarbe2) { TextColor = Farben.TextFarbeHell, Text = Texte.VerbindungOhneUndulationstabelle, HeightRequest = Größen.GroßerButton, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(Größen.Spacing, Größen.Spacing, Größen.Spacing, 0) };
            btnUndulation.Clicked += BtnUndulation_Clicked;
            Root.Children.Add(btnUndulation, 0, 5);

            // Antennenhöhe
            lbl = new GsLabel { TextColor = Farben.TextFarbeHell, Text = Texte.VerbindungAntennhöheAuswahl, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Margin = new Thickness(Größen.Spacing, 0, Größen.Spacing, 0) };
            Root.Children.Add(lbl, 0, 6);
            btnAH = new GsMobileButton(Farben.ControlHintergrundfarbe2) { TextColor = Farben.TextFarbeHell, HeightRequest = Größen.GroßerButton, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(Größen.Spacing, 0, Größen.Spacing, 0) };
            // Two-way binding to GPS_AH through MeterToTextKonverter with converter parameter 3;
            // its source is the GNSS settings object set as this button's own BindingContext in
            // OnAppearing, which also keeps it from inheriting the page's BindingContext.
            btnAH.SetBinding(SimpleButton.TextProperty, new Binding("GPS_AH", BindingMode.TwoWay, new MeterToTextKonverter(), 3));
            Root.Children.Add(btnAH, 0, 7);
            btnAH.Clicked += BtnAH_Clicked;

            var BtnGrid = new Grid();
            // Bottom button bar: row 0 takes the remaining height for the scrolling settings, row
            // 1 is fixed at RiesigerButton height.
            BtnGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star }); BtnGrid.RowDefinitions.Add(new RowDefinition { Height = Größen.RiesigerButton });
            BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { }); BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { });
            btnAntenneVerbinden = new GsMobileButton(Farben.Orange) { Text = Texte.VerbindungAntenneVerbinden, TextColor = Farben.TextFarbeHell, Icon = Icons.AktuellePosition.Hell, HeightRequest = Größen.RiesigerButton, Margin = new Thickness(Größen.Spacing, (double)Größen.Spacing, 0, 0) };
            btnAntenneVerbinden.Clicked += BtnAntenneVerbinden_Clicked;
            btnKarte = new GsMobileButton(Farben.Orange) { Text = Texte.VerbindungKarteAnzeigen, TextColor = Farben.TextFarbeHell, Icon = Icons.Karte.Hell, HeightRequest = Größen.RiesigerButton, Margin = new Thickness(0, Größen.Spacing, 0, 0) };
            btnKarte.Clicked += BtnKarte_Clicked;

            Root.HorizontalOptions = LayoutOptions.FillAndExpand;

            var sv = new ScrollView { Content = Root };
            Root.ColumnDefinitions.Clear();
            sv.HorizontalOptions = LayoutOptions.FillAndExpand;
            // The scroll view spans both columns of row 0; the map button then goes in column 0
            // and the connect button in column 1 of row 1.
            Grid.SetColumnSpan(sv, 2);
            BtnGrid.Children.Add(sv);
            BtnGrid.Children.Add(btnKarte, 0, 1);
            BtnGrid.Children.Add(btnAntenneVerbinden, 1, 1);
            // On small displays only the connect button is reduced to GroßerButton height.
            if (Funktionen.IstKleinesDisplay()) btnAntenneVerbinden.HeightRequest = Größen.GroßerButton;



            Content = BtnGrid;

            // Both messages just refresh the connect and map buttons; BeschreibeAntenneVerbunden
            // switches to the main thread itself, so the callbacks can run on any thread.
            MessagingCenter.Subscribe<BasisGNSS>(this, "AntenneVerbunden", (sender) => { BeschreibeAntenneVerbunden(); });
            MessagingCenter.Subscribe<BasisGNSS>(this, "KorrekturDatenVerbunden", (sender) => { BeschreibeAntenneVerbunden(); });
            // Bound against the page BindingContext, which AntenneRegistrierenAsync sets to the
            // driver, so the button follows the driver's UnterstütztGPS.
            btnAntenneVerbinden.SetBinding(IsEnabledProperty, nameof(BasisGNSS.UnterstütztGPS));
            btnAntenne.Clicked += btnAntenne_Click;
        }


        #endregion

        #region Form
        #region UI
        GsMobileButton btnAntenne;
        GsMobileButton btnAntenneVerbinden;
        GsMobileButton btnHST;
        GsMobileButton btnUndulation;
        GsMobileButton btnAH;
        GsMobileButton btnKarte;
        Image imgHeader;
        /// <summary>
        /// Progress form of the connect or disconnect in progress; Antenne_LogInfo writes driver
        /// progress messages into its title while this is non-null.
        /// </summary>
        frmProgress frmLogInfo;
        #endregion

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _log.Error((Exception)e.ExceptionObject);
        }

        /// <summary>
        /// Pushes the current global antenna height to the driver, if one is registered, before
        /// opening the map, so the receiver measures with the height shown on this page.
        /// </summary>
        private void BtnKarte_Clicked(object sender, EventArgs e)
        {
            JoinableTask jt = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                if (App.Instance.GNSSAntenne != null) await App.Instance.GNSSAntenne.SetAntennenHöheAsync(Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GPS_AH);
                await GotoMapAsync();
            });
        }

        /// <summary>
        /// Auswahl einer Undulationstabelle
        /// </summary>
        private async void BtnUndulation_Clicked(object sender, EventArgs e)
        {
            _log.Information("BtnUndulation_Clicked");
            await FormularEinstellungen.UndulationsTabelleEinstellungenAsync();
            BeschreibeParameter();
        }

        /// <summary>
        /// Auswahl des Höhensystems (h|(H))
        /// </summary>
        private void BtnHST_Clicked(object sender, EventArgs e)
        {
            _log.Information("BtnHST_Clicked");
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                await FormularEinstellungen.HöhenStatusEinstellenAsync();
                BeschreibeParameter();
            });
        }

        /// <summary>
        /// Auswahl der Antennenhöhe
        /// </summary>
        private void BtnAH_Clicked(object sender, EventArgs e)
        {
            _log.Information("BtnAH_Clicked");


            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                // The height is stored only when the dialog ends with a result; on cancel GPS_AH
                // keeps its value. The button caption is not set here but comes from its binding
                // on GPS_AH.
                DialogResult<decimal> erg = await FormularEinstellungen.AntennenHöheEinstellenAsync();
                if (erg.Aktion == eDialogAction.Ergebnis)
                    Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GPS_AH = (double)erg.Value;
            });
        }

        /// <summary>
        /// Rebuilds the parameter button captions from the stored settings and decides whether the
        /// antenna height can be edited.
        /// </summary>
        private void BeschreibeParameter()
        {
            _log.Information("BeschreibeParameter");
            // Editing is locked when the height is fixed in the settings; the following check can
            // only disable further, when the connected driver supplies the height itself.
            btnAH.IsEnabled = !Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GPS_AH_Fix;
            if (Antenne != null)
                if (Antenne.AntennenHöheVonAntenneDefiniert)
                    btnAH.IsEnabled = false;
            btnHST.Text = string.Format(Texte.VerbindungHSTAusgewählt, Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_HST);
            // An empty or whitespace table name shows the "without undulation table" caption;
            // otherwise the name is formatted into the caption.
            if (string.IsNullOrWhiteSpace(Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle))
            {
                btnUndulation.Text = Texte.VerbindungOhneUndulationstabelle;
            }
            else
            {
                btnUndulation.Text = string.Format(Texte.VerbindungUndulationstabelleAusgewählt, Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            BeschreibeAntenneVerbunden();
            btnAH.BindingContext = Projektmanager.Instanz.Einstellung.Globalparameter.GNSS;
            // The is-string test is false for null, so a missing setting skips the lookup.
            if (Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle is string)
            {
                if (!string.IsNullOrWhiteSpace(Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle))
                {
                    GeoidDatenbank erg = null;
                    // The stored table name must be a key of the loaded geoid databases; if not,
                    // the user is told (the alert is not awaited) and the setting is cleared, so
                    // later checks treat it as "no table".
                    if (!Projektmanager.Instanz.Einstellung.Globalparameter.GeoidDatenbanken.TryGetValue(Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle, out erg))
                    {
                        _log.Information("Undulationstabelle konnte nicht gefunden werden. Wert NULL setzen und Anwender auffordern, die Tabelle erneut zu laden.");
                        DisplayAlert(string.Empty, string.Format(Texte.VerbindungUndulationstabelleNichtGefunden, Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle), Texte.AllgemeinOK);
                        Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle = null;
                    }
                }
            }
            BeschreibeAntenneVerbunden();
            BeschreibeParameter();
            // A default profile is chosen only while none is selected yet; assigning null first
            // already sets the "no antenna" caption through the setter.
            if (aktuelleAntenne == null)
            {
                aktuelleAntenne = null;
                // Starts from the first profile whose driver is not Manuell, then replaces it with
                // the profile named as last chosen. Example: profiles A (Manuell), B, C with last
                // choice "C" gives B, then C; with last choice "A", A is chosen even though manual
                // profiles are skipped for the default. If several profiles share the name, the
                // last one found wins.
                if (Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.GNSSProfile.Count() > 0)
                    aktuelleAntenne = Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.GNSSProfile.Query().Where(x => x.Treiber != eGNSSTreiber.Manuell).FirstOrDefault();
                var ZuletztGewählteAntenne = Projektmanager.Instanz.Einstellung.LokaleEinstellungen.ZuletzteGewählteAntenne;
                if (!string.IsNullOrWhiteSpace(ZuletztGewählteAntenne))
                {
                    foreach (var item in Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.GNSSProfile.FindAll())
                    {
                        if (item.Bezeichnung == ZuletztGewählteAntenne)
                        {
                            aktuelleAntenne = item;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes the page's handlers before disconnecting, so the closing driver no longer
        /// reaches this page, and clears the global driver even if it was registered but not
        /// connected.
        /// </summary>
        private async Task AntenneTrennenAsync()
        {
            if (Antenne != null)
            {
                if (Antenne.AntenneVerbunden)
                {
                    using (frmProgress frmp = new frmProgress())
                    {
                        frmp.Titel = Texte.VerbindungZurAntenneWirdGetrenntBitteWarten;
                        App.Instance.GNSSAntenne.ProgressInfo -= Antenne_LogInfo;
                        App.Instance.GNSSAntenne.BenutzerErrorMeldungEvent -= Antenne_BenutzerErrorMeldungEvent;
                        await Antenne.AntenneTrennenAsync();
                    }
                }
                App.Instance.GNSSAntenne = null;
            }
        }
        #region Antennenverbindung

        /// <summary>
        /// Every access reads the app-wide driver, so this value changes whenever
        /// App.Instance.GNSSAntenne is replaced or cleared.
        /// </summary>
        private BasisGNSS Antenne => App.Instance.GNSSAntenne;

        /// <summary>
        /// The button is disabled before the connect flow starts. It is enabled again when the
        /// connect flow has finished, whether it succeeded, failed or was cancelled.
        /// </summary>
        private void BtnAntenneVerbinden_Clicked(object sender, EventArgs e)
        {
            btnAntenneVerbinden.IsEnabled = false;

            // The button acts as a toggle: without a connected driver it registers and connects,
            // otherwise it disconnects. Every early return and exception still passes through
            // finally and re-enables the button.
            JoinableTask jt = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                try
                {

                    _log.Information("BtnAntenneVerbinden_Clicked");
                    // Without an undulation table the user must confirm; declining ends the flow
                    // before Bluetooth is checked.
                    if (string.IsNullOrWhiteSpace(Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle))
                    {
                        bool erg = await Shell.Current.DisplayAlert("Fehlende Tabelle", "Es wurde keine Undulationstabelle ausgewählt. Möchten Sie dennoch fortfahren?", "Fortfahren", "Abbrechen");
                        if (!erg) return;
                    }
                    if (!Bluetooth.IsBluetoothEnabled())
                    {
                        _log.Warning("Bluetooth deaktiviert. return");
                        await DisplayAlert("", Texte.BluetoothAktivieren, Konstanten.Texte.AllgemeinOK);
                        return;
                    }

                    if (Antenne == null || !Antenne.AntenneVerbunden)
                    {
                        // Registration can leave Antenne unchanged (no profile chosen) or
                        // unusable, hence the check for a driver with UnterstütztGPS before
                        // connecting.
                        await AntenneRegistrierenAsync();

                        if (Antenne != null && Antenne.UnterstütztGPS)
                        {
                            using (CancellationTokenSource cts = new CancellationTokenSource())
                            {
                                // The progress form receives the token source, so cancelling from
                                // the form cancels AntenneVerbindenAsync; the resulting
                                // TaskCanceledException is caught below and only logged.
                                using (frmProgress frmp = new frmProgress(cts))
                                {
                                    frmLogInfo = frmp;
                                    frmp.Show(Texte.VerbindungZurAntenneBitteWarten);
                                    // The IMU setting is copied to the receiver before
                                    // AntenneVerbindenAsync, so the connection is made with the
                                    // project's current choice (a receiver without IMU measures without it).
                                    Antenne.ImuVerwenden = Antenne.HatImu && Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.ImuVerwenden;
                                    // On success, serial number, designation, height system and
                                    // undulation table are stored as parameters of the active
                                    // project before the next step.
                                    if (await Antenne.AntenneVerbindenAsync(cts))
                                    {
                                        await Projektmanager.Instanz.AktivesProjekt.Parameter.SetParameterAsync(Konstanten.Texte.ProjektParamAntennenSeriennummerKey, Antenne.Seriennummer);
                                        await Projektmanager.Instanz.AktivesProjekt.Parameter.SetParameterAsync(Konstanten.Texte.ProjektParamAntennenBezeichnungKey, Antenne.Bezeichnung);
                                        await Projektmanager.Instanz.AktivesProjekt.Parameter.SetParameterAsync(Konstanten.Texte.ProjektParamHSTKey, Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_HST);
                                        await Projektmanager.Instanz.AktivesProjekt.Parameter.SetParameterAsync(Konstanten.Texte.ProjektParamUndulationsTabelleKey, Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle);
                                        // Receivers without correction-data support go straight to
                                        // the map; the others continue through
                                        // KorrekturDatenVerbindenAsync with the same progress
                                        // form.
                                        if (!Antenne.UnterstütztKorrekturDaten)
                                        {
                                            frmp.Close();
                                            await GotoMapAsync();
                                        }
                                        else
                                        {
                                            await KorrekturDatenVerbindenAsync(frmp);
                                        }
                                    }
                                    else
                                    {
                                        frmp.Close();
                                        await DisplayAlert("", Texte.VerbindungKeineVerbindungZurAntenne, Texte.AllgemeinOK);
                                    }
                                    frmLogInfo = null;
                                }
                            }
                        }
                        else await DisplayAlert("", Texte.VerbindungKeineVerbindungZurAntenne, Texte.AllgemeinOK);
                    }
                    else
                    {
                        // The disconnect branch leaves the driver in App.Instance.GNSSAntenne with
                        // its events subscribed; the next connect replaces it in
                        // AntenneRegistrierenAsync.
                        using (frmProgress frmp = new frmProgress())
                        {
                            frmLogInfo = frmp;
                            frmp.Titel = Texte.VerbindungZurAntenneWirdGetrenntBitteWarten;
                            await Antenne.AntenneTrennenAsync();
                            frmLogInfo = null;
                        }
                        BeschreibeAntenneVerbunden();
                    }
                }
                catch (TaskCanceledException)
                {
                    _log.Information("Bentzerabbruch btnAntenneVerbinden");
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    // Any other error is shown to the user with the full exception text.
                    await DisplayAlert(Texte.AllgemeinFehler, ex.ToString(), Texte.AllgemeinOK);
                }
                finally
                {
                    btnAntenneVerbinden.IsEnabled = true;
                }
            });
        }

        /// <summary>
        /// Writes each driver progress message into the title of the open progress form; any
        /// exception from setting the title is swallowed, so it does not go back into the driver
        /// that raised the event.
        /// </summary>
        private void Antenne_LogInfo(object sender, AntennenInfoMeldung e)
        {
            if (frmLogInfo != null)
            {
                try
                {
                    frmLogInfo.Titel = e.Meldung;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A user-facing driver error closes the open progress form and shows the message without
        /// awaiting the alert.
        /// </summary>
        private void Antenne_BenutzerErrorMeldungEvent(object sender, AntennenErrorMeldung e)
        {
            if (frmLogInfo != null) frmLogInfo.Close();
            DisplayAlert(e.Titel, e.Meldung, "OK");

        }

        /// <summary>
        /// Decides whether correction data may be connected. Zugang starts true, so for a non-local
        /// APN the service is connected directly. A local APN, which means RTK through this device,
        /// additionally needs an RTK profile, an internet connection and a correctly configured
        /// antenna. Example: local APN with RTK profile, online and configured connects and opens
        /// the map. Without an RTK profile Zugang stays false, nothing is connected and the page
        /// stays open. A failed configuration check closes the progress form, shows the driver's
        /// message and returns.
        /// </summary>
        private async Task KorrekturDatenVerbindenAsync(frmProgress frmp)
        {
            frmp.Titel = "";
            _log.Information("BtnKorrekturDaten_Clicked");

            if (Antenne != null)
            {
                if (Antenne.UnterstütztKorrekturDaten)
                {
                    // An existing correction-data connection is reused and the map opened.
                    if (Antenne.KorrekturDatenVerbunden)
                    {
                        await GotoMapAsync();
                    }
                    else
                    {
                        _log.TraceStart("KorrekturDatenVerbindenAsync");
                        bool Zugang = true;
                        if (Antenne.APNProfil != null && Antenne.APNProfil.IstLocal)
                        {
                            Zugang = false;
                            _log.TraceStart("RTK über Mobilgerät aufbauen");
                            if (Antenne.RTKProfil != null)
                            {
                                frmp.Show(Texte.VerbindungInternetWirdAufgebaut);
                                if (await Funktionen.OnlineAsync())
                                {                                    
                                    Zugang = true;
                                }
                                else
                                {
                                    _log.Information("keine Internetverbindung vorhanden");
                                    Zugang = false;
                                    await DisplayAlert(Texte.VerbindungKeinInternetTitel, Texte.VerbindungKeinInternetText, Texte.AllgemeinOK);
                                }
                                if (Zugang)
                                {
                                    // Test der lokalen Antenne auf Konfiguration bevor RTK über Mobilgerät aufgebaut wird
                                    frmp.Show("Überprüfe Antennenkonfiguration");
                                    if (await Antenne.IstKorrektKonfiguriertAsync())
                                    {
                                        Zugang = true;
                                    }
                                    else
                                    {
                                        frmp.Close();
                                        await DisplayAlert("Konfigurieren Sie Ihre Antenne.", Antenne.KonfigurationsMeldung, "OK");
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                Zugang = false;
                            }
                        }

                        if (Zugang)
                        {
                            frmp.Titel = "verbinde mit Korrekturdaten-Dienst";
                            await Antenne.RTKVerbindenAsync();
                            await GotoMapAsync();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Resets the resume cache before navigating to the "karte" route.
        /// </summary>
        private async Task GotoMapAsync()
        {
            Funktionen.CacheNachResumeReset();
            await Shell.Current.GoToAsync("karte");
        }
        #endregion;

        private void btnAntenne_Click(object sender, EventArgs e)
        {
            JoinableTask jt = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                _log.TraceStart("btnAntenne_Click");
                // The previous driver is disconnected before the selection dialog opens, even if
                // the user then cancels it; its events stay subscribed and it stays registered.
                if (Antenne != null)
                {
                    _log.Information("bereits ausgewählte Antenne wird getrennt");
                    await Antenne.AntenneTrennenAsync();
                }
                if (await FormularAntennenAuswahl.Instanz.ShowDialogAsync())
                {
                    // Assigning through the setter also updates the button caption and, if
                    // applicable, the global antenna height.
                    aktuelleAntenne = FormularAntennenAuswahl.Instanz.AusgewählteAntenne;
                    _log.Information("Es wurde ein GNSS Profil zugewiesen.");
                }
                else
                    _log.Information("GNSS Profil zuweisung abgebrochen.");
            });


        }

        /// <summary>
        /// Replaces the registered driver with a new one built from the selected profile. Without a
        /// selected profile it only alerts and leaves App.Instance.GNSSAntenne as it is.
        /// </summary>
        private async Task AntenneRegistrierenAsync()
        {
            _log.Information("AntenneRegistrieren");

            // Wenn noch keine Antenne ausgewählt wurde...wird der Button gedrückt

            if (aktuelleAntenne == null)
            {
                await DisplayAlert("", Texte.GNSSTreiberAuswahl, Texte.AllgemeinOK);
                _log.Information("keine Antenne gewählt.");
                return;
            }

            // The old driver is unsubscribed before being disconnected, so its progress and error
            // events no longer reach this page alongside the new driver's.
            if (App.Instance.GNSSAntenne != null)
            {
                App.Instance.GNSSAntenne.ProgressInfo -= Antenne_LogInfo;
                App.Instance.GNSSAntenne.BenutzerErrorMeldungEvent -= Antenne_BenutzerErrorMeldungEvent;
                await App.Instance.GNSSAntenne.AntenneTrennenAsync();

            }

            var Profil = aktuelleAntenne;
            // The profile name is saved so OnAppearing can reselect it later.
            Projektmanager.Instanz.Einstellung.LokaleEinstellungen.ZuletzteGewählteAntenne = Profil.Bezeichnung;
            // The local name hides the Antenne property; if GetGnssAntenne returns null, the
            // previous, now disconnected driver stays registered.
            var Antenne = await Funktionen.GetGnssAntenne(Profil);
            if (Antenne != null)
            {
                // The antenna height is sent before the page subscribes to the driver's events and
                // registers it app-wide.
                await Antenne.SetAntennenHöheAsync(Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GPS_AH);
                Antenne.ProgressInfo += Antenne_LogInfo;
                Antenne.BenutzerErrorMeldungEvent += Antenne_BenutzerErrorMeldungEvent;
                App.Instance.GNSSAntenne = Antenne;
                // Making the driver the page BindingContext drives the IsEnabled binding of the
                // connect button through UnterstütztGPS.
                BindingContext = Antenne;
            }
        }

        private APNProfil GetApnProfil(GNSSProfil Profil)
        {
            // Looks up the APN entry whose ID equals the profile's APNProfil value; the GNSSProfil
            // setter handles a missing entry as null.
            return Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.FindOne(x => x.ID == Profil.APNProfil);
        }
        /// <summary>
        /// Runs on the main thread so it can be called from driver messages; the returned task is
        /// not awaited. Connected shows a green disconnect button and the "show map and measure"
        /// caption, otherwise both buttons show their connect captions in orange.
        /// </summary>
        private void BeschreibeAntenneVerbunden()
        {
            Task t = MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (Antenne != null && Antenne.AntenneVerbunden)
                {
                    btnKarte.BackgroundColor = Konstanten.Farben.Orange;
                    btnKarte.Text = Texte.VerbindungKarteAnzeigenUndMessen;
                    btnAntenneVerbinden.BackgroundColor = Konstanten.Farben.Grün;
                    btnAntenneVerbinden.Text = Texte.VerbindungAntenneTrennen;
                }
                else
                {
                    btnKarte.BackgroundColor = Konstanten.Farben.Orange;
                    btnKarte.Text = Texte.VerbindungKarteAnzeigen;
                    btnAntenneVerbinden.BackgroundColor = Konstanten.Farben.Orange;
                    btnAntenneVerbinden.Text = Texte.VerbindungAntenneVerbinden;
                }
            });
        }

        #endregion
    }
}
