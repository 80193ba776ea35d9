/*
 * Exports a project and hands the resulting file to one of several delivery routes. The user picks
 * both through two nested selection dialogs. The public entry opens the project and shows a route
 * dialog; most routes then open a format dialog. Commands on the dialog items write the chosen
 * exporter into a local shared by all of them and close their dialog. After the route dialog is
 * confirmed, the exporter writes a file into the app cache directory. A route-specific helper then
 * sends that file: by QR-code-keyed upload with an optional direct Wi-Fi RPC attempt, to PRIRILOR,
 * into a QR-keyed slot for a PC program, or through the system share sheet. The second public
 * extension skips the dialogs and uploads an XML export under a QR text the caller already has.
 */
using DevExpress.XamarinForms.Editors;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Klassen;
using IXRITRA.Funktionen.QrCodeAustausch;
using IXRITRA.Funktionen.WebApi.BlobStorage;
using IXRITRA.Logging;
using IXRITRA.XF;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.Funktionen;
using IXRITRA.XF.Klassen.QrCode;
using IXRITRA.XF.UserDialogs;
using JallaTia.Data.Datenhaltung.JsonDB;
using JallaTia.Data.Datenrücktransport;
using JallaTia.Data.Fremdprogramm;
using Microsoft.VisualStudio.Threading;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;

namespace NorbeTiaLT
{
    /// <summary>
    /// Extension methods on Projekt plus private delivery helpers; no state is kept between calls.
    /// </summary>
    public static class ExtensionProjekt
    {
        /// <summary>
        /// Interactive export. Errors from opening, exporting or delivering are caught here, logged
        /// to the project log and shown to the user, so the returned task does not fault for them.
        /// </summary>
        public static async Task ExportBenutzerabfrageAsync(this Projekt Projekt)
        {
            ILogger log = Log.ForContext<Projekt>();
            log.TraceStart();

            try
            {
                log.Information("Öffne Projekt");
                await Projekt.OpenAsync();
                // Shared by every item command below; whichever command runs last decides which
                // exporter is used. It stays null if the format dialog is left without a choice,
                // and then nothing is exported.
                NorbeTia.Datenbank.Datenaustausch.IFileExport Exporter = null;

                // Declared before the item lists so the command lambdas can capture them. Both are
                // assigned further down, before any dialog is shown, so the lambdas see the real
                // dialogs when they run.
                FormularUniversalAuswahl DateiTypAuswahl = null;
                FormularUniversalAuswahl ExportArtAuswahl = null;

                // Each format item builds its exporter for this project and confirms the format
                // dialog.
                ObservableCollection<UniversalAuswahlItem> DateiTyp = new ObservableCollection<UniversalAuswahlItem>();
                DateiTyp.Add(new UniversalAuswahlItem("NorbeTia Projekt (.XML)")
                {
                    Command = new Command(() =>
                    {
                        Exporter = new NorbeTia.Datenbank.Datenaustausch.GM_ProjektXMLExporter(Projekt, Projektmanager.Instanz.GetGeoidDatenbank());
                        DateiTypAuswahl.DialogResult = true;
                    })
                });

                DateiTyp.Add(new UniversalAuswahlItem("NorbeTiaLT Projekt (.DB2)")
                {
                    Command = new Command(() =>
                    {
                        Exporter = new NorbeTia.Datenbank.Datenaustausch.DB2.NorbeTiaDB2Exporter(Projekt);
                        DateiTypAuswahl.DialogResult = true;
                    })
                });

                DateiTyp.Add(new UniversalAuswahlItem("CSV-Export (.CSV)")
                {
                    Command = new Command(() =>
                    {
                        Exporter = new NorbeTia.Datenbank.Datenaustausch.CSV.StandardCSVExport(Projekt);
                        DateiTypAuswahl.DialogResult = true;
                    })
                });

                DateiTyp.Add(new UniversalAuswahlItem("GEOgraf (.PKT)")
                {
                    Command = new Command(() =>
                    {
                        Exporter = new NorbeTia.Datenbank.Datenaustausch.GEOgraf.PKTExport(Projekt);
                        DateiTypAuswahl.DialogResult = true;
                    })
                });

                DateiTyp.Add(new UniversalAuswahlItem("DXF (.DXF)")
                {
                    Command = new Command(() =>
                    {
                        Exporter = new NorbeTia.Datenbank.Datenaustausch.DXF.DXFExport(Projekt);
                        DateiTypAuswahl.DialogResult = true;
                    })
                });

                DateiTyp.Add(new UniversalAuswahlItem("Agisoft Metashape (.CSV)")
                {
                    Command = new Command(() =>
                    {
                        Exporter = new NorbeTia.Datenbank.Datenaustausch.CSV.AgisoftMetashapeCSVExport(Projekt);
                        DateiTypAuswahl.DialogResult = true;
                    })
                });

                // Built here but not shown directly; the route commands open it as a nested
                // dialog.
                DateiTypAuswahl = new FormularUniversalAuswahl(
                    "Dateityp",
                    "Wählen Sie das Format, welches Sie exportieren möchten.",
                    new List<UniversalOptionItem>(),
                    "Header_UniversalAuswahl",
                    DateiTyp
                    );

                ObservableCollection<UniversalAuswahlItem> ExportArt = new ObservableCollection<UniversalAuswahlItem>();

                // This route sets the XML exporter itself and closes the route dialog without
                // asking for a format.
                ExportArt.Add(new UniversalAuswahlItem("Export nach PELNOMEX", eExportart.PELNOMEX)
                {
                    Command = new Command(() =>
                    {
                        log.Information("Export nach PELNOMEX");
                        Exporter = new NorbeTia.Datenbank.Datenaustausch.GM_ProjektXMLExporter(Projekt, Projektmanager.Instanz.GetGeoidDatenbank());
                        ExportArtAuswahl.DialogResult = true;
                    })
                });

                // PRIRILOR is offered only when the project has a non-blank
                // GTG_Fremdprogramm_Command parameter, the same value ExportNachPririlorAsync
                // later parses as JSON.
                NorbeTia.Datenbank.Projekt.Parameter georgparameter = await Projekt.Parameter.GetParameterAsync("GTG_Fremdprogramm_Command", null);
                if (georgparameter != null && !string.IsNullOrWhiteSpace(georgparameter.Value))
                {
                    ExportArt.Add(new UniversalAuswahlItem("Export nach PRIRILOR", eExportart.PRIRILOR)
                    {
                        Command = new Command(() =>
                       {
                           // A Command delegate is synchronous, so the nested format dialog is
                           // awaited inside a task started on the shared JoinableTaskFactory. The
                           // route dialog is confirmed once the format dialog closes, whether or
                           // not a format was picked; the null check on Exporter covers the case
                           // with no format.
                           _ = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
                             {
                                 log.Information("Zeige Fenster 'Export nach PRIRILOR'");
                                 await DateiTypAuswahl.ShowDialogAsync();
                                 ExportArtAuswahl.DialogResult = true;
                             });
                       })
                    });
                }

                ExportArt.Add(new UniversalAuswahlItem("Export nach PC-Programm", eExportart.DatenaustauschPcProgramm)
                {
                    Command = new Command(() =>
                   {
                       _ = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
                       {
                           log.Information("Export PC-Programm");
                           await DateiTypAuswahl.ShowDialogAsync();
                           ExportArtAuswahl.DialogResult = true;
                       });
                   })
                });

                ExportArt.Add(new UniversalAuswahlItem("Export als Datei-Freigabe", eExportart.DateiFreigabe)
                {
                    Command = new Command(() =>
                   {
                       _ = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
                         {
                             log.Information("Export Datei-Freigabe");
                             await DateiTypAuswahl.ShowDialogAsync();
                             ExportArtAuswahl.DialogResult = true;
                         });
                   })
                });

                // The route dialog whose result starts the export; its selected item's enum value
                // is read after it closes.
                ExportArtAuswahl = new FormularUniversalAuswahl(
                    "Export " + Projekt.Bezeichnung,
                    "Wie möchten Sie das Projekt exportieren?",
                    new List<UniversalOptionItem>(),
                    "Header_UniversalAuswahl",
                    ExportArt,
                    false
                    );
                
                // This is only a warning: on mobile data or with no network the export still
                // continues after the alert.
                if (Netzwerk.getNetzwerkStatus() != Netzwerk.eNetzwerkStatus.WLAN)
                {
                    await App.Instance.MainPage.DisplayAlert(Klassen.Konstanten.Texte.AlertTitle_Achtung, Klassen.Konstanten.Texte.AlertWlanIstAus, Klassen.Konstanten.Texte.AllgemeinOK);
                }
                log.Verbose("ExportArtAuswahl.ShowDialogAsync()");
                if (await ExportArtAuswahl.ShowDialogAsync())
                {
                    // Null when the user confirmed a route but left the format dialog without
                    // choosing.
                    if (Exporter != null)
                    {
                        using (frmProgress frmp = new frmProgress())
                        {
                            frmp.Titel = Klassen.Konstanten.Texte.AllgemeinExportWirdVorbereitet;
                            // The file goes into the cache directory as "GMLT " + project name +
                            // lower-cased extension; for a project "Halle" and an extension ".XML"
                            // this gives "GMLT Halle.xml". A repeated export of the same project
                            // and format reuses that path.
                            string file = Path.Combine(FileSystem.CacheDirectory, "GMLT " + Projekt.Bezeichnung + Exporter.FileExtension.ToLower());
                            // The file is written before the route is looked at, so every route
                            // receives a finished file.
                            await Exporter.ExportAsync(file, Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_LST);

                            // The enum value stored on the chosen route item selects the delivery
                            // helper.
                            switch (ExportArtAuswahl._itemAusgewählt.Value)
                            {
                                case eExportart.PELNOMEX:
                                    // The first argument is the project's logger rather than the
                                    // project, so this binds to the private overload that scans a
                                    // QR code, not to the public extension.
                                    await ExportGEOQrCodeAsync(Projekt.Log, file);
                                    break;
                                case eExportart.PRIRILOR:
                                    await ExportNachPririlorAsync(Projekt, file);
                                    break;
                                case eExportart.DatenaustauschPcProgramm:
                                    await ExportDatenaustauschPcProgramm(file);
                                    break;
                                case eExportart.DateiFreigabe:
                                    await ExportTeilenAsync(Projekt.Bezeichnung, file);
                                    frmp.Dispose();
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Projekt.Log.Error(ex);
                await App.Instance.MainPage.DisplayAlert("Fehler", ex.ToString(), Einstellungen.Konstanten.OK);
            }
        }

        /// <summary>
        /// Tags each route item so the chosen delivery can be read back after the route dialog has
        /// closed.
        /// </summary>
        private enum eExportart
        {
            PELNOMEX,
            PRIRILOR,
            DatenaustauschPcProgramm,
            DateiFreigabe
        }

        /// <summary>
        /// Non-interactive variant: it always exports XML and uploads it under the QR text the
        /// caller passes, with no scan and no direct RPC attempt.
        /// </summary>
        public static async Task ExportGEOQrCodeAsync(this Projekt Projekt, string QrText)
        {
            Projekt.Log.TraceStart();
            try
            {

                Projekt.Log.Information("Bereite GM_ProjektXMLExporter vor");
                NorbeTia.Datenbank.Datenaustausch.GM_ProjektXMLExporter Exporter = new NorbeTia.Datenbank.Datenaustausch.GM_ProjektXMLExporter(Projekt, Projektmanager.Instanz.GetGeoidDatenbank());
                // Same cache path scheme as the interactive export, so both write to the same file
                // for the same project.
                string file = Path.Combine(FileSystem.CacheDirectory, "GMLT " + Projekt.Bezeichnung + Exporter.FileExtension.ToLower());

                Projekt.Log.Information("Exportiere Projekt-Datenbank in Datei");
                Projekt.Log.Debug("Datei: " + file);
                await Exporter.ExportAsync(file, Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_LST);

                // Export erfolgreich
                using (frmProgress frmp = new frmProgress())
                {
                    Projekt.Log.Information("Exportdatei wird übertragen");
                    frmp.Titel = Klassen.Konstanten.Texte.AllgemeinBitteWartenDatenWerdenÜbertragen;

                    // Uses the same GMLTP argument as the web fallback in the scanning overload;
                    // the caller's text takes the place of a scanned code.
                    using (QrCodeAustausch<byte[]> Uploader = new QrCodeAustausch<byte[]>("GMLTP", QrText))
                    {
                        frmp.SetBlobStorage(Klassen.Konstanten.Texte.AllgemeinBitteWartenDatenWerdenÜbertragen);
                        // The whole export file is read into memory and sent as one byte array.
                        await Uploader.UploadAsync(File.ReadAllBytes(file));
                    }
                    AudioManager.Beep();
                    frmp.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures are written to the event log and shown; the trace stop below still runs
                // afterwards.
                ex.Ereignislog();
                await ex.DisplayAlertAsync();
            }

            Projekt.Log.TraceStop("ExportGEOQrCodeAsync");
        }

        /// <summary>
        /// Scans a QR code and delivers the export file. It first tries a direct Wi-Fi RPC transfer
        /// when the code carries an RPC segment; if that does not succeed, it falls back to a web
        /// upload keyed by the scanned text.
        /// </summary>
        private static async Task ExportGEOQrCodeAsync(ILogger Log, string ExportDatei)
        {
            Log.TraceStart();

            Log.Information("Starte Qr Scanner");
            // A cancelled scan or blank text skips everything below: no progress form, no transfer
            // and no beep.
            Result scanner = await QrCodeScanner.Scan(Klassen.Konstanten.Texte.Geo8QrCodeScannen);

            if (scanner != null && !string.IsNullOrWhiteSpace(scanner.Text))
            {
                Log.Debug("QrCode Result: " + scanner.Text);

                using (frmProgress frmp = new frmProgress())
                {
                    // vorbereitungen für die RPC Verbindung
                    frmp.Titel = Klassen.Konstanten.Texte.AllgemeinBitteWartenDatenWerdenÜbertragen;
                    bool RpcErfolgreich = false;
                    // For "X;Y;RPC=Z" the split yields three parts and the last is "RPC=Z". Text
                    // without a semicolon yields one part, the whole text, so Last() always has an
                    // element.
                    string[] spl = scanner.Text.Split(";");

                    // The direct route is tried only when the last part starts with RPC= and Wi-Fi
                    // is enabled; in every other case RpcErfolgreich stays false and the web
                    // upload runs.
                    if (spl.Last().StartsWith("RPC="))
                    {
                        // RPC Adressen erkennung (PELNOMEX WLAN-Netz)
                        Log.Information("RPC Verbinduingszeichenfolge erkannt.");
                        Log.Information("Überprüfe Verbundene SSID");
                        Log.Debug($"IsWifiEnabled {Netzwerk.WIFI.IsWifiEnabled}");

                        // Prüfen ob WLAN überhaupt eingeschaltet ist
                        if (Netzwerk.WIFI.IsWifiEnabled)
                        {
                            try
                            {
                                frmp.Show();

                                frmp.Titel = "Erstelle WLAN Verbindung, bitte warten...";

                                // Console Host verbinden & Projekt übertragen
                                Log.Information("Versuche mit RPC Server (PELNOMEX) zu verbinden");
                                // The entire last part, including the RPC= prefix, is handed to
                                // the connection.
                                using (NorbeTiaLT.Klassen.NorbeTiaLiteNachGeo8Verbindung g8 = new NorbeTiaLT.Klassen.NorbeTiaLiteNachGeo8Verbindung(spl.LastOrDefault()))
                                {
                                    if (await g8.ConnectAsync())
                                    {
                                        // Projekt übertragen
                                        frmp.Titel = "Übetrage Projekt... (WIFI)";
                                        Log.Information("SendProjektAsync");
                                        // A false result from sending leaves RpcErfolgreich false,
                                        // so the file is then uploaded over the web route instead.
                                        if (await g8.SendProjektAsync(File.ReadAllBytes(ExportDatei)))
                                        {
                                            // PELNOMEX Daten laden und importieren
                                            frmp.Titel = "Lade PELNOMEX-Konfigurationen... (WIFI)";

                                            Log.Information("g8.EinstellungenNachladenUndImportierenAsync");
                                            await g8.EinstellungenNachladenUndImportierenAsync();
                                            await g8.CloseAsync();
                                            // Set only after sending, the settings import and
                                            // closing have all finished, so a failure in any of
                                            // them leads to the web fallback.
                                            RpcErfolgreich = true;
                                        }
                                    }
                                    else
                                    {
                                        // Verbindung konnte nicht hergestellt werden
                                        Log.Information("Verbindung konnte nicht hergestellt werden.");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions in the direct path are logged and swallowed so that
                                // the web upload can still deliver the file.
                                Log.Error(ex, "");
                                RpcErfolgreich = false;
                            }
                        }
                    }

                    if (!RpcErfolgreich)
                    {
                        // The fallback key is the full scanned text, not just the RPC part.
                        using (QrCodeAustausch<byte[]> Uploader = new QrCodeAustausch<byte[]>("GMLTP", scanner.Text))
                        {
                            frmp.SetBlobStorage(Klassen.Konstanten.Texte.AllgemeinBitteWartenDatenWerdenÜbertragen + " (WEB)");
                            await Uploader.UploadAsync(File.ReadAllBytes(ExportDatei));
                        }
                    }
                    // The beep sounds after either delivery path.
                    AudioManager.Beep();

                    Log.TraceStop("ExportGEOQrCodeAsync");
                }
            }
        }


        /// <summary>
        /// Reads the PRIRILOR connection data stored in the project and checks authentication
        /// against it. It shows an alert when the check fails, and shows a different alert when
        /// anything else throws.
        /// </summary>
        private static async Task ExportNachPririlorAsync(Projekt Projekt, string ExportDatei)
        {
            try
            {
                Projekt.Log.TraceStart();
                NorbeTia.Datenbank.Projekt.Parameter p = await Projekt.Parameter.GetParameterAsync("GTG_Fremdprogramm_Command", null);

                if (p != null && !string.IsNullOrWhiteSpace(p.Value))
                {
                    byte[] b = Encoding.UTF8.GetBytes(p.Value);
                    // The parameter holds JSON text; it is turned into UTF-8 bytes because the
                    // deserializer takes a byte array by ref. A null result ends the method
                    // quietly apart from the trace stop.
                    GTG_Fremdprogramm_Command gfc = JsonDatenSpeicherung.FromByte<GTG_Fremdprogramm_Command>(ref b);
                    if (gfc != null)
                    {
                        // One token source is shared by the progress form and the authentication
                        // check.
                        using (CancellationTokenSource tcs = new CancellationTokenSource())
                        {
                            // Ladeformular anzeigen
                            using (frmProgress frmp = new frmProgress(tcs))
                            {
                                frmp.Show("verbinde mit PRIRILOR");
                                // Verbindung zu PRIRILOR aufbauen
                                using (PRIRILOR_Connect rs = new PRIRILOR_Connect(gfc.PririlorBaseAdress, Netzwerk.GetIgnoreSSLClientHandler))
                                {
                                    rs.SetUserToken(gfc.UserToken);

                                    bool IstAuthentifiziertAsync = false;
                                    try
                                    {
                                        // Exceptions from the check are logged here and leave the
                                        // flag false, so the user sees the connection alert rather
                                        // than the outer transfer alert.
                                        IstAuthentifiziertAsync = await rs.IstAuthentifiziertAsync(tcs);
                                    }
                                    catch (Exception ex)
                                    {
                                        Projekt.Log.Error(ex, "RS" + "->" + "IstAuthentifiziertAsync");
                                    }

                                    if (IstAuthentifiziertAsync == true)
                                    {
                                        frmp.Show("übertrage Export-Datei");
                                    }
                                    else
                                    {
                                        await Shell.Current.CurrentPage.DisplayAlert("Fehler", "Es konnte keine Verbindung zu PRIRILOR aufgebaut werden.", "OK");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the authentication check, such as reading or
                // parsing the parameter or building the connection.
                Projekt.Log.Error(ex, "Export nach PRIRILOR");
                await Shell.Current.CurrentPage.DisplayAlert("Fehler", "Ihre Export-Datei konnte nicht übertragen werden", "OK");
            }

            Projekt.Log.TraceStop("ExportNachPririlorAsync");
        }

        /// <summary>
        /// Uploads the export file into a slot keyed by a scanned QR code, for a PC program to pick
        /// up. A cancelled or blank scan does nothing.
        /// </summary>
        private static async Task ExportDatenaustauschPcProgramm(string ExportDatei)
        {
            Result scanner = await QrCodeScanner.Scan(Klassen.Konstanten.Texte.QrCodeScannen);

            if (scanner != null && !string.IsNullOrWhiteSpace(scanner.Text))
            {
                using (frmProgress frmp = new frmProgress())
                {
                    frmp.Titel = Klassen.Konstanten.Texte.AllgemeinBitteWartenDatenWerdenÜbertragen;
                    using (QrCodeAustausch<Tuple<string, byte[]>> Uploader = new QrCodeAustausch<Tuple<string, byte[]>>("GMLTDA", scanner.Text))
                    {
                        // A file already waiting in the slot blocks a new upload: the user is
                        // told, and the current file is not sent.
                        if (await Uploader.ExistsAsync())
                            await UserDialogs.Instance.AlertAsync(Klassen.Konstanten.Texte.EsLiegtNochEineDateiAufDemServer, null);
                        else
                        {
                            // The file name travels with the bytes. Only an invalid access code is
                            // reported; any other result passes without a message.
                            eSaveUploadResult er = await Uploader.SaveUploadAsync(new Tuple<string, byte[]>(Path.GetFileName(ExportDatei), File.ReadAllBytes(ExportDatei)));

                            if (er == eSaveUploadResult.AccessCodeInvalid)
                                await UserDialogs.Instance.AlertAsync(Klassen.Konstanten.Texte.FalscherQrCode, string.Empty, Klassen.Konstanten.Texte.AllgemeinOK);
                        }
                    }
                    // Beeps in both branches, including when the upload was blocked by an existing
                    // file.
                    AudioManager.Beep();
                }
            }
        }

        /// <summary>
        /// Hands the finished file to the platform share sheet, titled with the project name; where
        /// it goes from there is up to the user.
        /// </summary>
        private static async Task ExportTeilenAsync(string ProjektBezeichnung, string ExportDatei)
        {
            await Share.RequestAsync(new ShareFileRequest("NorbeTia LT Export " + ProjektBezeichnung, new ShareFile(ExportDatei)));
        }
    }
}
