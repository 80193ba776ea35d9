/*
 * Sets up, loads, exports and imports the app's settings: a LiteDB settings database held in the
 * static CnKonfig, the Globalparameter and LokaleEinstellungen built on it, and SVG symbol
 * graphics kept in its file storage under "/Symbole/". LadenAsync is the entry point; it first
 * seeds an empty parameter directory from an embedded default ZIP, optionally restoring the newest
 * local "Parameter" backup, then opens the database, loads Globalparameter and fills the shared
 * Konstanten.SymbolcodeGrafiken dictionary. Export goes through GetEinstellungenAlsZIPAsync, which
 * DoBackupAsync uses. Import either swaps the whole database file and reruns LadenAsync, replaces
 * input-help tables and symbols from a parameter ZIP, or merges an unpacked ZIP into
 * Globalparameter. Several of these methods dereference CnKonfig or Globalparameter unchecked, so
 * LadenAsync has to have run first.
 */
using NorbeTia.Datenbank;

using NorbeTiaLT.Einstellungen.Eingabehilfen;
using NorbeTiaLT.Einstellungen.Eingabehilfen.Models;
using NorbeTiaLT.KartenZeichnen.Objekte;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.SicherungUndWiederherstellung;

using IXRITRA.Funktionen;
using IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb.FileStorage;
using IXRITRA.Logging;
using IXRITRA.XF;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.UserDialogs;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using static IXRITRA.Logging.SerilogExtension;

namespace NorbeTiaLT.Einstellungen;

public class Programmeinstellungen
{
    /// <summary>
    /// Guards LadeSymboleAsync: once a load has finished without an outer exception, non-forced
    /// calls return at once. It is set only at the end of a successful load and never reset in this
    /// class.
    /// </summary>
    private bool SymboleGeladen = false;

    /// <summary>
    /// Static, so every instance shares one open settings database. LadenAsync opens it only while
    /// it is null, and UpdateNorbeTiaLiteEinstellungsDatenbankAsync sets it back to null to force
    /// the replaced file to be reopened.
    /// </summary>
    public static NorbeTiaEinstellungenLiteDB CnKonfig { get; set; }
    public Globalparameter Globalparameter { get; set; }
    public LokaleEinstellungen LokaleEinstellungen { get; set; }

    private Serilog.ILogger log = App.Log.ForContext<Programmeinstellungen>();

    /// <summary>
    /// The order matters. Seeding the defaults comes before opening the database, because that step
    /// may unpack the database file into Pfad. Globalparameter has to be loaded before
    /// LadeSymboleAsync, which reads Globalparameter.Pfad. The symbol load is not forced, so
    /// calling this again on the same instance keeps the symbols already loaded.
    /// </summary>
    public async Task LadenAsync(string Pfad)
    {
        log.Information("Starte LadenAsync {Pfad}", Pfad);
        await StandardKonfigSchreibenAsync(Pfad);
        await CheckDbDefaultsKlasse.Update_LokaleEinstellungen_To_liteDBAsync();

        // An already open database is reused, so the Pfad argument only affects the database on
        // the first call or after CnKonfig was cleared.
        if (CnKonfig == null)
        {
            CnKonfig = new NorbeTiaEinstellungenLiteDB(Path.Combine(Pfad, "NorbeTiaEinstellungen.liteDb"));
        }

        IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb.GsLiteSchlüsselWertSpeicher testspeicher = new IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb.GsLiteSchlüsselWertSpeicher(CnKonfig, "Eingabehilfen");
        Eingabehilfe_Bemerkung[] tt = testspeicher.db.GetCollection<Eingabehilfe_Bemerkung>("Eingabehilfe_Bemerkung").FindAll().ToArray();
        // LokaleEinstellungen is built on the same shared connection, so it sees the same data as
        // CnKonfig.
        LokaleEinstellungen = new LokaleEinstellungen(CnKonfig);

        Globalparameter = new Globalparameter();
        await Globalparameter.LadenAsync(Pfad);

        await LadeSymboleAsync(false);

        log.TraceStop("LadenAsync");
    }



    /// <summary>
    /// Does work only when Pfad is non-blank and neither NorbeTia.ini nor
    /// NorbeTiaEinstellungen.liteDb exists there, that is, on a first start. It writes the embedded
    /// default ZIP if no NorbeTiaLITE_Parameter.zip is present, unpacks it, resets defaults, and
    /// then offers to restore the newest local "Parameter" backup over the unpacked files. Every
    /// exception is logged and swallowed, so LadenAsync goes on and opens whatever database is then
    /// in Pfad.
    /// </summary>
    private async Task StandardKonfigSchreibenAsync(string Pfad)
    {
        try
        {
            log.TraceStart(nameof(StandardKonfigSchreibenAsync));

            // A blank path skips all seeding; LadenAsync still goes on to open the database under
            // that path.
            if (string.IsNullOrWhiteSpace(Pfad))
            {
                return;
            }

            string NorbeTiaLITE_ParameterZIP = Path.Combine(Pfad, "NorbeTiaLITE_Parameter.zip");
            bool IniExist = File.Exists(Path.Combine(Pfad, "NorbeTia.ini"));
            // An existing NorbeTia.ini or settings database means setup has already happened;
            // returning here leaves existing settings untouched.
            if (IniExist)
            {
                return;
            }

            bool NorbeTiaLiteDBExist = File.Exists(Path.Combine(Pfad, "NorbeTiaEinstellungen.liteDb"));
            if (NorbeTiaLiteDBExist)
            {
                return;
            }

            // Startbedingunge: ist KEINE Ini-Datei vorhanden.
            // Vorgehensweise: Kopiert die NorbeTia Standardparameter in das Parameterverzeichnis.
            if (Directory.Exists(Pfad) == false || NorbeTiaLiteDBExist == false)
            {
                // A ZIP already lying in Pfad is used as it is; the embedded resource is copied
                // only when it is missing. If the resource comes back null, nothing is written and
                // the unpack block below is skipped.
                if (File.Exists(NorbeTiaLITE_ParameterZIP) == false)
                {
                    Logger.Debug("Parameter-Datei:" + Pfad + " nicht vorhanden.");
                    Logger.Information("kopiere NorbeTia Standard Parameter");

                    string resourceID = "NorbeTiaLT.Parameter.NorbeTiaLITE_Parameter.zip";
                    byte[] resourceData = await App.GetEmbeddedRessourceAsync(resourceID);
                    byte[] dataParameterZipEntry = resourceData;
                    if (dataParameterZipEntry != null)
                    {
                        await Task.Run(() => File.WriteAllBytes(NorbeTiaLITE_ParameterZIP, dataParameterZipEntry));
                    }
                }
            }
            // Checked again because the embedded copy above may not have been written.
            if (File.Exists(NorbeTiaLITE_ParameterZIP))
            {
                //Datei entpacken
                using frmProgress frmp = new frmProgress { Titel = "Bitte warten, NorbeTia wird eingerichtet..." };

                log.Information("Im Parameter Verzeichnis ist eine NorbeTiaLITE ZIP Datei gefunden. " + NorbeTiaLITE_ParameterZIP);
                log.Information("ZIP Datei wird entpackt");
                // The ZIP is read into memory and deleted before unpacking, so it is not unpacked
                // again on a later start. If unpacking fails, the file is already gone and the
                // exception reaches the outer catch. The work runs on a pool thread through
                // Task.Run.
                await Task.Run(async () =>
                {
                    byte[] data = File.ReadAllBytes(NorbeTiaLITE_ParameterZIP);
                    File.Delete(NorbeTiaLITE_ParameterZIP);
                    await Klassen.Funktionen.ZIPDateiEntpackenAsync(data, Pfad);
                    await CheckDbDefaultsKlasse.StandardKonfigResetAsync();
                }
                );

                // The restore has its own try, so a failed backup lookup or write is only logged,
                // and the freshly unpacked defaults stay in place.
                try
                {
                    Logger.Information("Suche Parameter Sicherungerungs-Datei");
                    byte[] BlobData = null;

                    if (BlobData == null)
                    {
                        // The backup table is read only when the all-files access check succeeds;
                        // otherwise no restore is offered.
                        if (await new CheckAllFilesBerechtigung().CheckAllFilesAccessAsync())
                        {
                            // Picks the backup with the latest Datum. A missing entry or one with
                            // size 0 is ignored, which means no dialog is shown.
                            Sicherungsdatensatz Info = (await Sicherung.Instance.GetDateiTabelleAsync("Parameter")).OrderByDescending(x => x.Datum).FirstOrDefault();
                            if (Info != null && Info.Größe > 0)
                            {
                                Logger.Information($"Lokale-Sicherung vom {Info.Datum} gefunden");
                                bool erg = await Shell.Current.CurrentPage.DisplayAlert("Lokale Datensicherung gefunden", "Möchten Sie Ihre Datensicherung vom " + Info.Datum.ToString("dd.MM.yyyy HH:mm") + " wiederherstellen?", "Ja, Sicherung wiederherstellen", Konstanten.NEIN);
                                if (erg)
                                {
                                    Logger.Debug("Benutzer-Auswahl->Datensicherung wiederherstellen");
                                    BlobData = await Info.Laden();
                                }
                                else
                                {
                                    // On a decline the progress form is closed here. On accept it
                                    // stays open until the using block disposes it after the
                                    // restore.
                                    frmp.Close();
                                    Logger.Debug("Benutzer-Auswahl->Keine Datensicherung wiederherstellen");
                                }
                            }
                        }
                    }

                    // Each backup entry is written over the unpacked defaults, so files from the
                    // backup take precedence and default files the backup lacks remain.
                    if (BlobData != null && BlobData.Length > 0)
                    {
                        using (MemoryStream ms = new MemoryStream(BlobData))
                        {
                            using (ZipArchive z = new ZipArchive(ms, ZipArchiveMode.Read))
                            {
                                foreach (ZipArchiveEntry Entry in z.Entries)
                                {
                                    // Entry names are combined with Pfad and then checked. For
                                    // example, "../x.liteDb" resolves outside Pfad and is skipped,
                                    // while "NorbeTiaEinstellungen.liteDb" passes.
                                    string Ziel = Path.Combine(Pfad, Entry.FullName);
                                    if (!LiegtImVerzeichnis(Pfad, Ziel))
                                    {
                                        log.Warning("Eintrag {Eintrag} liegt außerhalb des Parameterverzeichnisses und wird übersprungen", Entry.FullName);
                                        continue;
                                    }
                                    using (Stream rd = Entry.Open())
                                    {
                                        Logger.Debug("schreibe Datei " + Entry.FullName);

                                        // Create truncates an existing file, so no trailing bytes
                                        // of a longer old file remain after the copy.
                                        using (FileStream fStreamn = new FileStream(Ziel, FileMode.Create))
                                        {
                                            await rd.CopyToAsync(fStreamn);
                                            await fStreamn.FlushAsync();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }

            }
        }
        catch (Exception ex)
        {
            log.Error(ex);
        }
    }

    /// <summary>
    /// Resolves both paths and checks that the target starts with the base plus exactly one
    /// trailing separator. With base "/data/param", "/data/param/a.db" passes, but
    /// "/data/param2/a.db" fails because "/data/param/" is not its prefix. The base directory
    /// itself also fails. The comparison is ordinal, so it is case-sensitive.
    /// </summary>
    private static bool LiegtImVerzeichnis(string basis, string ziel)
    {
        string basisVoll = Path.GetFullPath(basis).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(ziel).StartsWith(basisVoll, StringComparison.Ordinal);
    }



    /// <summary>
    /// schreibt neue Symbolcode-Grafik in die Datenbank und lädt Grafiken neu
    /// </summary>
    /// <param name="data">SVG-Symbolcodes</param>
    public async Task SymbolCodeSvgGrafikenLadenAsync(Dictionary<string, byte[]> data)
    {
        // A null or empty dictionary changes nothing and triggers no reload.
        if (data != null && data.Any())
        {
            // Each key is used whole as the stored name, for example "A12" becomes
            // "/Symbole/A12.svg". Unlike the folder migration in LadeSymboleAsync, it is not cut
            // at an underscore.
            foreach (KeyValuePair<string, byte[]> svg in data)
            {
                string name = svg.Key;
                // Stored files whose path matches the target case-insensitively are deleted first,
                // so "/Symbole/a12.svg" is replaced by the upload of "A12" rather than kept beside
                // it.
                foreach (GsSQLiteFileInfo file in CnKonfig.FileStorage.GetFiles("/Symbole/"))
                {
                    if (file.FullName.ToLower() == ("/Symbole/" + name + ".svg").ToLower())
                    {
                        CnKonfig.FileStorage.Delete(file.FullName);
                    }
                }

                await CnKonfig.FileStorage.UploadAsync("/Symbole/" + name + ".svg", svg.Value);
            }
            // A forced reload rebuilds SymbolcodeGrafiken even though symbols were loaded before.
            await LadeSymboleAsync(true);
        }
    }
    /// <summary>
    /// schreibt neue Symbolcodes in die Datenbank und lädt Grafiken neu
    /// </summary>
    public async Task SymbolCodeLadenAsync(byte[] data)
    {
        log.TraceStart("SymbolGrafikLaden");

        // The SY data is parsed before the table is emptied, so a parse exception leaves the old
        // codes untouched. That exception is not caught here and reaches the caller.
        List<Eingabehilfe_SY> lstSy = Eingabehilfen.Eingabehilfen.EingabehilfeWertSy(data);

        log.Information("Lösche vorhandene SY Codes (" + this.Globalparameter.Eingabehilfen.SY.Count().ToString() + "Stk.)");
        // DeleteAll followed by Insert replaces the whole SY table; the codes are not merged.
        this.Globalparameter.Eingabehilfen.SY.DeleteAll();
        log.Information("Importiere neue SY Codes (" + lstSy.Count().ToString() + "Stk.)");
        this.Globalparameter.Eingabehilfen.SY.Insert(lstSy);

        await LadeSymboleAsync(true);
    }

    /// <summary>
    /// Removes every stored symbol file and empties the in-memory dictionary. SymboleGeladen is
    /// left unchanged, so afterwards only a forced LadeSymboleAsync refills the dictionary.
    /// </summary>
    public void SymbolGrafikenLeeren()
    {
        foreach (GsSQLiteFileInfo file in CnKonfig.FileStorage.GetFiles("/Symbole/"))
        {
            CnKonfig.FileStorage.Delete(file.FullName);
        }

        Klassen.Konstanten.SymbolcodeGrafiken.Clear();
    }

    /// <summary>
    /// Runs in two phases. First, SVGs in a "Symbole" folder under Globalparameter.Pfad are moved
    /// into file storage and the folder is deleted. Second, SymbolcodeGrafiken is rebuilt from
    /// every ".svg" in storage. Unless forced, it returns immediately once a load has succeeded.
    /// </summary>
    private async Task LadeSymboleAsync(bool Erwzingen = false)
    {
        if (Erwzingen == false)
            if (SymboleGeladen)
                return;

        try
        {
            log.Information("Lade Symbole.");
            //lade die svg Symbole
            string SymbolOrdner = Path.Combine(Globalparameter.Pfad, "Symbole");
            if (Directory.Exists(SymbolOrdner))
            {
                foreach (string svg in Directory.GetFiles(SymbolOrdner, "*.svg"))
                {
                    // The stored name is the part before the first underscore: "A12_rot.svg" is
                    // stored as "/Symbole/A12.svg". If two files share a prefix, the one processed
                    // later replaces the earlier one.
                    string name = Path.GetFileNameWithoutExtension(svg).Split('_').FirstOrDefault();

                    foreach (GsSQLiteFileInfo file in CnKonfig.FileStorage.GetFiles("/Symbole/"))
                    {
                        if (file.FullName.ToLower() == ("/Symbole/" + name + ".svg").ToLower())
                        {
                            CnKonfig.FileStorage.Delete(file.FullName);
                        }
                    }

                    await CnKonfig.FileStorage.UploadAsync("/Symbole/" + name + ".svg", File.ReadAllBytes(svg));
                }
                // The folder is deleted only after every file has been uploaded, so the migration
                // happens once. If an upload throws, the outer catch skips the deletion and
                // SymboleGeladen stays false.
                Directory.Delete(SymbolOrdner, true);
            }


            // A new dictionary is assigned rather than the old one being cleared, so code still
            // holding the previous instance keeps the old contents.
            Klassen.Konstanten.SymbolcodeGrafiken = new Dictionary<string, GrafikSymbol>();

            foreach (GsSQLiteFileInfo file in CnKonfig.FileStorage.GetFiles("/Symbole/"))
            {
                // The extension test is case-insensitive, so ".SVG" files load too.
                if (file.FullName.ToLower().EndsWith(".svg"))
                {
                    string Dateiname = Path.GetFileNameWithoutExtension(file.FullName);
                    string[] SyCode = Dateiname.Split('_');
                    if (SyCode.Length > 0)
                    {
                        // The key is the file name up to the first underscore:
                        // "/Symbole/B7_neu.svg" yields "B7".
                        string Code = SyCode[0];
                        try
                        {
                            // Dictionary.Add throws on a duplicate key. The inner catch logs it
                            // and moves on, so when "A12.svg" and "A12_x.svg" both exist, the
                            // first one enumerated wins. A failed graphic load is skipped the same
                            // way.
                            Klassen.Konstanten.SymbolcodeGrafiken.Add(Code, await GrafikSymbol.StartLoadAsync(file));
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex, "Fehler beim laden des Symbols " + Dateiname + ".");
                        }
                    }
                }
            }

            // This is reached even if single symbols failed, because their errors are caught per
            // file.
            SymboleGeladen = true;
        }
        catch (Exception ex)
        {
            log.Error(ex, "Fehler beim Laden der Symbole.");
        }
    }

    /// <summary>
    /// Packs the settings database file as the single entry "NorbeTiaEinstellungen.liteDb" into an
    /// in-memory ZIP.
    /// </summary>
    public async Task<byte[]> GetEinstellungenAlsZIPAsync()
    {
        log.Information("StartAsync GetEinstellungen");
        log.Information("Schließe Datenbank");
        // The raw file is read directly below, so committing and checkpointing first is what
        // brings pending changes into the bytes that get zipped.
        CnKonfig.Commit();
        CnKonfig.Checkpoint();



        log.Information("Lese Datenbank-Bytes");
        byte[] data = await Task.Run(() => File.ReadAllBytes(CnKonfig.DatabasePath));
        log.Information("Erstelle In Memory Archiv");

        using (MemoryStream ms = new MemoryStream())
        {
            // leaveOpen is true so the MemoryStream survives when the archive is disposed. The ZIP
            // central directory is written only on that disposal, which is why the array is taken
            // after the inner using ends; the length logged inside still lacks it.
            using (ZipArchive z = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                ZipArchiveEntry fileInArchive = z.CreateEntry("NorbeTiaEinstellungen.liteDb");
                using (Stream entryStream = fileInArchive.Open())
                {
                    await entryStream.WriteAsync(data, 0, data.Count());
                    await entryStream.FlushAsync();
                }
                log.Debug($"Archiv Length {ms.Length}");
                await ms.FlushAsync();
            }
            ms.Position = 0;
            return await ms.ToArrayAsync();
        }
    }

    /// <summary>
    /// Sichert die Daten auf ein Sicherungsverzeichnis (lokal/extern)
    /// </summary>
    public async Task<bool> DoBackupAsync()
    {
        try
        {
            log.Information("DoBackupAsync");
            if (Sicherung.Instance == null)
            {
                log.Warning("SicherungUndWiederherstellung.Sicherung.Instance IS NULL");
                return false;
            }
            if (Sicherung.Instance.CheckUnterstützungDatensicherung())
            {
                if (CnKonfig != null)
                {
                    if (CnKonfig.IsDirty)
                    {
                        byte[] data = await GetEinstellungenAlsZIPAsync();
                        log.Information($"Datei Größe '{data.Length}' bytes");
                        await Sicherung.Instance.AddSicherung("Parameter", data, true);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            log.Error(ex);
        }
        return true;
    }

    /// <summary>
    /// Aktualisiert alle Parameter aus der Sqlite-Datenbank
    /// </summary>
    /// <param name="b"></param>
    public async Task UpdateNorbeTiaLiteEinstellungsDatenbankAsync(byte[] b)
    {
        try
        {
            log.Information("StartAsync UpdateParameterSqliteAsync");
            log.Debug("Überprüfe IstSqliteDb()");
            if (Dateiformat.IstLiteDB(ref b))
            {
                log.Information("Überprüfung positiv abgeschlossen");
                log.Information("Schließe vorhandene Datebank");
                // The path is taken before CnKonfig is cleared, because it is needed for both the
                // write and the reload.
                string Pfad = CnKonfig.DatabasePath;

                // The database is closed first so its file can be overwritten, and cleared, so
                // that LadenAsync opens the new file.
                CnKonfig.Close();
                CnKonfig = null;
                log.Debug($"Schreibe Byte[{b.Length}] {Pfad.Length}");
                File.WriteAllBytes(Pfad, b);
                log.Information("Lade Konfigurations-Verzeichnis erneut " + Path.GetDirectoryName(Pfad));
                // Because the database file now exists, the seeding step in LadenAsync returns
                // early, and LadenAsync reopens CnKonfig on the new file and reloads
                // Globalparameter.
                await LadenAsync(Path.GetDirectoryName(Pfad));
                log.Information("End UpdateParameterZIPAsync");
            }
            else
            {
                log.Information("Überprüfung negativ abgeschlossen; Parameter wird nicht verwendet");
            }
        }
        catch (Exception ex)
        {
            log.Error(ex, "UpdateParameterZIPAsync");
            await Shell.Current.DisplayAlert("Fehler", ex.ToString(), Konstanten.OK);
        }
    }

    /// <summary>
    /// Opens the options editor on the given options, or on new defaults when none are passed, and
    /// returns the editor's Value once the dialog has finished.
    /// </summary>
    public async Task<ParameterVerschmelzenOptionen> ParameterVerschmelzenOptionenAbfragenAsync(GsStandardContentPage page, ParameterVerschmelzenOptionen voreinstellung = null)
    {
        if (voreinstellung == null) voreinstellung = new ParameterVerschmelzenOptionen();
        NorbeTiaLT.Formular.frmUniversalEditor<ParameterVerschmelzenOptionen> universalEditor = new NorbeTiaLT.Formular.frmUniversalEditor<ParameterVerschmelzenOptionen>("Importoptionen", voreinstellung, null, "Header_UniversalAuswahl", false);
        await universalEditor.ShowDialogAsync();
        return universalEditor.Value;
    }

    /// <summary>
    /// Aktualisiert alle Parameter aus der ZIP Datei
    /// </summary>
    /// <param name="b"></param>
    public async Task ImportNorbeTia2TabletParameterAsync(byte[] b, bool BenutzerFragen)
    {
        log.TraceStart(nameof(ImportNorbeTia2TabletParameterAsync));
        using (MemoryStream ms = new MemoryStream(b))
        {
            // Entry names without the UTF-8 flag are decoded as UTF-8 too, so that names such as
            // "Meßstapel.xml" below are found.
            using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Read, false, System.Text.Encoding.UTF8))
            {
                log.Information("Suche SY.XML Datei");
                ZipArchiveEntry DateiABMXML = zip.GetEntry("Eingabehilfen/ABM.xml");
                ZipArchiveEntry DateiBemerkungenXML = zip.GetEntry("Eingabehilfen/Bemerkungen.xml");
                ZipArchiveEntry DateiDESXML = zip.GetEntry("Eingabehilfen/DES.xml");
                ZipArchiveEntry DateiGSTXML = zip.GetEntry("Eingabehilfen/GST.xml");
                ZipArchiveEntry DateiHstXML = zip.GetEntry("Eingabehilfen/HST.xml");
                ZipArchiveEntry DateiKSTXML = zip.GetEntry("Eingabehilfen/KST.xml");
                ZipArchiveEntry DateiLSTXML = zip.GetEntry("Eingabehilfen/LST.xml");
                ZipArchiveEntry DateiMeßstapelXML = zip.GetEntry("Eingabehilfen/Meßstapel.xml");
                ZipArchiveEntry DateiRHXML = zip.GetEntry("Eingabehilfen/RH.xml");
                ZipArchiveEntry DateiSyXml = zip.GetEntry("Eingabehilfen/SY.xml");

                // The lists start empty, but they are used only for entries that exist, so an
                // absent file never empties its table.
                List<EingabehilfeWertBezeichnung> lstABM = new List<EingabehilfeWertBezeichnung>();
                List<Eingabehilfe_Bemerkung> lstBem = new List<Eingabehilfe_Bemerkung>();
                List<EingabehilfeWertBezeichnung> lstDES = new List<EingabehilfeWertBezeichnung>();
                List<EingabehilfeWertBezeichnung> lstGST = new List<EingabehilfeWertBezeichnung>();
                List<Eingabehilfe_HST> lstHST = new List<Eingabehilfe_HST>();
                List<EingabehilfeWertBezeichnung> lstKST = new List<EingabehilfeWertBezeichnung>();
                List<EingabehilfeWertBezeichnung> lstLST = new List<EingabehilfeWertBezeichnung>();
                List<Eingabehilfe_Meßstapel> lstMessstapel = new List<Eingabehilfe_Meßstapel>();
                List<Eingabehilfe_RH_AH> lstRH = new List<Eingabehilfe_RH_AH>();
                List<Eingabehilfe_SY> lstSy = new List<Eingabehilfe_SY>();

                if (DateiABMXML != null)
                {
                    lstABM = Eingabehilfen.Eingabehilfen.EingabehilfeWertBezeichnung(await DateiABMXML.GetByteArrayAsync(), "Bezeichnung", "ABM");
                }

                if (DateiBemerkungenXML != null)
                {
                    lstBem = Eingabehilfen.Eingabehilfen.Eingabehilfe_Bemerkung(await DateiBemerkungenXML.GetByteArrayAsync());
                }

                if (DateiDESXML != null)
                {
                    lstDES = Eingabehilfen.Eingabehilfen.EingabehilfeWertBezeichnung(await DateiDESXML.GetByteArrayAsync(), "Bezeichnung", "DES");
                }

                if (DateiGSTXML != null)
                {
                    lstGST = Eingabehilfen.Eingabehilfen.EingabehilfeWertBezeichnung(await DateiGSTXML.GetByteArrayAsync(), "Bezeichnung", "GST");
                }

                if (DateiHstXML != null)
                {
                    lstHST = Eingabehilfen.Eingabehilfen.Eingabehilfe_HST(await DateiHstXML.GetByteArrayAsync());
                }

                if (DateiKSTXML != null)
                {
                    lstKST = Eingabehilfen.Eingabehilfen.EingabehilfeWertBezeichnung(await DateiKSTXML.GetByteArrayAsync(), "Bezeichnung", "KST");
                }

                if (DateiLSTXML != null)
                {
                    lstLST = Eingabehilfen.Eingabehilfen.EingabehilfeWertBezeichnung(await DateiLSTXML.GetByteArrayAsync(), "Bezeichnung", "LST");
                }

                if (DateiMeßstapelXML != null)
                {
                    lstMessstapel = Eingabehilfen.Eingabehilfen.Eingabehilfe_Messtapel(await DateiMeßstapelXML.GetByteArrayAsync());
                }

                if (DateiRHXML != null)
                {
                    lstRH = Eingabehilfen.Eingabehilfen.Eingabehilfe_RH(await DateiRHXML.GetByteArrayAsync());
                }

                if (DateiSyXml != null)
                {
                    lstSy = Eingabehilfen.Eingabehilfen.EingabehilfeWertSy(await DateiSyXml.GetByteArrayAsync());
                }

                // Without a question the import always runs.
                bool erg = true;
                if (BenutzerFragen)
                {
                    log.Information("Benutzer Frage; ob SY Codes importiert werden sollen");
                    erg = await UserDialogs.Instance.ConfirmAsync(Klassen.Konstanten.Texte.EinstellungenSYImportieren, "", Klassen.Konstanten.Texte.AllgemeinJa, Klassen.Konstanten.Texte.AllgemeinAbbruch);
                }
                if (erg)
                {
                    using (frmProgress pgr = new frmProgress())
                    {
                        pgr.Show(Klassen.Konstanten.Texte.ProjektauswahlImportWirdGelesen);
                        #region ABM Eingabehilfe
                        // Every table follows the same pattern: DeleteAll, then Insert. If either
                        // throws, the catch runs DeleteAll again, so a failed import leaves that
                        // table empty rather than with its old rows.
                        if (DateiABMXML != null)
                        {
                            try
                            {
                                log.Information("Lösche vorhandene ABM (" + this.Globalparameter.Eingabehilfen.ABM.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.ABM.DeleteAll();
                                log.Information("Importiere neue ABM (" + lstABM.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.ABM.Insert(lstABM);
                            }
                            catch
                            {
                                this.Globalparameter.Eingabehilfen.ABM.DeleteAll();
                            }
                        }
                        #endregion

                        #region Bemerkungseditor

                        if (DateiBemerkungenXML != null)
                        {
                            try
                            {
                                log.Information("Lösche vorhandene Bemerkungen (" + this.Globalparameter.Eingabehilfen.Bemerkung.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.Bemerkung.DeleteAll();
                                log.Information("Importiere neue Bemerkungen (" + lstBem.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.Bemerkung.Insert(lstBem);
                            }
                            catch
                            {
                                this.Globalparameter.Eingabehilfen.Bemerkung.DeleteAll();
                            }
                        }
                        #endregion

                        #region DES Eingabehilfe
                        if (DateiDESXML != null)
                        {
                            try
                            {
                                log.Information("Lösche vorhandene DES (" + this.Globalparameter.Eingabehilfen.DES.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.DES.DeleteAll();
                                log.Information("Importiere neue DES (" + lstDES.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.DES.Insert(lstDES);
                            }
                            catch
                            {
                                this.Globalparameter.Eingabehilfen.DES.DeleteAll();
                            }
                        }
                        #endregion

                        #region Lagegenauigkeitsstufe
                        if (DateiGSTXML != null)
                        {
                            try
                            {
                                log.Information("Lösche vorhandene GST (" + this.Globalparameter.Eingabehilfen.GST.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.GST.DeleteAll();
                                log.Information("Importiere neue GST (" + lstGST.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.GST.Insert(lstGST);
                            }
                            catch
                            {
                                this.Globalparameter.Eingabehilfen.GST.DeleteAll();
                            }
                        }
                        #endregion

                        #region HSTYP Eingabehilfe
                        if (DateiHstXML != null)
                        {
                            try
                            {
                                log.Information("Lösche vorhandene HST (" + this.Globalparameter.Eingabehilfen.HST.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.HST.DeleteAll();
                                log.Information("Importiere neue HST (" + lstHST.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.HST.Insert(lstHST);
                            }
                            catch
                            {
                                this.Globalparameter.Eingabehilfen.HST.DeleteAll();
                            }
                        }
                        #endregion

                        #region KST Eingabehilfe
                        if (DateiKSTXML != null)
                        {
                            try
                            {
                                log.Information("Lösche vorhandene KST (" + this.Globalparameter.Eingabehilfen.KST.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.KST.DeleteAll();
                                log.Information("Importiere neue KST (" + lstKST.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.KST.Insert(lstKST);
                            }
                            catch
                            {
                                this.Globalparameter.Eingabehilfen.KST.DeleteAll();
                            }
                        }
                        #endregion

                        #region LST Eingabehilfe
                        if (DateiLSTXML != null)
                        {
                            try
                            {
                                log.Information("Lösche vorhandene LST (" + this.Globalparameter.Eingabehilfen.LST.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.LST.DeleteAll();
                                log.Information("Importiere neue LST (" + lstLST.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.LST.Insert(lstLST);
                            }
                            catch
                            {
                                this.Globalparameter.Eingabehilfen.LST.DeleteAll();
                            }
                        }
                        #endregion

                        #region Meßstapel Eingabehilfe
                        if (DateiMeßstapelXML != null)
                        {
                            try
                            {
                                log.Information("Lösche vorhandene Messtapel (" + this.Globalparameter.Eingabehilfen.Messtapel.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.Messtapel.DeleteAll();
                                log.Information("Importiere neue Messtapel (" + lstMessstapel.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.Messtapel.Insert(lstMessstapel);
                            }
                            catch
                            {
                                this.Globalparameter.Eingabehilfen.Messtapel.DeleteAll();
                            }
                        }
                        #endregion

                        #region RH Eingabehilfe
                        if (DateiRHXML != null)
                        {
                            try
                            {
                                log.Information("Lösche vorhandene RH (" + this.Globalparameter.Eingabehilfen.RH.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.RH.DeleteAll();
                                log.Information("Importiere neue RH (" + lstRH.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.RH.Insert(lstRH);
                            }
                            catch
                            {
                                this.Globalparameter.Eingabehilfen.RH.DeleteAll();
                            }
                        }
                        #endregion

                        #region SY Eingabehilfe
                        if (DateiSyXml != null)
                        {
                            try
                            {
                                log.Information("Lösche vorhandene SY Codes (" + this.Globalparameter.Eingabehilfen.SY.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.SY.DeleteAll();
                                log.Information("Importiere neue SY Codes (" + lstSy.Count().ToString() + "Stk.)");
                                this.Globalparameter.Eingabehilfen.SY.Insert(lstSy);
                            }
                            catch
                            {
                                this.Globalparameter.Eingabehilfen.SY.DeleteAll();
                            }
                        }
                        #endregion

                        log.Information("Suche Symbole-Code Grafiken");

                        // Only entries under "Symbole/" with a non-empty Name are taken; the
                        // folder entry "Symbole/" itself has an empty Name and is excluded.
                        List<ZipArchiveEntry> Symbole = zip.Entries.Where(e => e.FullName.StartsWith("Symbole/") && e.Name.Any()).ToList();
                        log.Information($"Symbole-Code Grafiken gefunden {Symbole.Count} Stk.");

                        // Stored symbols are wiped only when the ZIP brings at least one symbol;
                        // otherwise the existing graphics are kept.
                        if (Symbole.Any())
                        {
                            log.Information("Lösche vorhanden Symbole");

                            pgr.Titel = "Lösche vorhanden Symbole";
                            foreach (GsSQLiteFileInfo Datei in CnKonfig.FileStorage.GetFiles("/Symbole/"))
                            {
                                CnKonfig.FileStorage.Delete(Datei.FullName);
                            }

                            pgr.Titel = "importiere neue Symbole";
                            log.Information("importiere neue Symbole");

                            // This snapshot is taken after the wipe above, so the inner delete
                            // loop only finds files that the wipe did not remove.
                            List<GsSQLiteFileInfo> files = CnKonfig.FileStorage.GetFiles("/Symbole/");

                            foreach (ZipArchiveEntry Eintrag in Symbole)
                            {
                                try
                                {
                                    if (Eintrag != null)
                                    {
                                        // Empty entries are skipped and upload nothing.
                                        byte[] data = await Eintrag.GetByteArrayAsync();
                                        if (data != null && data.Length > 0)
                                        {
                                            // Cuts the name at the first underscore but keeps the
                                            // entry's extension: "Symbole/A12_rot.svg" becomes
                                            // "A12.svg". Entries with another extension are stored
                                            // too, but LadeSymboleAsync loads only ".svg". The
                                            // name comparison just below is case-sensitive.
                                            string Dateiname = Path.GetFileNameWithoutExtension(Eintrag.Name).Split('_').First() + Path.GetExtension(Eintrag.Name);

                                            foreach (GsSQLiteFileInfo f in files)
                                            {
                                                if (f.FullName == "/Symbole/" + Dateiname)
                                                {
                                                    CnKonfig.FileStorage.Delete(f.FullName);
                                                }
                                            }

                                            CnKonfig.FileStorage.Upload("/Symbole/" + Dateiname, data);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failing entry is logged, and the remaining symbols are
                                    // still imported.
                                    Logger.Error(ex);
                                }
                            }
                        }
                        pgr.Titel = "Lade neue Symbole zur Verwendung";
                        log.Information("Lade neue Symbole zur Verwendung");
                        // The forced reload runs even when the ZIP held no symbols, so
                        // SymbolcodeGrafiken is rebuilt from storage either way.
                        await LadeSymboleAsync(true);

                    }
                    if (BenutzerFragen) await UserDialogs.Instance.AlertAsync(Klassen.Konstanten.Texte.EinstellungenImportAbgeschlossen, string.Empty, Klassen.Konstanten.Texte.AllgemeinOK);
                }
            }
        }
    }
    /// <summary>
    /// Verschmilzt die Parameter aus der ZIP Datei mit den vorhandenen Parametern
    /// </summary>
    /// <param name="b"></param>
    public async Task VerschmelzeParameterZIPAsync(byte[] b, ParameterVerschmelzenOptionen Optionen = null)
    {
        if (Globalparameter != null)
        {

            string tmpPfad = "";
            try
            {
                if (Optionen == null) Optionen = new ParameterVerschmelzenOptionen();

                log.Information("StartAsync UpdateParameterZIPAsync");

                log.Debug($"Schreibe Byte[{b.Length}] {Globalparameter.Pfad.Length}");

                tmpPfad = Path.Combine(IXRITRA.XF.Funktionen.Dateisystem.GetTempPath(), "tmpParameter");
                // The folder name is fixed, so a folder from an earlier run is reused rather than
                // created.
                if (!Directory.Exists(tmpPfad)) Directory.CreateDirectory(tmpPfad);


                await Klassen.Funktionen.ZIPDateiEntpackenAsync(b, tmpPfad);


                log.Information("LadenAsync " + tmpPfad);
                await Globalparameter.VerschmelzenAsync(tmpPfad, Optionen);


                log.Information("End UpdateParameterZIPAsync");
            }
            catch (Exception ex)
            {
                log.Error(ex, "UpdateParameterZIPAsync");
                await Shell.Current.DisplayAlert("Fehler", ex.ToString(), Konstanten.OK);
            }
            finally
            {
                try
                {
                    // The temp folder is removed whether or not the merge succeeded. Errors during
                    // removal are ignored so they cannot hide the result of the merge.
                    if (!string.IsNullOrWhiteSpace(tmpPfad) && Directory.Exists(tmpPfad)) Directory.Delete(tmpPfad, true);
                }
                catch (Exception)
                {

                }
            }
        }
    }

}
