/*
 * Builds the settings page as a TableView of sections and connects each row to a handler that
 * edits one setting. Most GNSS rows are bound one-way to the global GNSS settings object, which is
 * also held in the Einstellung field, so their prompt handlers only write the new value to that
 * object. The height-status, undulation and licence rows are plain cells that the code refreshes
 * itself once a dialog or check returns. Static helpers choose the undulation table, the height
 * status, the antenna height and the distance-meter offset, and other pages can call them.
 * Handlers that need async work start it through the shared JoinableTaskFactory. The exchange
 * buttons move settings through an uploaded QR-code transfer, and the support buttons package
 * logs, parameters and optionally one project as diagnosis data.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NorbeTia.Datenbank.GeoId;
using NorbeTia.Treiber.GNSS;
using Microsoft.VisualStudio.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using NorbeTiaLT.Controls;
using NorbeTiaLT.HilfsKlassen;
using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Klassen.Converter;
using static NorbeTiaLT.Klassen.Konstanten;
using NorbeTiaLT.Einstellungen;
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Datenbank;
using NorbeTiaLT.Einstellungen.Eingabehilfen;
using IXRITRA.Logging;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.UserDialogs;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Funktionen;
using IXRITRA.XF.Klassen;
using IXRITRA.XF.Klassen.Updater;
using Standard.Licensing;
using IXRITRA.Funktionen.WebApi.MailClient;
using SkiaSharp.Extended.Svg;
using System.Diagnostics;
using IXRITRA.Funktionen.QrCodeAustausch;
using NorbeTiaLT.Formular.FormularAllgemein;

namespace NorbeTiaLT.Formular
{

    /// <summary>
    /// Settings page whose rows are all created once, in the constructor. After that, a row changes
    /// only through a binding or because one of the handlers below rewrites its cell.
    /// </summary>
    internal class FormularEinstellungen : GsMobileLitePage
    {
        /// <summary>
        /// Logger with this class as context. It is static so the static helper methods below can
        /// log without a page instance.
        /// </summary>
        private static Serilog.ILogger Log = App.Log.ForContext<FormularEinstellungen>();

        /// <summary>
        /// Same instance as the GNSS settings object that BuildView sets as the table's binding
        /// context. Prompt handlers write through this field, so the stored setting and the bound
        /// detail cell read from one object. It is assigned in BuildView and is null until the
        /// constructor has run.
        /// </summary>
        private GNSS_AllgemeineEinstellungen Einstellung;

        /// <summary>
        /// Unbound cell for the default height status; btnHSTEinstellen rewrites its detail after
        /// the selection dialog.
        /// </summary>
        private TextCell cellHst;
        /// <summary>
        /// Unbound cell for the default undulation table. It shows the "without" text when the
        /// stored table name is empty or whitespace.
        /// </summary>
        private TextCell cellUndulation;

        /// <summary>
        /// Static, so it is shared by every page instance and by the static undulation helper. It
        /// is created on the first call of UndulationsTabelleEinstellungenAsync and then reused for
        /// both the list request and the download.
        /// </summary>
        private static UndulationsTabellenDownloader UndulationsTabellenDownloader = null;
        /// <summary>
        /// The licence cells are filled by UpdateLizenzInformation. DiagnosedatenSendenAsync also
        /// reads their detail text for the mail subject and the extra system information.
        /// </summary>
        private TextCell cellLizenzStatus;
        private TextCell cellLizenzKunde;
        /// <summary>
        /// Counts taps on the version cell; FrmEinstellungen_Tapped resets it when it reaches five.
        /// </summary>
        private int counter = 0;

        /// <summary>
        /// Builds the whole view once. Log.TraceStart marks construction in the trace log.
        /// </summary>
        public FormularEinstellungen()
        {
            Log.TraceStart();
            this.BuildView();
        }

        /// <summary>
        /// Adds the optional header image, then builds the settings table. Its sections come in
        /// display order: missing file permission (only when needed), credentials and licence, GNSS
        /// capture, height status, remeasurement, antenna height, data exchange, support, remote
        /// maintenance and, under a debugger, debug options. Every handler is attached here, so to
        /// find what a row does, follow its Tapped or Clicked subscription.
        /// </summary>
        private void BuildView()
        {
            Title = Texte.EinstellungenTitel;
            StackLayout Container = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0)
            };
            // The header image is always created; only its visibility follows the header setting.
            Container.Children.Add(new Image
            {
                Source = Icons.HeaderProfilsammlung,
                IsVisible = Funktionen.HeaderGrafikVerwenden()
            });

            TableView table = new()
            {
                RowHeight = Größen.StandardRowHeight,
                Intent = TableIntent.Settings
            };
            // Must be set before any row can be tapped, because every GNSS prompt and action-sheet
            // handler reads and writes this field.
            Einstellung = Projektmanager.Instanz.Einstellung.Globalparameter.GNSS;
            table.Root = new TableRoot(Texte.EinstellungenTitel);
            // Every Binding below that has no source of its own resolves against this GNSS
            // settings object; for example, the path "KQ_max" reads its KQ_max property. The
            // switch cells in the later sections set their own BindingContext to the local
            // settings instead.
            table.BindingContext = Projektmanager.Instanz.Einstellung.Globalparameter.GNSS;
            // Stays false when the permission check throws, because the empty catch swallows any
            // exception. A failed check is therefore treated like missing permission.
            bool dateisystem = false;
            try
            {
                dateisystem = new AllFilesAccessPermission().RechteVorhanden();
            }
            catch
            {
            }

            // DeviceInfo.Version is the operating-system version. Together with the check above,
            // the permission section appears only when the OS version is at least 11.0 and
            // all-files access is not present.
            bool istVersion11OderNeuer = DeviceInfo.Version >= new Version(11, 0);
            TableSection sec = null;
            if (!dateisystem & istVersion11OderNeuer)
            {
                var secTableSection = new TableSection("fehlende Berechtigung erteilen");

                var btnrechtAllFilesAccessPermission = new GsMobileButtonClassic()
                {
                    HeightRequest = 55,
                    Text = Texte.EinstellungenBerechtigungDateisystemErteilen,
                    Margin = 5
                };
                // The request is repeated on every click until it succeeds. On success the button
                // is disabled and the whole permission section is removed from the table root;
                // otherwise the section stays so the user can try again.
                btnrechtAllFilesAccessPermission.Clicked += async (s, e) =>
                {
                    CheckAllFilesBerechtigung checker = new CheckAllFilesBerechtigung();
                    checker.BerechtigungAllFilesAccessGefragt = false;
                    var erg = await checker.CheckAllFilesAccessAsync();
                    if (erg)
                    {
                        btnrechtAllFilesAccessPermission.IsEnabled = false;
                        // Entferne die Rechte-Section
                        table.Root.Remove(secTableSection);
                    }
                };

                secTableSection.Add(new ViewCell() { View = btnrechtAllFilesAccessPermission });
                table.Root.Add(secTableSection);
            }

            sec = new(Texte.EinstellungenAnmeldeinformationen);
            // The detail joins version and build string, e.g. version 1.2.3 with build 45 shows
            // "1.2.3 (45)". This cell also carries the tap counter that opens the promo graphic.
            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenVersion, DetailColor = Color.White, Detail = AppInfo.VersionString + " (" + AppInfo.BuildString + ")" });
            sec.Last().Tapped += FrmEinstellungen_Tapped;
            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenGeräteId, DetailColor = Color.White });

            ((TextCell)sec.Last()).Detail = Klassen.Konstanten.Lizenzprüfung.GeräteID.ToUpper();

            // Both licence cells are stored in fields and must exist before
            // UpdateLizenzInformation runs two lines later, because that method writes their
            // details.
            sec.Add(cellLizenzKunde = new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenKunde, DetailColor = Color.White });
            sec.Add(cellLizenzStatus = new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenKundeStatus, DetailColor = Color.White });
            UpdateLizenzInformation();

            GsMobileButtonClassic btnLizenzAktivieren = new GsMobileButtonClassic()
            {
                HeightRequest = 55,
                ImageSource = Icons.Aktualisieren.Hell,
                Text = Texte.EinstellungenLizenzAktualisieren,
                Margin = 5
            };
            // Refreshes the licence online and then rewrites both licence cells.
            btnLizenzAktivieren.Clicked += BtnLizenzAktivieren_Clicked;
            sec.Add(new ViewCell() { View = btnLizenzAktivieren });

            GsMobileButtonClassic btnAktualisieren = new GsMobileButtonClassic()
            {
                HeightRequest = 55,
                ImageSource = null,
                Text = Texte.EinstellungenJetztUpdaten,
                Margin = 5
            };
            // Runs the shared update check with its second argument set to true; the handler does
            // not look at the result.
            btnAktualisieren.Clicked += BtnAktualisieren_Clicked;
            sec.Add(new ViewCell() { View = btnAktualisieren });
            table.Root.Add(sec);



            sec = new TableSection(Texte.EinstellungenGNSSErfassung);
            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenKQPrüfen, DetailColor = Color.White });
            // KQ_prüfen is the index that btnKQPrüfen stores: 0 checks position only, 1 checks
            // position and height. The converter turns that index into text.
            sec.Last().SetBinding(TextCell.DetailProperty, new Binding("KQ_prüfen", BindingMode.OneWay, new KqPrüfenToTextConverter()));
            sec.Last().Tapped += btnKQPrüfen;

            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenMaxKQ, DetailColor = Color.White });
            // The value 3 is passed as the converter parameter for meter values; the other meter
            // rows below pass the same value.
            sec.Last().SetBinding(TextCell.DetailProperty, new Binding("KQ_max", BindingMode.OneWay, new MeterToTextKonverter(), 3));
            sec.Last().Tapped += btnMaxKqWert;

            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenDOPprüfen, DetailColor = Color.White });
            sec.Last().SetBinding(TextCell.DetailProperty, new Binding("DOP_prüfen", BindingMode.OneWay, new DOPPrüfenToTextConverter()));
            sec.Last().Tapped += btnDOPPrüfen;

            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenMaxDOPWert, DetailColor = Color.White });
            // No converter is given, so the detail shows the plain text of DOP_max.
            sec.Last().SetBinding(TextCell.DetailProperty, new Binding("DOP_max", BindingMode.OneWay));
            sec.Last().Tapped += btnMAXDOP;

            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenDefaultGST, DetailColor = Color.White });
            // No converter is given, so the detail shows the plain integer that btnGSTEinstellen
            // stores.
            sec.Last().SetBinding(TextCell.DetailProperty, new Binding("Default_GST", BindingMode.OneWay));
            sec.Last().Tapped += btnGSTEinstellen;

            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenElevationswinkel, DetailColor = Color.White });
            // Shows the integer angle that btnElevastionswinkel stores, turned into text by the
            // converter.
            sec.Last().SetBinding(TextCell.DetailProperty, new Binding("Elevationswinkel", BindingMode.OneWay, new ElevationswinkelToTextConverter()));
            sec.Last().Tapped += btnElevastionswinkel;

            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenHöhenoffsetAntenne, DetailColor = Color.White });
            sec.Last().SetBinding(TextCell.DetailProperty, new Binding("Höhenoffset", BindingMode.OneWay, new MeterToTextKonverter(), 3));
            sec.Last().Tapped += btnHöhenOffsetEinstellen;

            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenMessungsverzögerung, DetailColor = Color.White });
            // Seconds are shown through their own converter, with parameter 0.
            sec.Last().SetBinding(TextCell.DetailProperty, new Binding("Messungsverzögerung", BindingMode.OneWay, new SekundenToTextKonverter(), 0));
            sec.Last().Tapped += btnMessungsverzögerungEinstellen;

            table.Root.Add(sec);

            sec = new TableSection(Texte.EinstellungenHSTHöhenstatus);
            sec.Add(cellHst = new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenAktuellesHöhensystem, DetailColor = Color.White });
            // Read from the local settings, not from the bound GNSS object, and refreshed by hand
            // in btnHSTEinstellen.
            cellHst.Detail = Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_HST.ToString();
            sec.Last().Tapped += btnHSTEinstellen;
            // The label text comes from VerbindungOhneUndulationstabelle, while the detail below
            // holds the chosen table name.
            sec.Add(cellUndulation = new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.VerbindungOhneUndulationstabelle, DetailColor = Color.White });
            sec.Last().Tapped += btnUndulationEinstellungen;

            // Same empty-or-whitespace rule as in btnUndulationEinstellungen, so both places show
            // the "without" text for an unset table.
            if (string.IsNullOrWhiteSpace(Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle))
                cellUndulation.Detail = Texte.EinstellungenOhne;
            else
                cellUndulation.Detail = Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle;

            table.Root.Add(sec);

            sec = new TableSection(Texte.EinstellungenGNSSNachmessung);
            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenMaxNachmessungsläufe, DetailColor = Color.White });
            // Shows the number of remeasurement runs; btnNachmessläufeEinstellungen accepts only
            // values above zero.
            sec.Last().SetBinding(TextCell.DetailProperty, new Binding("NachmessungsDurchläufe", BindingMode.OneWay));
            sec.Last().Tapped += btnNachmessläufeEinstellungen;

            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenGrenzwertEinzelmessungimDurchschnitt, DetailColor = Color.White });
            // Threshold in meters for one measurement within the average;
            // btnGrenzWertFürNachmessung accepts only values above zero.
            sec.Last().SetBinding(TextCell.DetailProperty, new Binding("NachmessungGrenzwert", BindingMode.OneWay, new MeterToTextKonverter(), 3));
            sec.Last().Tapped += btnGrenzWertFürNachmessung;
            table.Root.Add(sec);

            sec = new TableSection(Texte.EinstellungenGNSSAntennenhöhe);
            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungeFixeAntennenhöhe, DetailColor = Color.White });
            // BoolToTextConverter shows GPS_AH_Fix. btnFixierteAntennenhöhe stores true only for
            // the first action-sheet entry.
            sec.Last().SetBinding(TextCell.DetailProperty, new Binding("GPS_AH_Fix", BindingMode.OneWay, new BoolToTextConverter()));
            sec.Last().Tapped += btnFixierteAntennenhöhe;

            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenAntennenhöhe, DetailColor = Color.White });
            // Shows GPS_AH. btnAntennenhöhe writes it only when the antenna-height dialog ends
            // with a result.
            sec.Last().SetBinding(TextCell.DetailProperty, new Binding("GPS_AH", BindingMode.OneWay, new MeterToTextKonverter(), 3));
            sec.Last().Tapped += btnAntennenhöhe;
            table.Root.Add(sec);

            sec = new TableSection(Texte.EinstellungenDatenaustausch);
            // The section is added to the root before its rows. The rows added afterwards still
            // show, because they go into this same section object.
            table.Root.Add(sec);

            var btnImport = new GsMobileButtonClassic()
            {
                HeightRequest = 55,
                ImageSource = Icons.QRCode.Hell,
                Text = Texte.EinstellungenEinstellungenExportieren,
                Margin = 5
            };
            // Export button: uploads the settings ZIP and shows a QR code for another device.
            btnImport.Clicked += btnEistellungenExportieren_Clicked;
            sec.Add(new ViewCell() { View = btnImport });

            var btnExport = new GsMobileButtonClassic()
            {
                HeightRequest = 55,
                ImageSource = Icons.QRCode.Hell,
                Text = Texte.EinstellungenEinstellungenimportieren,
                Margin = 5
            };
            // Import button: scans a QR code and merges the settings it points to.
            btnExport.Clicked += btnEistellungenImportieren_Clicked;
            sec.Add(new ViewCell() { View = btnExport });

            var btnImportSY = new GsMobileButtonClassic()
            {
                HeightRequest = 55,
                ImageSource = Icons.QRCode.Hell,
                Text = Texte.EinstellungenSyCodeImportieren,
                Margin = 5
            };
            // Import button for symbol codes from a semicolon-separated file.
            btnImportSY.Clicked += btnPunktCodeImportieren;
            sec.Add(new ViewCell() { View = btnImportSY });

            // The data path is read once, at build time; this cell has no binding and no handler.
            sec.Add(new TextCell() { Height = Größen.StandardButton, TextColor = Color.White, Text = Texte.EinstellungenDatenPfad, DetailColor = Color.White, Detail = Projektmanager.Instanz.Einstellung.Globalparameter.Pfad });

            var swGeoTagging = new GsSwitchCell() { Text = "Geotagging aktivieren" };
            swGeoTagging.TextColor = Color.White;
            // The binding context is set on the inner Switch, not on the cell, so the "GeoTagging"
            // path resolves against the local settings.
            swGeoTagging.Switch.BindingContext = Projektmanager.Instanz.Einstellung.LokaleEinstellungen;
            swGeoTagging.Switch.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, new Binding("GeoTagging", BindingMode.Default));
            sec.Add(swGeoTagging);

            GsMobileButtonClassic btnToolTipRest = new GsMobileButtonClassic()
            {
                HeightRequest = 55,
                Text = Texte.EinstellungenTooltippsZurücksetzenButton,
                Margin = 5
            };
            // Clears the read state of all tooltips so they show again, then confirms with a
            // toast.
            btnToolTipRest.Clicked += (s, e) =>
            {
                Tooltipps.ClearGelesenStatus();
                Anwendung.Toast(Texte.EinstellungenTooltippsZurücksetzenToast);
            };
            sec.Add(new Xamarin.Forms.ViewCell() { View = btnToolTipRest });

            sec = new TableSection(Texte.EinstellungenSupport);
            table.Root.Add(sec);

            SwitchCell scLogAusführlich = new SwitchCell { Text = Texte.EinstellungenLogAusführlich };
            // No Toggled handler is attached; the switch state moves only through the
            // "LogAusfuhrlich" binding on the local settings.
            scLogAusführlich.BindingContext = Projektmanager.Instanz.Einstellung.LokaleEinstellungen;
            scLogAusführlich.SetBinding(SwitchCell.OnProperty, new Binding("LogAusfuhrlich", BindingMode.Default));
            sec.Add(scLogAusführlich);

            SwitchCell scNMEALoggen = new SwitchCell { Text = Texte.EinstellungenNMEAprotokollieren };
            // Like the verbose-log switch, this one is handled only through its "NMEALoggen"
            // binding.
            scNMEALoggen.BindingContext = Projektmanager.Instanz.Einstellung.LokaleEinstellungen;
            scNMEALoggen.SetBinding(SwitchCell.OnProperty, new Binding("NMEALoggen", BindingMode.Default));
            sec.Add(scNMEALoggen);

            var btnDistoEinstellungen = new GsMobileButtonClassic()
            {
                HeightRequest = Größen.StandardButton,
                Text = Texte.EinstellungenNurDiagnoseDaten,
                Margin = 5
            };
            // Sends diagnosis data without project data (komplett false).
            btnDistoEinstellungen.Clicked += DiagnoseDatenNachIXRITRA_Clicked;
            sec.Add(new ViewCell() { View = btnDistoEinstellungen });

            var btnDiagnoseDaten = new GsMobileButtonClassic()
            {
                HeightRequest = Größen.StandardButton,
                Text = Texte.EinstellungenDiagnoseImdAuftragsdaten,
                Margin = 5
            };
            // Sends diagnosis data plus one chosen project file (komplett true).
            btnDiagnoseDaten.Clicked += DiagnoseDatenKomplettNachIXRITRA_Clicked;
            sec.Add(new ViewCell() { View = btnDiagnoseDaten });

            sec = new TableSection(Texte.EinstellungenFernwartung);
            table.Root.Add(sec);
            var btnFernwartung = new GsMobileButtonClassic()
            {
                ImageSource = Icons.RustDeskLogo.Hell,
                HeightRequest = Größen.StandardButton,
                Text = Texte.EinstellungenRustDeskStarten,
                Margin = 5
            };
            // The async lambda awaits FernwartungClickedAsync inside the event handler, so its
            // Task is not dropped.
            btnFernwartung.Clicked += async (object sender, EventArgs e) => await FernwartungClickedAsync();

            sec.Add(new ViewCell() { View = btnFernwartung });

            Container.Children.Add(table);

            // Checked once at build time, so attaching a debugger later does not add the section.
            if (Debugger.IsAttached)
            {
                sec = new TableSection("DEBUG-EINSTELLUNGEN");
                table.Root.Add(sec);
                GsSwitchCell sw = new GsSwitchCell();
                sw.TextColor = Color.White;
                sw.Text = "Grafische Header anzeigen";
                sw.IsToggled = debugEinstellungen.UseHeaders;
                // The switch writes debugEinstellungen.UseHeaders at once, with no separate save
                // step; the header image above is already built, so it does not change on this
                // page.
                sw.Switch.Toggled += (s, e) =>
                {
                    debugEinstellungen.UseHeaders = e.Value;
                };
                sec.Add(sw);
                Container.Children.Add(table);
            }
            // Content is set only after every section has been added.
            Content = Container;
            Log.TraceStop();
        }

        private void BtnEinstellungenWiederherstellen_Clicked(object sender, EventArgs e)
        {
            var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                var ret = await FilePicker.PickAsync(new PickOptions
                {
                    PickerTitle = "Sicherungs-Datei auswählen",
                });
                if (ret != null)
                {
                    if (ret.FileName.StartsWith("Sicherung Parameter ") && Path.GetExtension(ret.FileName).ToLower() == ".zip")
                    {
                        string tmp = ret.FileName.Remove(0, 20);
                        DateTime Datum = new DateTime(int.Parse(tmp.Substring(0, 4)), int.Parse(tmp.Substring(4, 2)), int.Parse(tmp.Substring(6, 2)), int.Parse(tmp.Substring(9, 2)), int.Parse(tmp.Substring(11, 2)), int.Parse(tmp.Substring(13, 2)));
                        bool erg = await DisplayAlert("", "Sicherung vom " + Datum.ToShortDateString() + " " + Datum.ToShortTimeString() + " wiederherstellen?", "Ja", "Nein");
                        if (erg)
                        {
                            using (var zip = ZipFile.OpenRead(ret.FullPath) as ZipArchive)
                            {
                                var db = zip.GetEntry("NorbeTiaEinstellungen.liteDb");
                                if (db != null)
                                {
                                    using (var sr = db.Open())
                                    {
                                        using (MemoryStream ms = new MemoryStream())
                                        {
                                            await sr.CopyToAsync(ms);
                                            await Projektmanager.Instanz.Einstellung.UpdateNorbeTiaLiteEinstellungsDatenbankAsync(await ms.ToArrayAsync());
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            });
        }

        private void BtnEinstellungenSichern_Clicked(object sender, EventArgs e)
        {
            Log.TraceStart();
            var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                using (frmProgress frm = new frmProgress())
                {
                    frm.Titel = Texte.AllgemeinBitteWarten;
                    frm.Show();
                    await App.Instance.BackupParameterAsync();
                    await App.Instance.BackupProjekteAsync();
                }
                await DisplayAlert("", "Sicherung abgeschlossen", "OK");
            });
        }


        /// <summary>
        /// Runs the update check through the JoinableTaskFactory so this synchronous event handler
        /// does not block.
        /// </summary>
        private void BtnAktualisieren_Clicked(object sender, EventArgs e)
        {
            var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                await Funktionen.CheckForUpdateAsync(this, true);
            });
        }
        /// <summary>
        /// If the remote-maintenance app package is installed, this starts it and returns, so no
        /// download happens. Otherwise it downloads the package from a fixed address and hands it
        /// to the IApkInstaller from the DependencyService, using automatic mode with confirmation.
        /// </summary>
        async Task FernwartungClickedAsync()
        {


            if (Betriebssystem.IstAnwendungInstalliert("com.carriez.flutter_hbb"))
            {
                Betriebssystem.AnwendungStarten("com.carriez.flutter_hbb");
                return;
            }
            // Herunterladen und installieren
            string download = "https://downloads.example/dl/download.php?PackageName=de.ixritra.fernwartung&AppName=IXRITRA_RustDesk";

            await DependencyService.Get<IApkInstaller>().InstallAppAsync(download, InstallationsModus.Automatik_MitBestätigung);
        }

        /// <summary>
        /// Writes both licence cells from the current licence file. With no file, the customer
        /// shows the "unknown" text and the status shows "-". A trial shows the DEMO text, " - "
        /// and the "status" attribute. Any other type starts from an empty string, adds the
        /// floating text for a floating licence and then appends the "status" attribute with no
        /// separator. For example, a floating licence whose status is X shows the floating text
        /// directly followed by X.
        /// </summary>
        private void UpdateLizenzInformation()
        {
            if (Lizenzprüfung.LizenzDatei == null)
            {
                cellLizenzKunde.Detail = Texte.EinstellungenLizenzUnbekannt;
                cellLizenzStatus.Detail = "-";
            }
            else
            {
                cellLizenzKunde.Detail = Lizenzprüfung.LizenzDatei.Customer.Name;
                if (Lizenzprüfung.LizenzDatei.Type == LicenseType.Trial)
                    cellLizenzStatus.Detail = Texte.EinstellungenLizenzDEMO + " - " + Lizenzprüfung.LizenzDatei.AdditionalAttributes.Get("status");
                else
                {
                    cellLizenzStatus.Detail = string.Empty;
                    if (Lizenzprüfung.FloatingLizenz)
                    {
                        cellLizenzStatus.Detail += Texte.EinstellungenLizenzfloating;
                    }
                    cellLizenzStatus.Detail += Lizenzprüfung.LizenzDatei.AdditionalAttributes.Get("status");
                }


            }


        }
        /// <summary>
        /// Refreshes the licence online. If there is no network it first turns Wi-Fi on and waits,
        /// then pings the web API, runs the licence check and rewrites the licence cells. Each
        /// failure path closes the progress form before showing its alert.
        /// </summary>
        private void BtnLizenzAktivieren_Clicked(object sender, EventArgs e)
        {
            var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                using (frmProgress frmp = new frmProgress())
                {
                    frmp.Titel = Texte.EinstellungenLizenzWirdAktualisiert;

                    if (!Netzwerk.IsNetworkConnectionAvailable)
                    {
                        Netzwerk.WIFI.SetWifiEnabled(true);
                        int i = 0;
                        // Polls once per second. i is checked before each wait: the waits run for
                        // i = 0 to 5, then at i = 6 the loop gives up. That is six one-second
                        // waits, about six seconds, before the "not connected" alert.
                        while (!Netzwerk.IsNetworkConnectionAvailable)
                        {
                            if (i > 5)
                            {
                                frmp.Close();
                                await DisplayAlert("", Texte.EinstellungenNichtMitDemInternetVerbunden, Texte.AllgemeinOK);
                                return;
                            }
                            await Task.Delay(1000);
                            i++;
                        }
                    }
                    // The licence check runs only after a successful ping. After it,
                    // UpdateLizenzInformation rewrites the cells from the licence file the check
                    // has left.
                    if (await App.WebApi.PingAsync())
                    {
                        await Klassen.Konstanten.Lizenzprüfung.DoLizenzprüfungAsync();
                        UpdateLizenzInformation();
                    }
                    else
                    {
                        frmp.Close();
                        await DisplayAlert("", Texte.EinstellungenNichtMitDemInternetVerbunden, Texte.AllgemeinOK);
                    }
                }
            });
        }

        /// <summary>
        /// Shows the height-status selection, then refreshes the unbound HST cell.
        /// </summary>
        private void btnHSTEinstellen(object sender, EventArgs e)
        {
            var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                await HöhenStatusEinstellenAsync();
                // A cancelled dialog leaves the setting unchanged, so the cell keeps showing the
                // old value. A null value is not written to the cell.
                if (Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_HST != null)
                {
                    cellHst.Detail = Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_HST.ToString();
                }
            });
        }
        /// <summary>
        /// Shows the undulation-table selection, then rewrites the unbound cell with the stored
        /// table name or the "without" text.
        /// </summary>
        private void btnUndulationEinstellungen(object sender, EventArgs e)
        {
            var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                await UndulationsTabelleEinstellungenAsync();
                if (string.IsNullOrWhiteSpace(Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle))
                    cellUndulation.Detail = Texte.EinstellungenOhne;
                else
                    cellUndulation.Detail = Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle;
            });
        }
        /// <summary>
        /// Lets the user pick the default undulation table. The offer list is built from the online
        /// tables (when there is internet) plus every locally stored table. A table that is not
        /// stored locally is downloaded after a confirmation and then saved. Cancelling at any step
        /// returns without changing the default. Being static, this helper needs no page instance.
        /// </summary>
        public static async Task UndulationsTabelleEinstellungenAsync()
        {
            Log.Information("UndulationsTabelleEinstellungenAsync");
            List<string> lstTabellen = new List<string>();
            using (frmProgress frmp = new frmProgress())
            {
                frmp.Titel = Texte.VerbindungProgressTabellenVorbereitet;
                // First call only; later calls reuse the static downloader.
                if (UndulationsTabellenDownloader is null)
                {
                    Log.Information("Erster Aufruf, initialisiere UndulationsTabellenDownloader");
                    UndulationsTabellenDownloader = new UndulationsTabellenDownloader();

                }

                // Without internet the online request is skipped and only local tables are
                // offered.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    Log.Information("Internet vorhanden, Anfrage nach LIVE Tabellen wird gestellt.");

                    frmp.Titel = Texte.VerbindungUndulationstabelleAnfrage2;
                    List<string> OnlineTabellen = await UndulationsTabellenDownloader.GetTabellen();
                    // An empty online list ends the method after an alert, before the selection is
                    // shown, so local tables are not offered in that case either.
                    if (!OnlineTabellen.Any())
                    {
                        await Funktionen.DisplayAlertAsync("Es konnten keine Undulations-Tabellen abgerufen werden", "OK");
                        return;
                    }

                    lstTabellen.AddRange(OnlineTabellen);

                }
                // Adds each local table only if its name is not already listed, so a table that
                // exists online and locally appears once.
                foreach (var itm in Projektmanager.Instanz.Einstellung.Globalparameter.GeoidDatenbanken)
                {
                    if (!lstTabellen.Contains(itm.Key))
                    {
                        Log.Information("Lokale Tabelle " + itm.Key + " wird zur Auswahl angeboten");
                        lstTabellen.Add(itm.Key);
                    }
                }

                // Sorts by the part after the last underscore, then by the part before the first
                // underscore, both ascending. With "A_2010", "C_2015" and "B_2015" this gives
                // "A_2010", "B_2015", "C_2015". A name with no underscore uses the whole name for
                // both keys.
                lstTabellen = lstTabellen.OrderBy(x => x.Split('_')[^1]).ThenBy(x => x.Split('_').First()).ToList();
                // Reversing turns the order descending, so the example list is offered as
                // "C_2015", "B_2015", "A_2010".
                lstTabellen.Reverse();
            }
            // The "no undulation table" text is passed as an extra choice and is recognised by
            // comparing the returned text with it.
            var OhneTabelle = Texte.VerbindungKeineUndulationstabelle;

            string Auswahl = await Funktionen.DisplayUniversalAuswahlAsync(Texte.VerbindungUndulationstabellen, Texte.VerbindungWelcheUndulationstabellen, OhneTabelle, Icons.HeaderAntenneEinrichten, lstTabellen);
            // A null, empty or whitespace result means the dialog was dismissed; nothing is
            // changed then.
            if (!string.IsNullOrWhiteSpace(Auswahl))
            {
                Log.Information("Benutzerauswahl " + Auswahl);
                if (Auswahl == OhneTabelle)
                {
                    Log.Information("Es wird keine Undulations-Tabelle verwendet");
                    // An empty string stands for "no table"; the settings page shows it as the
                    // "without" text.
                    Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle = string.Empty;
                }
                else
                {
                    // Decides between using a stored table and downloading it.
                    bool Gefunden = Projektmanager.Instanz.Einstellung.Globalparameter.GeoidDatenbanken.ContainsKey(Auswahl);
                    if (!Gefunden)
                    {
                        Log.Information("Die Tabelle '" + Auswahl + "' muss heruntergeladen werden");

                        var erg = await Funktionen.DisplayAlertAsync(
                            string.Format(Texte.VerbindungFrageUndulationsDownload, Auswahl),
                            Texte.AllgemeinJa,
                            Texte.AllgemeinNein);
                        if (erg)
                        {
                            using (frmProgress frmp = new frmProgress())
                            {
                                frmp.Titel = Texte.VerbindungUndulationstabelleAnfrage3;
                                Log.Information("Auswahl Okay, Starte Download");



                                byte[] data = null;
                                try
                                {
                                    // If the download throws, the exception is logged as a
                                    // warning, an alert is shown and the method returns; nothing
                                    // is stored and the default stays unchanged.
                                    data = await UndulationsTabellenDownloader.DownloadAsync(Auswahl);
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex.ToString());
                                    await Funktionen.DisplayAlertAsync("Es konnten keine Undulations-Tabelle abgerufen werden", "OK");
                                    return;
                                }
                                Log.Debug($"Empfangene Daten ({data.Length})");

                                Log.Information("Auswahl Okay, starte Download");
                                // The table data is stored before it becomes the default, so the
                                // default always names a table that has just been stored.
                                Projektmanager.Instanz.Einstellung.Globalparameter.AddUndulationsaTabelle(Auswahl, data);
                                Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle = Auswahl;
                            }
                        }
                        else
                        {
                            Log.Information("Auswahl abgebrochen");
                            return;
                        }
                    }
                    else
                    {
                        Log.Information("Auswahl einer bereits vorhandener Tabelle. Daher wird diese verwendet");
                        // A locally stored table is used as it is, without a download or
                        // confirmation.
                        Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle = Auswahl;
                    }
                }
                Log.Information("Speicher Einstellung dauerhaft ab");

            }
        }

        /// <summary>
        /// Lets the user pick the default height status from the HST input-help entries. The
        /// entries are listed by their ToString text, and the chosen text is mapped back by
        /// position to the entry's HST value.
        /// </summary>
        public static async Task HöhenStatusEinstellenAsync()
        {
            var dbItems = Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.HST.FindAll();
            List<string> values = new List<string>();
            foreach (var itm in dbItems) values.Add(itm.ToString());
            // The third argument is an empty string; a dismissed dialog returns null and changes
            // nothing.
            string erg = await Funktionen.DisplayUniversalAuswahlAsync(Texte.EinstellungenHSTHöhenstatus, Texte.VerbindungHSTAuswahl, "", values.AsEnumerable());
            if (erg != null)
            {
                if (values.Contains(erg))
                {
                    // If two entries share the same text, IndexOf finds the first one, so the
                    // first of them is stored.
                    int index = values.IndexOf(erg);
                    if (index >= 0)
                    {
                        // Relies on FindAll giving the entries in the same order when enumerated
                        // again here as when the display list was built.
                        string value = dbItems.ToList()[index].HST;
                        if (value != null) Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_HST = value;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses between fixed and free antenna height. Index 0 ("fixed") stores true and index 1
        /// stores false. Cancelling returns the cancel text, which is not in the list, so nothing
        /// is stored.
        /// </summary>
        private void btnFixierteAntennenhöhe(object sender, System.EventArgs e)
        {
            Log.TraceStart();
            List<string> values = new List<string>();
            values.Add(Texte.EinstellungenAntennenhöheFix);
            values.Add(Texte.EinstellungenAntennenhöheFrei);
            var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                var erg = await DisplayActionSheet(Texte.EinstellungenAntennenhöhe, Texte.AllgemeinAbbruch, null, values.ToArray());
                if (erg != null)
                    if (values.Contains(erg)) Einstellung.GPS_AH_Fix = (values.IndexOf(erg) == 0);
            });
        }
        /// <summary>
        /// Writes the chosen antenna height only when the dialog ends with a result; manual cancel
        /// and cancel leave GPS_AH unchanged. The decimal result is cast to double for storage.
        /// </summary>
        private void btnAntennenhöhe(object sender, System.EventArgs e)
        {
            var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                var res = await AntennenHöheEinstellenAsync();
                if (res.Aktion == eDialogAction.Ergebnis)
                    Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GPS_AH = (double)res.Value;
            });
        }

        /// <summary>
        /// Shows the antenna-height choices and returns the result wrapped in a DialogResult. Fixed
        /// picks return at once; "manual" opens a prompt whose callback supplies the result later.
        /// When a connected antenna is given height 0, or the minipole on the GEONAV_INO_RTK
        /// driver, the IMU is switched off. Any other fixed height re-enables the map's IMU button.
        /// The value is -1 with Aktion Abbruch whenever no height was chosen.
        /// </summary>
        public static async Task<DialogResult<decimal>> AntennenHöheEinstellenAsync()
        {

            Log.TraceStart();

            var verwendeteAntenne = App.Instance.GNSSAntenne;

            //Es muss eine Taskquelle erstellt werden, da Promptconfig einer anderen Systematik unterliegt
            TaskCompletionSource<DialogResult<decimal>> tcs = new TaskCompletionSource<DialogResult<decimal>>();

            // Default result, returned unchanged when the action sheet is dismissed and returns
            // null.
            DialogResult<decimal> ret = new()
            {
                Value = -1,
                Aktion = eDialogAction.Abbruch
            };

            Log.Information("bereite Feste werte zur Auswahl aus");
            // Fix 0 hinzufügen

            List<(string, decimal)> itms = [
                ("0", 0)
            ];

            // Sonderlocke für das GeoNavINO-RTK
            if (verwendeteAntenne != null)
            {
                // The 0.12 m minipole entry is offered only for that driver, between the 0 entry
                // and the fixed heights.
                if (verwendeteAntenne.Treiber == eGNSSTreiber.GEONAV_INO_RTK)
                    itms.Add(("Minipole (12cm)", 0.12m));
            }

            // Feste Werte hinzufügen
            itms.Add(("1.8m", 1.8m));
            itms.Add(("2m", 2.0m));
            itms.Add(("2.2m", 2.2m));

            Log.Information("Starte DisplayActionSheetAsync");
            // The sheet shows the cancel text, the "manual" text as an extra button and the entry
            // labels. The returned label is compared with these texts below.
            string a = await GsActionSheet.DisplayActionSheetAsync(Xamarin.Forms.Application.Current.MainPage, Texte.EinstellungenAntennenhöhe, Texte.AllgemeinAbbruch, Texte.EinstellungenManuell, [.. itms.Select(x => x.Item1)]);
            string benutzerAuswahl = a;
            if (benutzerAuswahl != null)
            {
                // The prompt answers through OnAction, outside this method's flow. The
                // TaskCompletionSource is completed in that callback, and the final await waits
                // for it.
                if (benutzerAuswahl == Texte.EinstellungenManuell)
                {
                    ret.Aktion = eDialogAction.Manuell;
                    PromptConfig cfg = new PromptConfig()
                    {
                        InputType = InputType.DecimalNumber,
                        CancelText = Texte.AllgemeinAbbruch,
                        IsCancellable = true,
                        Title = Texte.EinstellungenAntennenhöheInMeter,
                        Text = Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GPS_AH.ToString(),
                        OkText = Texte.AllgemeinOK
                    };
                    cfg.OnAction = (PromptResult result) =>
                    {
                        if (result.Ok)
                        {
                            double gpsAh;
                            // Parsed with the current culture, the same culture used to prefill
                            // the prompt, so for example "1,85" under a German culture gives 1.85.
                            // Text that cannot be parsed gives Abbruch with Value still -1.
                            if (double.TryParse(result.Value, out gpsAh))
                            {
                                ret.Aktion = eDialogAction.Ergebnis;
                                ret.Value = Convert.ToDecimal(gpsAh);
                            }
                            else ret.Aktion = eDialogAction.Abbruch;
                            tcs.SetResult(ret);
                        }
                        else
                        {
                            // On cancel the current GPS_AH is returned as the value, but with
                            // Aktion Abbruch, so btnAntennenhöhe does not store it.
                            ret.Aktion = eDialogAction.Abbruch;
                            ret.Value = Convert.ToDecimal(Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GPS_AH);
                            tcs.SetResult(ret);
                        }
                    };
                    UserDialogs.Instance.Prompt(cfg);
                }
                else if (benutzerAuswahl == Texte.AllgemeinAbbruch)
                {
                    ret.Value = -1;
                    ret.Aktion = eDialogAction.Abbruch;
                    tcs.SetResult(ret);
                }
                else
                {
                    // Keine Manuelle Eingabe
                    // In der Liste suchen
                    int index = itms.FindIndex(x => x.Item1 == benutzerAuswahl);

                    // A label that is not in the list ends as Abbruch; a found label returns its
                    // number with Aktion Ergebnis.
                    if (index != -1)
                    {
                        var chosen = itms[index];
                        ret.Aktion = eDialogAction.Ergebnis;
                        ret.Value = chosen.Item2;
                        // wenn Antenne vorhanden und 0 gewählt, IMU abschalten
                        if (verwendeteAntenne != null)
                        {
                            // Example: picking "0" on any antenna, or "Minipole (12cm)" on the
                            // GEONAV_INO_RTK driver, switches the IMU off. Picking "1.8m" takes
                            // the else branch. These IMU changes happen only when an antenna
                            // object is present.
                            if (chosen.Item2 == 0 || (verwendeteAntenne.Treiber == eGNSSTreiber.GEONAV_INO_RTK && chosen.Item2 == 0.12m))
                            {
                                verwendeteAntenne.ImuVerwenden = false;
                                // The map button and the global setting are changed on the main
                                // thread, because this code can run after an await off the UI
                                // thread.
                                await MainThread.InvokeOnMainThreadAsync(()
                                    =>
                                {
                                    FormularKarte.Current.btnImu.IsEnabled = false;
                                    Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.ImuVerwenden = false;
                                });
                            }
                            else
                            {
                                // Only the button is re-enabled. ImuVerwenden stays false on both
                                // the antenna and the global settings until it is set elsewhere.
                                if (!FormularKarte.Current.btnImu.IsEnabled)
                                {
                                    // wenn Antennenhöhe ungleich 0, IMU wieder aktivieren
                                    await MainThread.InvokeOnMainThreadAsync(()
                                        => FormularKarte.Current.btnImu.IsEnabled = true);
                                }
                            }
                        }
                    }
                    else
                    {
                        ret.Aktion = eDialogAction.Abbruch;
                    }
                    tcs.SetResult(ret);
                }
            }
            else tcs.SetResult(ret);

            // On every path except manual input the result is already set, so this returns at
            // once; for manual input it waits for the prompt callback.
            return await tcs.Task;
        }

        /// <summary>
        /// Offers offsets 0 and 0.016 as text produced by ConverterDistoOffset, plus cancel and
        /// manual input. It returns the chosen number with Aktion Ergebnis, or -1 with Abbruch when
        /// nothing was chosen. As in the antenna-height dialog, a TaskCompletionSource covers the
        /// callback-based prompt.
        /// </summary>
        public static async Task<DialogResult<double>> DistoOffsetEinstellenAsync()
        {
            DialogResult<double> ret = new DialogResult<double>();
            //Es muss eine Taskquelle erstellt werden, da Promptconfig einer anderen Systematik unterliegt
            TaskCompletionSource<DialogResult<double>> tcs = new();
            ret.Value = -1;
            ret.Aktion = eDialogAction.Abbruch;
            Log.TraceStart();

            List<double> itms = [
                0d,
                0.016
            ];

            List<string> lstAuswahl = new();
            ConverterDistoOffset konverter = new();
            // Each label comes from the converter with parameter 3 and the current culture. A
            // picked label is turned back into its number by its position in this list.
            foreach (double itm in itms) lstAuswahl.Add(konverter.Convert(itm, typeof(string), 3, CultureInfo.CurrentCulture).ToString());

            string a = await GsActionSheet.DisplayActionSheetAsync(Xamarin.Forms.Application.Current.MainPage, Texte.EinstellungenDistoOffsetInMillimeter, Texte.AllgemeinAbbruch, Texte.EinstellungenManuell, lstAuswahl.ToArray());
            string erg = a;
            if (erg != null)
            {
                if (erg == Texte.EinstellungenManuell)
                {
                    ret.Aktion = eDialogAction.Manuell;
                    // The prompt is prefilled with the current offset to three decimals, e.g.
                    // 0.016 shows "0.016", or "0,016" under a German culture.
                    PromptConfig cfg = new PromptConfig()
                    {
                        InputType = InputType.DecimalNumber,
                        CancelText = Texte.AllgemeinAbbruch,
                        IsCancellable = true,
                        Title = Texte.EinstellungenDistoOffsetInMillimeter,
                        Text = Projektmanager.Instanz.Einstellung.Globalparameter.LaserDistanzer.Offset.ToString("F3"),
                        OkText = Texte.AllgemeinOK
                    };
                    cfg.OnAction = (PromptResult result) =>
                    {
                        if (result.Ok)
                        {
                            double pdop;
                            // Parsed with the current culture. Text that cannot be parsed gives
                            // Abbruch with Value still -1, and cancel returns the current offset
                            // with Abbruch.
                            if (double.TryParse(result.Value, out pdop))
                            {
                                ret.Aktion = eDialogAction.Ergebnis;
                                ret.Value = Convert.ToDouble(pdop);
                            }
                            else ret.Aktion = eDialogAction.Abbruch;
                            tcs.SetResult(ret);
                        }
                        else
                        {
                            ret.Aktion = eDialogAction.Abbruch;
                            ret.Value = Convert.ToDouble(Projektmanager.Instanz.Einstellung.Globalparameter.LaserDistanzer.Offset);
                            tcs.SetResult(ret);
                        }
                    };
                    UserDialogs.Instance.Prompt(cfg);
                }
                else if (erg == Texte.AllgemeinAbbruch)
                {
                    ret.Value = -1;
                    ret.Aktion = eDialogAction.Abbruch;
                    tcs.SetResult(ret);
                }
                else
                {
                    // Same position in both lists, e.g. the second label maps back to 0.016.
                    ret.Value = itms[lstAuswahl.IndexOf(erg)];
                    ret.Aktion = eDialogAction.Ergebnis;
                    tcs.SetResult(ret);

                }

            }
            else tcs.SetResult(ret);

            return await tcs.Task;
        }

        /// <summary>
        /// Prompts for the remeasurement threshold. A value is stored only when it parses and is
        /// above zero, so "0", "-0.1" or text that cannot be parsed keeps the old value without a
        /// message.
        /// </summary>
        private void btnGrenzWertFürNachmessung(object sender, System.EventArgs e)
        {
            Log.TraceStart();
            PromptConfig cfg = new PromptConfig()
            {
                InputType = InputType.DecimalNumber,
                CancelText = Texte.AllgemeinAbbruch,
                IsCancellable = true,
                Title = Texte.EinstellungenGrenzwertImDurchschnitt,
                Text = Einstellung.NachmessungGrenzwert.ToString(),
                OkText = Texte.AllgemeinOK
            };
            cfg.OnAction = (PromptResult result) =>
            {
                if (result.Ok)
                {
                    double val;
                    if (double.TryParse(result.Value, out val))
                    {
                        if (val > 0) Einstellung.NachmessungGrenzwert = val;
                    }
                }
            };
            UserDialogs.Instance.Prompt(cfg);
        }

        /// <summary>
        /// Prompts for the number of remeasurement runs. Only integers above zero are stored;
        /// anything else keeps the old value silently.
        /// </summary>
        private void btnNachmessläufeEinstellungen(object sender, System.EventArgs e)
        {
            Log.TraceStart();
            PromptConfig cfg = new PromptConfig()
            {
                InputType = InputType.Number,
                CancelText = Texte.AllgemeinAbbruch,
                IsCancellable = true,
                Title = Texte.EinstellungenMaxNachmessungsläufe,
                Text = Einstellung.NachmessungsDurchläufe.ToString(),
                OkText = Texte.AllgemeinOK
            };
            cfg.OnAction = (PromptResult result) =>
            {
                if (result.Ok)
                {
                    int val;
                    if (int.TryParse(result.Value, out val))
                    {
                        if (val > 0) Einstellung.NachmessungsDurchläufe = val;
                    }
                }
            };
            UserDialogs.Instance.Prompt(cfg);
        }

        /// <summary>
        /// Reads a semicolon-separated file of symbol codes, skipping its first line as the header,
        /// and after a confirmation replaces every stored SY entry with the codes read.
        /// </summary>
        private async void btnPunktCodeImportieren(object sender, EventArgs e)
        {
            Log.TraceStart();
            Log.Information("Datei Picker öffnen");
            PickOptions opt = new PickOptions()
            {
                PickerTitle = Texte.ProjekttauswahlImportText,
            };
            // A file-type filter is given only for Android; other platforms get no filter entry.
            opt.FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.Android, new string[]{"text/comma-separated-values" } },
            });


            var result = await FilePicker.PickAsync(opt);
            if (result != null)
            {
                using MemoryStream ms = new MemoryStream();
                using (Stream s = await result.OpenReadAsync())
                {
                    await s.CopyToAsync(ms);
                }
                // The copy leaves the position at the end, so it is reset to let the reader start
                // at the beginning.
                ms.Position = 0;

                List<Eingabehilfe_SY> lst = new();
                using (var reader = new StreamReader(ms, Encoding.UTF8))
                {
                    // The first line is read only to skip the header; its content is not checked.
                    string header = await reader.ReadLineAsync();
                    string line;
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        if (string.IsNullOrWhiteSpace(line)) continue;

                        // Only the first two fields are used; extra fields are ignored, and lines
                        // with fewer than two fields are skipped.
                        var parts = line.Split(';');
                        if (parts.Length < 2) continue;

                        string codeString = parts[0];
                        string bezeichnung = parts[1];

                        // The code must parse as an integer, but the original text is stored. So
                        // "0815;Tree" keeps "0815" with its leading zero, while "A1;Tree" is
                        // skipped. Every imported entry is marked for both topography and
                        // cadastre.
                        if (int.TryParse(codeString, out int code))
                        {
                            Eingabehilfe_SY itm = new Eingabehilfe_SY()
                            {
                                SY = codeString,
                                Bezeichnung = bezeichnung,
                                Topografie = true,
                                Kataster = true,
                            };
                            lst.Add(itm);
                        }
                    }
                    // If no valid line was found, nothing is asked and nothing changes.
                    if (lst.Any())
                    {
                        bool erg = await DisplayAlert("Import bestätigen", $"Sollen die {lst.Count} SY Codes importiert und bereits vorhandene Einträge überschrieben werden?", "Ja, überschreiben", "Abbrechen");
                        if (erg)
                        {
                            IXRITRA.XF.Forms.Progress.frmProgress frm = new IXRITRA.XF.Forms.Progress.frmProgress();
                            frm.Show("Symbol-Codes werden importiert");
                            // Runs on a background thread in the order delete all, insert the new
                            // list, clear the symbol graphics. Existing codes are replaced as a
                            // whole, not merged, which matches the overwrite question above.
                            await Task.Run(() =>
                            {
                                Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.SY.DeleteAll();
                                Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.SY.InsertBulk(lst);
                                Projektmanager.Instanz.Einstellung.SymbolGrafikenLeeren();
                            });
                            frm.Close();
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Prompts for the measurement delay in seconds. Only values above zero are stored, so the
        /// delay cannot be set to 0 here.
        /// </summary>
        private void btnMessungsverzögerungEinstellen(object sender, System.EventArgs e)
        {
            Log.TraceStart();
            PromptConfig cfg = new PromptConfig()
            {
                InputType = InputType.DecimalNumber,
                CancelText = Texte.AllgemeinAbbruch,
                IsCancellable = true,
                Title = Texte.EinstellungenMessungsverzögerungInSekunden,
                Text = Einstellung.Messungsverzögerung.ToString(),
                OkText = Texte.AllgemeinOK
            };
            cfg.OnAction = (PromptResult result) =>
            {
                if (result.Ok)
                {
                    double val;
                    if (double.TryParse(result.Value, out val))
                    {
                        if (val > 0) Einstellung.Messungsverzögerung = val;
                    }
                }
            };
            UserDialogs.Instance.Prompt(cfg);

        }

        /// <summary>
        /// Prompts for the antenna height offset in meters. Any parseable value is stored,
        /// including zero and negative values.
        /// </summary>
        private void btnHöhenOffsetEinstellen(object sender, System.EventArgs e)
        {
            Log.TraceStart();
            PromptConfig cfg = new PromptConfig()
            {
                InputType = InputType.DecimalNumber,
                CancelText = Texte.AllgemeinAbbruch,
                IsCancellable = true,
                Title = Texte.EinstellungenHöhenoffsetAntenneInMeter,
                Text = Einstellung.Höhenoffset.ToString(),
                OkText = Texte.AllgemeinOK
            };
            cfg.OnAction = (PromptResult result) =>
            {
                if (result.Ok)
                {
                    double val;
                    if (double.TryParse(result.Value, out val)) Einstellung.Höhenoffset = val;
                }
            };
            UserDialogs.Instance.Prompt(cfg);

        }

        /// <summary>
        /// Prompts for the elevation angle in degrees. Any parseable integer is stored, with no
        /// range check here.
        /// </summary>
        private void btnElevastionswinkel(object sender, System.EventArgs e)
        {
            Log.TraceStart();
            PromptConfig cfg = new PromptConfig()
            {
                InputType = InputType.Number,
                CancelText = Texte.AllgemeinAbbruch,
                IsCancellable = true,
                Title = Texte.EinstellungenElevationswinkelInGrad,
                Text = Einstellung.Elevationswinkel.ToString(),
                OkText = Texte.AllgemeinOK
            };
            cfg.OnAction = (PromptResult result) =>
            {
                if (result.Ok)
                {
                    int val;
                    if (int.TryParse(result.Value, out val)) Einstellung.Elevationswinkel = val;
                }
            };
            UserDialogs.Instance.Prompt(cfg);
        }

        /// <summary>
        /// Prompts for the default GST value. Any parseable integer is stored.
        /// </summary>
        private void btnGSTEinstellen(object sender, System.EventArgs e)
        {
            Log.TraceStart();
            PromptConfig cfg = new PromptConfig()
            {
                InputType = InputType.Number,
                CancelText = Texte.AllgemeinAbbruch,
                IsCancellable = true,
                Title = Texte.EinstellungenDefaultGST,
                Text = Einstellung.Default_GST.ToString(),
                OkText = Texte.AllgemeinOK
            };
            cfg.OnAction = (PromptResult result) =>
            {
                if (result.Ok)
                {
                    int val;
                    if (int.TryParse(result.Value, out val)) Einstellung.Default_GST = val;
                }
            };
            UserDialogs.Instance.Prompt(cfg);

        }

        /// <summary>
        /// Prompts for the maximum DOP. Any parseable number is stored.
        /// </summary>
        private void btnMAXDOP(object sender, System.EventArgs e)
        {
            Log.TraceStart();
            PromptConfig cfg = new PromptConfig()
            {
                InputType = InputType.DecimalNumber,
                CancelText = Texte.AllgemeinAbbruch,
                IsCancellable = true,
                Title = Texte.EinstellungenMaxDOPWert,
                Text = Einstellung.DOP_max.ToString(),
                OkText = Texte.AllgemeinOK
            };
            cfg.OnAction = (PromptResult result) =>
            {
                if (result.Ok)
                {
                    double val;
                    if (double.TryParse(result.Value, out val)) Einstellung.DOP_max = val;
                }
            };
            UserDialogs.Instance.Prompt(cfg);

        }

        /// <summary>
        /// Stores the chosen DOP type as an index: 0 for PDOP, 1 for HDOP.
        /// </summary>
        private void btnDOPPrüfen(object sender, System.EventArgs e)
        {
            Log.TraceStart();
            List<string> values = new List<string>();
            values.Add(Texte.EinstellungenPDOP);
            values.Add(Texte.EinstellungenHDOP);

            var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                var erg = await DisplayActionSheet(Texte.EinstellungenDOPprüfen,
                Texte.AllgemeinAbbruch, null, values.ToArray());
                // Cancel returns the cancel text, which the Contains check filters out.
                if (erg != null)
                    if (values.Contains(erg))
                    {
                        Einstellung.DOP_prüfen = values.IndexOf(erg);
                    }
            });

        }

        /// <summary>
        /// Prompts for the maximum coordinate quality in meters. Any parseable number is stored.
        /// </summary>
        private void btnMaxKqWert(object sender, System.EventArgs e)
        {
            Log.TraceStart();
            PromptConfig cfg = new PromptConfig()
            {
                InputType = InputType.DecimalNumber,
                CancelText = Texte.AllgemeinAbbruch,
                IsCancellable = true,
                Title = Texte.EinstellungenMaxKQInMeter,
                Text = Einstellung.KQ_max.ToString(),
                OkText = Texte.AllgemeinOK
            };
            cfg.OnAction = (PromptResult result) =>
            {
                if (result.Ok)
                {
                    double val;
                    if (double.TryParse(result.Value, out val)) Einstellung.KQ_max = val;
                }
            };
            UserDialogs.Instance.Prompt(cfg);

        }

        /// <summary>
        /// Stores the coordinate-quality check mode as an index: 0 for position only, 1 for
        /// position and height.
        /// </summary>
        private void btnKQPrüfen(object sender, System.EventArgs e)
        {
            Log.TraceStart();
            List<string> values = new List<string>();
            values.Add(Texte.EinstellungenKqNurPosition);
            values.Add(Texte.EinstellungenKqPositionHöhe);

            var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                var erg = await DisplayActionSheet(Texte.EinstellungenKQPrüfen, Texte.AllgemeinAbbruch, null, values.ToArray());
                if (erg != null)
                    if (values.Contains(erg))
                    {
                        Einstellung.KQ_prüfen = values.IndexOf(erg);
                    }
            });

        }
        /// <summary>
        /// Exports the settings: it needs internet and an existing parameter directory. It uploads
        /// the settings ZIP through the QR-code exchange, shows the QR code and deletes the upload
        /// once the code dialog closes. Any exception is logged and its full text is shown in an
        /// alert.
        /// </summary>
        private void btnEistellungenExportieren_Clicked(object sender, EventArgs e)
        {

            var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                Log.TraceStart();
                using (frmProgress frmp = new frmProgress())
                {
                    try
                    {
                        // Without internet it alerts and returns before any data is read.
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            Log.Information("App hat keine Internetverbindung");
                            await Funktionen.DisplayAlertAsync("", Texte.VerbindungKeinInternetText, Texte.AllgemeinOK);
                            return;
                        }

                        byte[] Data = null;
                        // If the parameter directory is missing, this only logs; the user gets no
                        // message.
                        if (Directory.Exists(Klassen.Konstanten.Pfade.ParameterVerzeichnis))
                        {
                            Log.Information("Parameter ZIP Datei gefunden, bereite Export vor");

                            Log.Information("lese Datebbank-Datei");
                            Data = await Projektmanager.Instanz.Einstellung.GetEinstellungenAlsZIPAsync();


                            // The tag "GMLTE" must match the tag that the import handler checks,
                            // case-insensitively, in the scanned text.
                            QrCodeAustausch<byte[]> QrCodeAustausch = new QrCodeAustausch<byte[]>("GMLTE");

                            frmp.Titel = Texte.AllgemeinBitteWartenDatenWerdenÜbertragen;
                            Log.Information("Einstellungen werden mittels QrCodeAustausch übertragen");
                            await QrCodeAustausch.UploadAsync(Data);
                            // The progress form is closed before the QR dialog so it does not stay
                            // open while the code is displayed.
                            frmp.Close();
                            Log.Information("QrCode Grafik wird angezeigt");
                            FormularQrCodeAnzeige frm = new FormularQrCodeAnzeige("Scannen Sie diesen Qr-Code um Ihre Einstellungen zu übertragen", QrCodeAustausch.GetQrCodeData());
                            await frm.ShowDialogAsync();
                            Log.Information("QrCodeAustausch.DeleteAsyc");
                            // Runs only after the QR dialog is closed, so the upload can be
                            // fetched only while the code is shown.
                            await QrCodeAustausch.DeleteAsync();
                        }
                        else
                        {
                            Log.Information("Kein Einstellungs-Ordner gefunden " + Klassen.Konstanten.Pfade.ParameterVerzeichnis);

                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        await DisplayAlert("", ex.ToString(), Texte.AllgemeinOK);
                    }
                }
            });
        }
        /// <summary>
        /// Imports settings from a scanned QR code. It needs internet, checks that the scanned text
        /// carries the "GMLTE" exchange tag and, if the upload still exists, downloads it and
        /// merges it with the options the user picks.
        /// </summary>
        private void btnEistellungenImportieren_Clicked(object sender, EventArgs e)
        {
            var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                using (frmProgress frmp = new frmProgress())
                {
                    try
                    {
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            await Funktionen.DisplayAlertAsync("", Texte.VerbindungKeinInternetText, Texte.AllgemeinOK);
                            return;
                        }

                        // The continuation runs on the current synchronization context, so UI
                        // calls inside it stay on the same context.
                        await Funktionen.QrCodeScannenAsync().ContinueWith(
                            async result =>
                            {
                                // If the scan task faulted, reading Result throws here. Because
                                // Unwrap returns the inner task, that exception reaches the catch
                                // below.
                                string data = result.Result;
                                if (!(string.IsNullOrEmpty(data)))
                                {
                                    string needle = ";";
                                    // Splits at every ';'. For a text starting "GsQrCode;GMLTE;",
                                    // parts[0] is "GsQrCode" and parts[1] lowercases to "gmlte",
                                    // so it matches.
                                    string[] parts = data.Split(needle.ToArray());
                                    if (parts[0] == "GsQrCode" && parts[1].ToLower() == "gmlte")
                                    {
                                        frmp.Show(Texte.AllgemeinBitteWartenDatenWerdenÜbertragen);
                                        Log.Information("QrCodeAustausch GMLTE");
                                        // The reader is built from the full scanned text, not only
                                        // from the parts checked above.
                                        QrCodeAustausch<byte[]> Leser = new QrCodeAustausch<byte[]>("GMLTE", data);
                                        var task = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
                                        {
                                            // If the upload no longer exists, for example because
                                            // the exporting device has closed its QR dialog,
                                            // nothing happens and no message is shown.
                                            if (await Leser.ExistsAsync())
                                            {
                                                Log.Information("ExistsAsync = true");
                                                byte[] Data = await Leser.DownloadAsync();
                                                Log.Information("Downloaded = trues");
                                                Log.Debug(Data.Length.ToString() + "byte");
                                                AudioManager.Beep();
                                                // The merge options are asked first, since that
                                                // inner await is evaluated as an argument before the
                                                // merge runs.
                                                await Projektmanager.Instanz.Einstellung.VerschmelzeParameterZIPAsync(Data
                                                    , await Projektmanager.Instanz.Einstellung.ParameterVerschmelzenOptionenAbfragenAsync(this, null));
                                                Log.Information("UpdateParameterZIPAsync");
                                                Log.Information("Parameter ZIP; erfolgreich heruntergeladden und gespeichert");
                                            }
                                        });
                                        await task;
                                    }
                                }
                            }, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        await DisplayAlert("", ex.ToString(), Texte.AllgemeinOK);
                    }
                }
            });
        }

        /// <summary>
        /// Sends diagnosis data without project data; the sender is passed through as a Button.
        /// </summary>
        private void DiagnoseDatenNachIXRITRA_Clicked(object sender, EventArgs e)
        {
            Log.TraceStart();
            var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                await DiagnosedatenSendenAsync((Button)sender, false);
            });
        }

        /// <summary>
        /// Sends diagnosis data plus one chosen project.
        /// </summary>
        private void DiagnoseDatenKomplettNachIXRITRA_Clicked(object sender, EventArgs e)
        {
            Log.TraceStart();
            var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                await DiagnosedatenSendenAsync((Button)sender, true);
            });
        }

        /// <summary>
        /// Collects logs, the parameter directory and, when komplett is true, one chosen project
        /// into the diagnosis data, adds licence and path information and sends it with a subject
        /// built from the licence customer. Errors are shown and logged, not rethrown. The finally
        /// block closes the progress form on every path, including an early cancel.
        /// </summary>
        private async Task DiagnosedatenSendenAsync(Button sender, bool komplett)
        {
            using (frmProgress frmp = new frmProgress())
            {
                try
                {
                    try
                    {
                        Log.TraceStart();
                        // The base folder holding Log and Parameter: their copies are placed below the diagnosis folder
                        // by it (the Daten subfolder left each copy on its own source).
                        using Diagnosedaten Diagnose = new Diagnosedaten(Klassen.Konstanten.Pfade.Datenordner);
                        frmp.Titel = Texte.AllgemeinBitteWartenDatenWerdenÜbertragen;
                        Diagnose.StatusMeldung += Diagnose_StatusMeldung;
                        Diagnose.Empfänger = new MailAddress("diagnose@support.example", "GMLT Diagnosedaten");
                        // The customer text comes from the licence cell, so it matches what
                        // UpdateLizenzInformation last wrote.
                        string Betreff = "GMLT - " + cellLizenzKunde.Detail;


                        if (komplett)
                        {
                            Betreff += " - Diagnose und Auftragsdaten";
                            //Projektauswahl
                            string erg = await DisplayActionSheet(Texte.PromptTitelProjektAuswählen,
                Texte.AllgemeinAbbruch, null, Projektmanager.Instanz.Projekts.Select(x => x.Bezeichnung).ToArray());
                            string pat = erg;
                            // Dismissing or cancelling the project choice ends the method with
                            // nothing sent.
                            if ((pat == null) || (pat == Texte.AllgemeinAbbruch))
                                return;

                            // The project is matched by its name; if no project matches, the data
                            // is sent without a project file.
                            Projekt Projekt = Projektmanager.Instanz.Projekts.Where(x => x.Bezeichnung.Equals(pat)).FirstOrDefault();

                            if (Projekt != null)
                            {
                                try
                                {
                                    // An open project is closed before its file is added and
                                    // opened again afterwards. If adding the file fails, the
                                    // exception is passed on and the project is not reopened here.
                                    if (Projekt.IsOpen)
                                    {
                                        await Projekt.CloseAsync();
                                        await Diagnose.AddFileAsync(Projekt.Pfad, true);
                                        await Projekt.OpenAsync();
                                    }
                                    else
                                        await Diagnose.AddFileAsync(Projekt.Pfad, true);
                                }

                                catch
                                {
                                    throw;
                                }
                            }

                        }
                        else
                        {
                            Betreff += " - Diagnose";
                        }




                        // Ordner

                        try
                        {
                            // The log and parameter directories are added in every case, after the
                            // optional project.
                            await Diagnose.AddDirectoryAsync(Klassen.Konstanten.Pfade.vLog, true);
                            await Diagnose.AddDirectoryAsync(Klassen.Konstanten.Pfade.ParameterVerzeichnis, true);
                        }
                        catch
                        {
                            throw;
                        }


                        // The licence and path lines are added as extra system information to what
                        // is sent.
                        Diagnose.AdditionalSystemInformationText.Add("Lizenz-Kunde: " + cellLizenzKunde.Detail);
                        Diagnose.AdditionalSystemInformationText.Add("Lizenz-Status: " + cellLizenzStatus.Detail);
                        Diagnose.AdditionalSystemInformationText.Add("-------------------------------------");
                        Diagnose.AdditionalSystemInformationText.Add("GMLT-Daten-Pfad: " + Klassen.Konstanten.Pfade.vDaten);
                        Diagnose.AdditionalSystemInformationText.Add("GMLT-Parameter-Pfad: " + Klassen.Konstanten.Pfade.ParameterVerzeichnis);

                        // A static helper of Diagnosedaten reformats the subject together with the
                        // tag "@GMLT".
                        Betreff = Diagnosedaten.TodoistAufbereitung(Betreff, "@GMLT");

                        await Diagnose.DiagnosedatenSenden(Betreff);


                        Diagnose.StatusMeldung -= Diagnose_StatusMeldung;
                        // Closed before the success alert so the alert is not shown under the
                        // progress form; the finally block closes it again.
                        frmp.Close();
                        await DisplayAlert("", "Diagnosedaten wurden an IXRITRA versendet.", Texte.AllgemeinOK);
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("", ex.ToString(), Texte.AllgemeinOK);
                        Log.Error(ex);
                    }
                }
                finally
                {
                    frmp.Close();
                }
            }
        }
        private void Diagnose_StatusMeldung(object sender, Diagnosedaten.Status e)
        {
            switch (e)
            {
                case Diagnosedaten.Status.VBA:
                    break;
                case Diagnosedaten.Status.ArchivDaten:
                    break;
                case Diagnosedaten.Status.ZielDateien:
                    break;
                case Diagnosedaten.Status.Ordner:
                    break;
                case Diagnosedaten.Status.SendeEMail:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens the promo graphic on every fifth tap on the version cell. Example: taps 1 to 4
        /// only count, the fifth resets the counter to 0 and opens the graphic, and the sixth
        /// starts a new count.
        /// </summary>
        private void FrmEinstellungen_Tapped(object sender, EventArgs e)
        {
            counter++;
            if (counter == 5)
            {
                counter = 0;
                var a = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
                {


                    // Pushed as a modal page on the application's main page navigation rather than
                    // on this page's own navigation.
                    var ret = Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new FormularPromoGrafik());
                    await ret;
                });
            }
        }
    }
}
