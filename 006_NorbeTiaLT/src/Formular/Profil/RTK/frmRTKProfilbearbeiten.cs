/*
 * Builds a Xamarin.Forms page that edits an RTK correction profile in place. Entries for name, IP
 * address, port, user, password and mountpoint are bound by property name to the profile given to
 * the constructor, so typed changes land in that object. Two buttons contact the NTRIP caster the
 * profile points to. One fetches the source table and lets the user pick a mountpoint from the
 * RTCM 3 streams; the other checks that the stored mountpoint is listed and then tries to log in
 * to it. Both run the same chain under a progress overlay that is closed before any alert: device
 * network state, an online check, the source table request, then the format filter.
 */
using System.Linq;
using Serilog;
using System.Net;
using System;
using Xamarin.Forms;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using System.Net.Sockets;
using System.Text;
using Xamarin.Essentials;
using NorbeTiaLT.Controls;
using NorbeTia.Treiber.NTRIP;
using NorbeTia.Treiber.Zugangsprofile;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.Controls;
using static IXRITRA.Logging.SerilogExtension;

namespace NorbeTiaLT.Formular.Profil.RTK
{
    internal class frmRTKProfilbearbeiten : GsMobileLitePage
    {
        /// <summary>
        /// Logger tied to this page type through ForContext, so its entries carry that source
        /// context; both click handlers and the trace calls write through it.
        /// </summary>
        ILogger Log;

        private GsMobileButton btnMountpoint;
        private GsMobileButton btnTesten;

        /// <summary>
        /// Source-table format strings accepted as RTCM 3, each written with and without the space.
        /// Contains on a string array compares exactly and case-sensitively, so "RTCM 3.2" passes
        /// while "rtcm3", "RTCM 3.0" or "RTCM 2.3" are dropped.
        /// </summary>
        private static readonly string[] NtripStreamFormats = { "RTCM 3", "RTCM3", "RTCM 3.1", "RTCM3.1", "RTCM 3.2", "RTCM3.2", "RTCM 3.3", "RTCM3.3" };

        /// <summary>
        /// The profile being edited, which is also the BindingContext, so what the handlers read
        /// from it is what the entries currently show.
        /// </summary>
        private readonly RTKProfil p;

        /// <summary>
        /// Entries bind by property-name strings, so a renamed profile property makes its entry
        /// stop updating silently instead of failing at compile time.
        /// </summary>
        public frmRTKProfilbearbeiten(RTKProfil p)
        {
            Log = App.Log.ForContext<frmRTKProfilbearbeiten>();

            BindingContext = p;
            this.p = p;

            Log.Information("Starte RTK Profil bearbeiten.");

            Title = Texte.RTKProfilBearbeitenTitel;

            // The check item only sets DialogResult; the edits are already in the profile because
            // Entry.Text bindings default to two-way.
            ToolbarItems.Add(new ToolbarItem(string.Empty, Icons.Haken.Hell, () => { DialogResult = true; }));

            // TabIndex 1 to 5 with ReturnType Next lets the return key step from name through
            // password, and the password entry ends the chain with Default.
            var txtBezeichnung = new GsEntryBox{Margin=Größen.MarginLinksRechtsUnten, TextColor=Farben.TextFarbeHell, PlaceholderColor = Farben.TextFarbeHell, TabIndex = 1, ReturnType = ReturnType.Next, };
            txtBezeichnung.SetBinding(Entry.TextProperty, "Bezeichnung");

            var txtIPAdresse = new GsEntryBox{Margin=Größen.MarginLinksRechtsUnten, TextColor=Farben.TextFarbeHell, PlaceholderColor = Farben.TextFarbeHell, TabIndex = 2, ReturnType = ReturnType.Next, Keyboard = Xamarin.Forms.Keyboard.Text };
            // The handler is attached before SetBinding, so the value the binding pushes in from
            // the profile is normalized too, and the cleaned text flows back into the profile.
            txtIPAdresse.TextChanged += Txt_IP_TextChanged;
            txtIPAdresse.SetBinding(Entry.TextProperty, "IPAdresse");

            // The numeric keyboard only limits the on-screen keys; the text still passes through
            // the same cleanup as the IP address.
            var txtPort = new GsEntryBox{Margin=Größen.MarginLinksRechtsUnten, TextColor=Farben.TextFarbeHell, PlaceholderColor = Farben.TextFarbeHell, TabIndex = 3,  ReturnType = ReturnType.Next , Keyboard = Xamarin.Forms.Keyboard.Numeric};
            txtPort.TextChanged += Txt_IP_TextChanged;
            txtPort.SetBinding(Entry.TextProperty, "Port");

            var txtBenutzername = new GsEntryBox{Margin=Größen.MarginLinksRechtsUnten, TextColor=Farben.TextFarbeHell, PlaceholderColor = Farben.TextFarbeHell, TabIndex = 4,  ReturnType = ReturnType.Next };
            txtBenutzername.SetBinding(Entry.TextProperty, "Benutzername");

            var txtKennwort = new GsEntryBox{Margin=Größen.MarginLinksRechtsUnten, TextColor=Farben.TextFarbeHell, PlaceholderColor = Farben.TextFarbeHell, TabIndex = 5,  ReturnType = ReturnType.Default };
            txtKennwort.SetBinding(Entry.TextProperty, "Kennwort");

            // Fills the mountpoint from a list fetched from the caster; the entry below stays
            // editable for manual input.
            btnMountpoint = new GsMobileButton { HeightRequest = Größen.StandardButton, TextColor = Farben.TextFarbeHell, Text = Texte.RTKProfilBearbeitenBtnMountpointWählen, Margin=Größen.MarginLinksRechtsUnten };
            btnMountpoint.Clicked += BtnMountpoint_Clicked;

            var txtMountpoint = new GsEntryBox{Margin=Größen.MarginLinksRechtsUnten, TextColor=Farben.TextFarbeHell, PlaceholderColor = Farben.TextFarbeHell};
            txtMountpoint.SetBinding(Entry.TextProperty,"Mountpoint");

            btnTesten = new GsMobileButton{HeightRequest = Größen.StandardButton,TextColor = Farben.TextFarbeHell, Text = Texte.RTKProfilBearbeitenBtnEinstellungenTesten, Margin=Größen.MarginLinksRechtsUnten };
            btnTesten.Clicked += BtnTesten_Clicked;

            Content = new ScrollView()
            {
                Content = new StackLayout     // Stacklayout reicht da wir ein Scrollview haben
                {
                    Children =
                    {
                        new Image { Source = Icons.HeaderProfilsammlung, IsVisible = Funktionen.HeaderGrafikVerwenden() },

                        new GsLabel { TextColor=Farben.TextFarbeHell, Text=Texte.LabelBezeichnung, VerticalOptions=LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Margin= new Thickness(Größen.Spacing, 0, Größen.Spacing, 0) },
                        txtBezeichnung,

                        new GsLabel { TextColor=Farben.TextFarbeHell, Text=Texte.RTKProfilBearbeitenLblIPAdresse, VerticalOptions=LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Margin= new Thickness(Größen.Spacing, 0, Größen.Spacing, 0) },
                        txtIPAdresse,

                        new GsLabel { TextColor=Farben.TextFarbeHell, Text=Texte.RTKProfilBearbeitenLblPort, VerticalOptions=LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Margin= new Thickness(Größen.Spacing, 0, Größen.Spacing, 0) },
                        txtPort,

                        new GsLabel { TextColor=Farben.TextFarbeHell, Text=Texte.RTKProfilBearbeitenLblBenutzername, VerticalOptions=LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Margin= new Thickness(Größen.Spacing, 0, Größen.Spacing, 0) },
                        txtBenutzername,

                        new GsLabel { TextColor=Farben.TextFarbeHell, Text=Texte.RTKProfilBearbeitenLblKennwort, VerticalOptions=LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Margin= new Thickness(Größen.Spacing, 0, Größen.Spacing, 0) },
                        txtKennwort,

                        btnMountpoint,
                        new GsLabel { TextColor = Farben.TextFarbeHell, Text = Texte.RTKProfilBearbeitenLblMountpoint, VerticalOptions=LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Margin= new Thickness(Größen.Spacing, 0, Größen.Spacing, 0)},
                        txtMountpoint,

                        btnTesten,

                    }
                }
            };
        }

        /// <summary>
        /// JoinableTaskFactory lets this synchronous Clicked handler start async work; the task is
        /// not awaited, so the click returns at once and every failure has to be handled inside the
        /// lambda.
        /// </summary>
        private void BtnTesten_Clicked(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                Log.TraceStart();
                // The using block disposes the overlay once the alert is dismissed, and each
                // branch calls Close before DisplayAlert so the alert is not covered by the
                // progress view.
                using (frmProgress frmp = new frmProgress())
                    {
                    frmp.Titel = "Bitte warten, NTRIP Zugangsdaten werden getestet";
                    
            try
                {

                        Log.TraceStart();
                        Log.Information("Mountpoints werden abgefragt");
                        Log.Debug("IP:" + p.IPAdresse);
                        Log.Debug("Port:" + p.Port.ToString());

                        // Two stages: NetworkAccess reports only what the device believes, and
                        // OnlineAsync confirms actual reachability; each failure gets its own
                        // alert.
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            Log.Information("Call PING()");

                            if (await Funktionen.OnlineAsync())
                            {
                                Log.Information("PING() = PONG()");

                                Log.Information("NTRIP nach Mountpoints anfragen (Anfrage ist ohne Benutzername und Kennwort)");
                                // The same client instance serves the source table request and the
                                // later login test, and afterwards holds the server reply in
                                // TestenMeldung.
                                var ntrip = new NTRIPClient(await p.GetIPEndPointAsync(), p.Benutzername, p.Kennwort);

                                var st = await ntrip.GetSourceTableAsync();

                                // Keeps only RTCM 3 streams and projects them to their names; an
                                // empty result covers both a table without matching streams and an
                                // empty table.
                                var Erg = st.DataStreams.Where(x => NtripStreamFormats.Contains(x.Format));
                                var Abfrage = Erg.Select(x => x.MountPoint).ToArray();

                                Log.Debug("Abfragefragte Mountpoints " + string.Join(",", Abfrage));

                                if (Abfrage.Any())
                                {
                                    // Login is tried only when the stored mountpoint appears among
                                    // the filtered names, compared exactly and case-sensitively.
                                    // For example, a profile holding "VRS3" against a table
                                    // listing "vrs3" gives the not-found alert and no login
                                    // attempt.
                                    if (Abfrage.Contains(p.Mountpoint))
                                    {
                                        Log.Information("NTRIP mit Benutzername und Kennwort anfragen");
                                        var TestErgebnis = await ntrip.TestenAsync(p.Mountpoint);
                                        // The overlay stays up across both network round trips and
                                        // closes only after the login attempt.
                                        frmp.Close();

                                        if (TestErgebnis)
                                        {
                                            Log.Information("Verbindung erfolgreich, Mountpoint gefunden", p.Mountpoint);
                                            await DisplayAlert(string.Empty, Texte.RTKProfilBearbeitenAlertVerbindungErfolgreich, Texte.AllgemeinOK);
                                        }
                                        else
                                        {
                                            Log.Information("Anmeldung fehlgeschlagen. Bitte überprüfen Sie Benutzername und Kennwort", p.Mountpoint);
                                            // On failure the server reply from the client is
                                            // appended below the localized message so the user can
                                            // see the cause.
                                            await DisplayAlert(Texte.RTKProfilBearbeitenAlertAnmeldungFehlgeschlagenTitel, Texte.RTKProfilBearbeitenAlertAnmeldungFehlgeschlagen + "\n\nServer-Antwort:\n" + ntrip.TestenMeldung, Texte.AllgemeinOK);
                                        }
                                    }
                                    else
                                    {
                                        frmp.Close();
                                        await DisplayAlert(string.Empty, string.Format(Texte.RTKProfilBearbeitenAlertMounpointNichtGefunden, p.Mountpoint), Texte.AllgemeinOK);
                                        Log.Error("Mountpoint " + p.Mountpoint + " nicht gefunden");
                                    }
                                }
                                else
                                {
                                    frmp.Close();
                                    await DisplayAlert(string.Empty, Texte.RTKProfilBearbeitenAlertMounpointNichtAbfragbar, Texte.AllgemeinOK);
                                    Log.Error("Anmeldung fehlgeschlagen. Mountpoints konnten nicht abgefragt werden");
                                }
                            }
                            else
                            {
                                Log.Error("Bitte überprüfen Sie Ihre Internetverbindung um den Test abshcließen zu können");
                                Log.Debug("NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet, aber IXRITRA WebAPi PING gibt keine Antwort");
                                frmp.Close();
                                await DisplayAlert(string.Empty, Texte.RTKProfilBearbeitenAlertInternetPrüfen, Texte.AllgemeinOK);
                            }
                        }
                        else
                        {
                            Log.Information("Internet: Nein");
                            frmp.Close();
                            await DisplayAlert(string.Empty, Texte.RTKProfilBearbeitenAlertKeinInternet, Texte.AllgemeinOK);
                        }
                    }
                    catch (SocketException x)
                    {
                        Log.Error(x);
                        frmp.Close();
                        await DisplayAlert(string.Empty, Texte.RTKProfilBearbeitenAlertMounpointNichtAbfragbarPrüfen, Texte.AllgemeinOK);
                    }
                    catch (Exception x)
                    {
                        Log.Error(x);
                        frmp.Close();
                        await DisplayAlert(string.Empty, Texte.RTKProfilBearbeitenAlertMounpointNichtAbfragbar, Texte.AllgemeinOK);
                    }
                }
                Log.TraceStop();
            });
        }

        /// <summary>
        /// Runs the same chain as the test up to the format filter, then offers the stream names as
        /// an action sheet instead of testing a login.
        /// </summary>
        private void BtnMountpoint_Clicked(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                using (frmProgress frmp = new frmProgress())
                {
                    frmp.Titel = Texte.RTKProfilBearbeitenProgressMountpointsAbrufen;
                    try
                    {
                        Log.TraceStart();
                        Log.Information("Mountpoints werden abgefragt");
                        Log.Debug("IP:" + p.IPAdresse);
                        Log.Debug("Port:" + p.Port.ToString());

                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            if (await Funktionen.OnlineAsync())
                            {
                                Log.Debug("Internet: Ja");

                                var ntrip = new NTRIPClient(await p.GetIPEndPointAsync(), p.Benutzername, p.Kennwort);

                                var st = await ntrip.GetSourceTableAsync();

                                var Erg = st.DataStreams.Where(x => NtripStreamFormats.Contains(x.Format));
                                var Abfrage = Erg.Select(x => x.MountPoint).ToArray();

                                // Closed once here, before branching, because both following
                                // branches open a dialog.
                                frmp.Close();

                                if (Abfrage.Any())
                                {
                                    // DisplayActionSheet returns the cancel text when cancelled
                                    // and null when dismissed otherwise; both are filtered below,
                                    // so the stored mountpoint stays as it was.
                                    var erg = await DisplayActionSheet(Texte.RTKProfilBearbeitenPromptMountpointsTitel, Texte.AllgemeinAbbruch, null, Abfrage);

                                    if (!string.IsNullOrWhiteSpace(erg) && erg != Texte.AllgemeinAbbruch)
                                    {
                                        // Written into the profile, whose Mountpoint property the
                                        // entry above is bound to.
                                        p.Mountpoint = erg;
                                    }
                                }
                                else
                                {
                                    var logTxt = new StringBuilder(Texte.RTKProfilBearbeitenAlertMounpointNichtAbfragbar);
                                
                                    // When no RTCM 3 stream comes back and the device is on Wi-Fi,
                                    // a hint to switch it off is appended, and the same text goes
                                    // to the log.
                                    if(Funktionen.ImWifi()) logTxt.Append("Sie sind mit dem Wlan verbunden. Bitte schalten Sie es aus und versuchen es dann erneut.");
                                    
                                    await DisplayAlert(string.Empty, logTxt.ToString(), Texte.AllgemeinOK);
                                    Log.Error(logTxt.ToString());
                                }
                            }
                            else
                            {
                                Log.Error("Bitte überprüfen Sie Ihre Internetverbindung um den Test abshcließen zu können");
                                Log.Debug("NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet, aber IXRITRA WebAPi PING gibt keine Antwort");
                                frmp.Close();
                                await DisplayAlert(string.Empty, Texte.RTKProfilBearbeitenAlertInternetPrüfen, Texte.AllgemeinOK);
                            }
                        }
                        else
                        {
                            Log.Information("Internet: Nein");
                            frmp.Close();
                            await DisplayAlert(string.Empty, Texte.RTKProfilBearbeitenAlertKeinInternet, Texte.AllgemeinOK);
                        }
                    }
                    catch (SocketException x)
                    {
                        // Logged as a warning here, whereas the test handler logs the same
                        // exception type as an error.
                        Log.Warning(x.ToString());
                        frmp.Close();
                        await DisplayAlert(string.Empty, Texte.RTKProfilBearbeitenAlertMounpointNichtAbfragbarPrüfen, Texte.AllgemeinOK);
                    }
                    catch (Exception x)
                    {
                        Log.Error(x);
                        frmp.Close();
                        await DisplayAlert(string.Empty, Texte.RTKProfilBearbeitenAlertMounpointNichtAbfragbar, Texte.AllgemeinOK);
                    }
                }
                Log.TraceStop();
            });
        }

        protected override void OnAppearing() => base.OnAppearing();

        private void Txt_IP_TextChanged(object sender, TextChangedEventArgs e)
        {
            var txt = (GsEntryBox)sender;
            // Text can be null when the bound property is null; returning early avoids calling
            // Replace on null.
            if (txt.Text == null) return;
            // Assigning Text raises TextChanged again, but that pass finds nothing left to replace
            // and sets an equal string, so it ends there.
            txt.Text = txt.Text.Replace(",", ".").Replace(" ", string.Empty);
        }
    }

    /// <summary>
    /// Converter that trims text on its way to the view and passes it back unchanged.
    /// </summary>
    class TxtIP_ValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value.ToString().Trim();

        /// <summary>
        /// Returns the view value as is, so whitespace typed by the user reaches the source
        /// untrimmed.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value;
    }
}
