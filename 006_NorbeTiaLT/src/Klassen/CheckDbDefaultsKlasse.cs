/*
 * Runs one-time startup migrations, and separately resets the settings database to built-in
 * defaults. CheckDbDefaults calls five private steps in a fixed order. Each step is guarded by its
 * own boolean flag in Xamarin.Essentials.Preferences, so it does its work on the first call and is
 * skipped once that flag is true. The file-system move runs first so that Update_SAPOSNW_20210702
 * finds the moved Parameter folder under the app data path.
 * Update_LokaleEinstellungen_To_liteDBAsync and StandardKonfigResetAsync are public and called on
 * their own; both work on the settings database file in Konstanten.Pfade.ParameterVerzeichnis.
 */
using IXRITRA.Logging;
using Serilog;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace NorbeTiaLT.Klassen
{
    public class CheckDbDefaultsKlasse
    {
        #region Eigenschaften
        /// <summary>
        /// Serilog logger whose events carry this class as their source context; the ini migration
        /// writes its progress messages through it.
        /// </summary>
        private static ILogger Log = App.Log.ForContext<CheckDbDefaultsKlasse>();
        #endregion

        /// <summary>
        /// Order matters here: the folder move has to finish before the GNSSProfile.json step looks
        /// in the app data path. The HST and antenna steps have no try/catch of their own, so an
        /// exception there reaches the caller and any later step does not run.
        /// </summary>
        public static void CheckDbDefaults()
        {
            Update_2021042801_DateisystemUmzug();
            Update_SAPOSNW_20210702();
            ProduktschlüsselDateiInPreferencesSchreiben();
            Update_HST_300();
            UpdateLezteAntenneAuswahl();
        }

        #region Vorletzte Antennenauswahl
        /// <summary>
        /// Copies the value stored under "letzteRxAntenne" to "letzteAntenne" once. If the old key
        /// was never written, an empty string is stored.
        /// </summary>
        private static void UpdateLezteAntenneAuswahl()
        {
            if (!Xamarin.Essentials.Preferences.Get("UpdateletzteRxAntenne", false))
            {
                Xamarin.Essentials.Preferences.Set("letzteAntenne", Xamarin.Essentials.Preferences.Get("letzteRxAntenne", string.Empty));
                Xamarin.Essentials.Preferences.Set("UpdateletzteRxAntenne", true);
            }
        }
        #endregion

        #region HST 300
        /// <summary>
        /// Makes sure the height-system input helper "300" exists in the settings database, once.
        /// If the database file is absent, nothing is added, but the flag is still set, so the step
        /// is not retried later.
        /// </summary>
        private static void Update_HST_300()
        {
            if (!Xamarin.Essentials.Preferences.Get("Update_HST_300", false))
            {
                var db = System.IO.Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "NorbeTiaEinstellungen.liteDb");
                if (File.Exists(db))
                {
                    using (var con = new NorbeTia.Datenbank.NorbeTiaEinstellungenLiteDB(db))
                    {
                        con.BeginTrans();
                        var eh = new Einstellungen.Eingabehilfen.Eingabehilfen();
                        eh.Laden(con);
                        
                        // Find with a predicate can return several matches and only the first is
                        // used; null means no entry with HST "300" exists yet.
                        var HST_300 = eh.HST.Find(x => x.HST == "300").FirstOrDefault();
                        if (HST_300 == null)
                        {
                            // The entry is created with an empty Undulationstabelle and only when
                            // missing, so a repeated run does not add a second "300".
                            HST_300 = new Einstellungen.Eingabehilfen.Eingabehilfe_HST();
                            HST_300.HST = "300";
                            HST_300.Bezeichnung = "GRS80_h (ellips. Höhen)";
                            HST_300.Undulationstabelle = string.Empty;
                            eh.HST.Insert(HST_300);
                        }
                        con.Commit();

                        var le = new Einstellungen.LokaleEinstellungen(con);
                        // When no default undulation table is configured, the default height
                        // system becomes "170"; a configured table leaves Standard_HST unchanged.
                        if (string.IsNullOrWhiteSpace(le.Standard_Undulationstabelle))
                        {
                            le.Standard_HST = "170";
                        }
                    }
                }
                Xamarin.Essentials.Preferences.Set("Update_HST_300", true);
            }
        }
        #endregion
        #region Produktschlüssel in Preferences schreiben
        /// <summary>
        /// Moves a product key from Produktschlüssel.txt into Preferences, once. The file is read
        /// only when no key is stored yet, the file exists and ZugriffVorhanden(path, true) passes,
        /// so an existing preference is never overwritten.
        /// </summary>
        private static void ProduktschlüsselDateiInPreferencesSchreiben()
        {
            if (!Xamarin.Essentials.Preferences.Get("Update_Produktschlüssel_2023-04-04", false))
            {
                //1. Produktschlüssel auslesen
                try
                {
                    string PLKey = "";
                    var PLKeydbPath = System.IO.Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "Produktschlüssel.txt");
                    if (string.IsNullOrWhiteSpace(Xamarin.Essentials.Preferences.Get("Produktschlüssel", "")) && File.Exists(PLKeydbPath) && IXRITRA.Funktionen.Dateisystem.ZugriffVorhanden(PLKeydbPath, true))
                    {
                        // Trim drops surrounding whitespace and line breaks, e.g. "ABC-123\r\n" is
                        // stored as "ABC-123".
                        PLKey = File.ReadAllText(PLKeydbPath, Encoding.UTF8).Trim();
                        Xamarin.Essentials.Preferences.Set("Produktschlüssel", PLKey);
                        try
                        {
                            // The file is removed after its content is stored; a failing delete is
                            // ignored and leaves the file in place.
                            File.Delete(PLKeydbPath);
                        } catch { }
                    }
                } catch { }
                // Set outside both try blocks, so a read or delete failure does not stop it; the
                // import is attempted only once.
                Xamarin.Essentials.Preferences.Set("Update_Produktschlüssel_2023-04-04", true);
            }
        }
        #endregion


        /// <summary>
        /// löscht alle APN und RTK Profile und fügt nicht vorhandene Standard Eingabehilfen wieder hinzu
        /// </summary>
        /// <returns></returns>
        public static async Task StandardKonfigResetAsync()
        {
            // Without an existing database file the reset does nothing at all.
            var DatenbankPfad = System.IO.Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "NorbeTiaEinstellungen.liteDb");
            if (File.Exists(DatenbankPfad))
            {
                using (var Db = new NorbeTia.Datenbank.NorbeTiaEinstellungenLiteDB(DatenbankPfad))
                {
                    // After loading, GNSS profiles are cleared without replacement, while RTK and
                    // APN profiles are replaced by their StandardProfile lists.
                    var Profile = new NorbeTia.Treiber.Zugangsprofile.GNSSProfilSammlung();
                    await Profile.LadenAsync(Db);
                    Profile.GNSSProfile.DeleteAll();
                    Profile.RTKProfile.DeleteAll();
                    Profile.RTKProfile.InsertBulk(NorbeTia.Treiber.Zugangsprofile.RTKProfil.StandardProfile());
                    Profile.APNProfile.DeleteAll();
                    Profile.APNProfile.InsertBulk(NorbeTia.Treiber.Zugangsprofile.APNProfil.StandardProfile());

                    // Local settings go back to fixed values: voice input for remarks follows
                    // IsPlayStoreInstalled, Standard_HST "300", Standard_LST "489", PNRLänge 6,
                    // with no antenna, NMEA logging, geotagging or saved export addresses.
                    var tmp = new NorbeTiaLT.Einstellungen.LokaleEinstellungen(Db);
                    tmp.SpracheingabeBemerkung = IXRITRA.XF.Funktionen.Betriebssystem.IsPlayStoreInstalled();
                    tmp.ZuletzteGewählteAntenne = null;
                    tmp.NMEALoggen = false;
                    tmp.PNRLänge = 6;
                    tmp.Standard_Undulationstabelle = string.Empty;
                    tmp.Standard_HST = "300";
                    tmp.Standard_LST = "489";
                    tmp.LetztenExportEmailadressen = new System.Collections.Generic.List<string>();
                    tmp.GeoTagging = false;

                    #region Eingabehilfen
                    var dbEinstellungen = new Einstellungen.Eingabehilfen.Eingabehilfen();
                    dbEinstellungen.Laden(Db);


                    var resourceID = "NorbeTiaLT.Parameter.Eingabehilfen.SY.xml";
                    var tmpDaten = await App.GetEmbeddedRessourceAsync(resourceID);
                    // A missing resource (null), or one that parses to null or to an empty list,
                    // leaves the existing SY entries untouched; only a non-empty list replaces all
                    // of them.
                    if (tmpDaten != null)
                    {
                        var lstSy = Einstellungen.Eingabehilfen.Eingabehilfen.EingabehilfeWertSy(tmpDaten);
                        if (lstSy != null && lstSy.Any())
                        {
                            dbEinstellungen.SY.DeleteAll();
                            dbEinstellungen.SY.InsertBulk(lstSy);
                        }
                    }

                    resourceID = "NorbeTiaLT.Parameter.Symbole.Symbole.zip";
                    tmpDaten = await App.GetEmbeddedRessourceAsync(resourceID);
                    // Every file under /Symbole/ is deleted before the archive is unpacked, so
                    // symbols that are not in the embedded zip are gone afterwards.
                    if (tmpDaten != null)
                    {
                        var lstFiles = Db.FileStorage.GetFiles("/Symbole/");
                        foreach (var file in lstFiles) Db.FileStorage.Delete(file.FullName);

                        // The archive bytes are written to a temporary file so that
                        // ZipFile.OpenRead can open them by path.
                        var tmpZip = System.IO.Path.GetTempFileName();
                        File.WriteAllBytes(tmpZip, tmpDaten);
                        using (var zip = ZipFile.OpenRead(tmpZip))
                        {
                            foreach (var item in zip.Entries)
                            {
                                using (var sr = item.Open())
                                {
                                    using (var ms = new MemoryStream())
                                    {
                                        await sr.CopyToAsync(ms);
                                        // Entries are stored flat under /Symbole/ by item.Name,
                                        // which drops any folder part of the entry path; e.g.
                                        // "a/b.png" is stored as "/Symbole/b.png".
                                        await Db.FileStorage.UploadAsync("/Symbole/" + item.Name, ms);
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
            }

        }


        /// <summary>
        /// One-time migration from the ini-based layout. It runs only while the settings database
        /// does not exist and the old NorbeTia.ini is present.
        /// </summary>
        public static async Task Update_LokaleEinstellungen_To_liteDBAsync()
        {
            Log.TraceStart();
            var db = System.IO.Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "NorbeTiaEinstellungen.liteDb");
            // As soon as the database file exists, the whole migration is skipped.
            if (!System.IO.File.Exists(db))
            {
                var NorbeTiaINIDatei = System.IO.Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "NorbeTia.ini");
                if (File.Exists(NorbeTiaINIDatei))
                {
                    Log.Debug("Alte NorbeTia INI Datei gefunden->konvertiere Datenverzeichnis");

                    // The backup is built before the database is opened, so it holds only the old
                    // files. With includeBaseDirectory true, they sit under the parameter folder's
                    // own name inside the archive.
                    var ParameterBackup = Path.Combine(Path.GetTempPath(), "ALT-ParameterBackup.ZIP");

                    try
                    {
                        Log.Information("Erstelle Sicherungs-ZIP vom alten Parameter-Ordner");
                        // A failed backup is ignored here; the File.Exists check further down then
                        // skips its upload.
                        System.IO.Compression.ZipFile.CreateFromDirectory(Konstanten.Pfade.ParameterVerzeichnis, ParameterBackup, System.IO.Compression.CompressionLevel.Optimal, true);
                    }
                    catch { }

                    // Assigns the shared connection in Programmeinstellungen and disposes it at
                    // the end of the block; CnKonfig is cleared after the block, so the next
                    // user opens the database again.
                    using (Einstellungen.Programmeinstellungen.CnKonfig = new NorbeTia.Datenbank.NorbeTiaEinstellungenLiteDB(System.IO.Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "NorbeTiaEinstellungen.liteDb")))
                    {
                        try
                        {
                            if (File.Exists(ParameterBackup))
                            {
                                Log.Information("Importiere Backup-ZIP in neue Parameter Datenbank");
                                // The zip is stored in the database file storage under its bare
                                // name, ALT-ParameterBackup.ZIP, and the temporary copy is deleted
                                // after the upload.
                                Einstellungen.Programmeinstellungen.CnKonfig.FileStorage.Upload(Path.GetFileName(ParameterBackup), new System.IO.FileInfo(ParameterBackup));
                                File.Delete(ParameterBackup);
                            }
                            else
                            {
                                Log.Debug("Parameter Backup Datei nicht gefunden, wird nicht neue Parameter Datei aufgenommen");
                            }
                        } catch (Exception ex) { ex.Ereignislog(); }

                        var strOrdner = System.IO.Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "Symbole");
                        if (Directory.Exists(strOrdner))
                        {
                            Log.Information("Importiere " + strOrdner + " in neue Datenbank");
                            foreach (var item in Directory.GetFiles(strOrdner, "*.*", SearchOption.TopDirectoryOnly))
                            {
                                Einstellungen.Programmeinstellungen.CnKonfig.FileStorage.Upload("/" + "Symbole" + "/" + Path.GetFileName(item), new System.IO.FileInfo(item));
                            }
                            Log.Debug("Lösche Ordner" + strOrdner);
                            Directory.Delete(strOrdner, true);
                        }

                        strOrdner = System.IO.Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "Signaturen");
                        if (Directory.Exists(strOrdner))
                        {
                            Log.Information("Importiere " + strOrdner + " in neue Datenbank");
                            foreach (var item in Directory.GetFiles(strOrdner, "*.*", SearchOption.TopDirectoryOnly))
                            {
                                Einstellungen.Programmeinstellungen.CnKonfig.FileStorage.Upload("/" + "Signaturen" + "/" + Path.GetFileName(item), new System.IO.FileInfo(item));
                            }
                            Log.Debug("Lösche Ordner" + strOrdner);
                            Directory.Delete(strOrdner, true);
                        }

                        strOrdner = System.IO.Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "Grafik");
                        if (Directory.Exists(strOrdner))
                        {
                            Log.Information("Importiere " + strOrdner + " in neue Datenbank");
                            foreach (var item in Directory.GetFiles(strOrdner, "*.*", SearchOption.TopDirectoryOnly))
                            {
                                Einstellungen.Programmeinstellungen.CnKonfig.FileStorage.Upload("/" + "Grafik" + "/" + Path.GetFileName(item), new System.IO.FileInfo(item));
                            }
                            Log.Debug("Lösche Ordner" + strOrdner);
                            Directory.Delete(strOrdner, true);
                        }

                        try
                        {
                            Log.Information("Übernehme Xamarin.Essentials.Preferences Einstellungen");
                            // Each Preferences value is copied into the database-backed settings.
                            // The Get defaults apply where a key was never written, e.g. PNRLänge
                            // 6, Standard_HST "170" and Standard_LST "489".
                            var tmp = new NorbeTiaLT.Einstellungen.LokaleEinstellungen(Einstellungen.Programmeinstellungen.CnKonfig);
                            tmp.ZuletzteGewählteAntenne = Xamarin.Essentials.Preferences.Get("LokaleEinstellungen.Antenne", null);
                            tmp.NMEALoggen = Xamarin.Essentials.Preferences.Get("LokaleEinstellungen.NMEALoggen", false);
                            tmp.PNRLänge = Xamarin.Essentials.Preferences.Get("LokaleEinstellungen.PNRLänge", 6);
                            tmp.Standard_Undulationstabelle = Xamarin.Essentials.Preferences.Get("LokaleEinstellungen.Standard_Undulationstabelle", "");
                            tmp.Standard_HST = Xamarin.Essentials.Preferences.Get("LokaleEinstellungen.Standard_HST", "170");
                            tmp.Standard_LST = Xamarin.Essentials.Preferences.Get("LokaleEinstellungen.Standard_LST", "489");
                            // The addresses were kept as one ';'-separated string.
                            // RemoveEmptyEntries drops the gaps, so "a;;b;" gives ["a","b"] and an
                            // empty string gives an empty list.
                            tmp.LetztenExportEmailadressen = Xamarin.Essentials.Preferences.Get("LokaleEinstellungen.LetztenExportEmailadressen", "").Split(";".ToArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                            tmp.GeoTagging = Xamarin.Essentials.Preferences.Get("LokaleEinstellungen.GeoTagging", false);
                        } catch (Exception ex) { ex.Ereignislog(); }

                        // Each remaining import has its own try, so a failing part is logged
                        // through Ereignislog and the following parts still run.
                        try
                        {
                            Log.Information("Übernehme Eingabefilfen");
                            var Eingabehilfe = new Einstellungen.Eingabehilfen.Eingabehilfen();
                            Eingabehilfe.Laden(Einstellungen.Programmeinstellungen.CnKonfig);
                            Eingabehilfe.DoXmlUpdate();
                        } catch (Exception ex) { ex.Ereignislog(); }

                        try
                        {
                            Log.Information("Übernehme GNSS_AllgemeineEinstellungen");
                            var AllgemeineEinstellungen = new NorbeTiaLT.Einstellungen.GNSS_AllgemeineEinstellungen();
                            await AllgemeineEinstellungen.LadenAsync(Einstellungen.Programmeinstellungen.CnKonfig);
                            await AllgemeineEinstellungen.DoIniUpdateAsync();
                        } catch (Exception ex) { ex.Ereignislog(); }

                        try
                        {
                            Log.Information("Übernehme GNSSProfilSammlung");
                            var GNSSProfilSammlung = new NorbeTia.Treiber.Zugangsprofile.GNSSProfilSammlung();
                            await GNSSProfilSammlung.LadenAsync(Einstellungen.Programmeinstellungen.CnKonfig);
                            await GNSSProfilSammlung.IniDateiLesenAsync(Einstellungen.Programmeinstellungen.CnKonfig.DatabasePath);
                        } catch (Exception ex) { ex.Ereignislog(); }
                    }
                    Einstellungen.Programmeinstellungen.CnKonfig = null;

                    // The old ini files are deleted only after the import, and NorbeTia.ini goes
                    // last.
                    var tmpPfad = System.IO.Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "Inet.ini");
                    if (File.Exists(tmpPfad))
                        File.Delete(tmpPfad);
                    tmpPfad = System.IO.Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "RTK.ini");
                    if (File.Exists(tmpPfad))
                        File.Delete(tmpPfad);
                    File.Delete(NorbeTiaINIDatei);
                }
            }
        }


        #region SAPOS NW Update
        /// <summary>
        /// Replaces one fixed address text with another inside GNSSProfile.json in the app data
        /// Parameter folder, once. The flag is set inside the try, so a read or write failure is
        /// logged and the step runs again on the next call. Missing folders or a missing file still
        /// set the flag.
        /// </summary>
        private static void Update_SAPOSNW_20210702()
        {
            try
            {
                if (!Xamarin.Essentials.Preferences.Get("Update_SAPOSNW_20210705", false))
                {
                    string App_DataPath = IXRITRA.XF.Funktionen.Dateisystem.GetAppdataPath();
                    if (System.IO.Directory.Exists(App_DataPath))
                    {
                        string Parameterverzeichnis = System.IO.Path.Combine(App_DataPath, "Parameter");
                        if (System.IO.Directory.Exists(Parameterverzeichnis))
                        {
                            string PrfDateiPfad = System.IO.Path.Combine(Parameterverzeichnis, "GNSSProfile.json");
                            if (System.IO.File.Exists(PrfDateiPfad))
                            {
                                string tmpPrfDatei = System.IO.File.ReadAllText(PrfDateiPfad, System.Text.UnicodeEncoding.UTF8);
                                if (tmpPrfDatei.Contains("195.227.70.119"))
                                {
                                    tmpPrfDatei = tmpPrfDatei.Replace("195.227.70.119", "80.158.61.104");
                                }
                                System.IO.File.WriteAllText(PrfDateiPfad, tmpPrfDatei, System.Text.UnicodeEncoding.UTF8);
                            }
                        }
                    }
                    Xamarin.Essentials.Preferences.Set("Update_SAPOSNW_20210705", true);
                }
            }
            catch (Exception ex) { ex.Ereignislog(); }
        }
        #endregion

        #region Update_2021042801_DateisystemUmzug
        /// <summary>
        /// Two independent phases, each with its own try, run before the flag is set: renaming
        /// upper-case .XML files to lower-case .xml, and moving the old data folder into the app
        /// data path. Each phase logs its own exceptions, so the flag is set even when one of them
        /// fails, and the step is not repeated.
        /// </summary>
        private static void Update_2021042801_DateisystemUmzug()
        {
            try
            {
                if (!Xamarin.Essentials.Preferences.Get("Update_2021042801_DateisystemUmzug", false))
                {
                    #region Umbenennungen
                    try
                    {
                        string App_DataPath = IXRITRA.XF.Funktionen.Dateisystem.GetAppdataPath();
                        // The app data folder is created if it is missing, so the checks and moves
                        // that follow have a target.
                        if (!System.IO.Directory.Exists(App_DataPath))
                        {
                            System.IO.Directory.CreateDirectory(App_DataPath);
                        }
                        string Parameterverzeichnis = System.IO.Path.Combine(App_DataPath, "Parameter");
                        if (System.IO.Directory.Exists(Parameterverzeichnis))
                        {
                            #region Bemerkungen.xml
                            try
                            {
                                string DateiBemerkungenAlt = System.IO.Path.Combine(Parameterverzeichnis, "Bemerkungen.XML");
                                string DateiBemerkungenNeu = System.IO.Path.Combine(Parameterverzeichnis, "Bemerkungen.xml");
                                // An existing lower-case file is deleted first because File.Move
                                // throws when the destination exists; the old file then takes its
                                // name. The SY block below follows the same rule.
                                if (System.IO.File.Exists(DateiBemerkungenAlt))
                                {
                                    if (System.IO.File.Exists(DateiBemerkungenNeu))
                                    {
                                        System.IO.File.Delete(DateiBemerkungenNeu);
                                    }
                                    System.IO.File.Move(DateiBemerkungenAlt, DateiBemerkungenNeu);
                                }
                            }
                            catch { }
                            #endregion
                            #region SY.xml
                            try
                            {
                                string DateiSyAlt = System.IO.Path.Combine(Parameterverzeichnis, "SY.XML");
                                string DateiSyNeu = System.IO.Path.Combine(Parameterverzeichnis, "SY.xml");
                                if (System.IO.File.Exists(DateiSyAlt))
                                {
                                    if (System.IO.File.Exists(DateiSyNeu))
                                    {
                                        System.IO.File.Delete(DateiSyNeu);
                                    }
                                    System.IO.File.Move(DateiSyAlt, DateiSyNeu);
                                }
                            }
                            catch { }
                            #endregion
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Ereignislog();
                    }
                    #endregion

                    #region Verzeichniswechsel
                    try
                    {
                        string App_DataPath = IXRITRA.XF.Funktionen.Dateisystem.GetAppdataPath();
                        if (!System.IO.Directory.Exists(App_DataPath))
                        {
                            System.IO.Directory.CreateDirectory(App_DataPath);
                        }
                        // If the old data folder on shared device storage is absent, this phase
                        // does nothing.
                        string Datenverzeichnis_alt = "/storage/emulated/0/NorbeTia";
                        if (System.IO.Directory.Exists(Datenverzeichnis_alt))
                        {
                            // Nothing is moved unless ZugriffVorhanden(App_DataPath, true) passes,
                            // and each of Parameter, Log and Daten is then moved only if its own
                            // check passes. Afterwards the old folder is deleted recursively,
                            // together with any subfolder that was not moved.
                            if (IXRITRA.Funktionen.Dateisystem.ZugriffVorhanden(App_DataPath, true))
                            {
                                string Parameter_alt = System.IO.Path.Combine(Datenverzeichnis_alt, "Parameter");
                                if (IXRITRA.Funktionen.Dateisystem.ZugriffVorhanden(Parameter_alt, true))
                                {
                                    // Directory.Move throws if the target folder already exists;
                                    // the exception ends this phase in the catch below, before the
                                    // old folder is deleted.
                                    System.IO.Directory.Move(Parameter_alt, System.IO.Path.Combine(App_DataPath, "Parameter"));
                                }
                                string Log_alt = System.IO.Path.Combine(Datenverzeichnis_alt, "Log");
                                if (IXRITRA.Funktionen.Dateisystem.ZugriffVorhanden(Log_alt, true))
                                {
                                    System.IO.Directory.Move(Log_alt, System.IO.Path.Combine(App_DataPath, "Log"));
                                }
                                string Daten_alt = System.IO.Path.Combine(Datenverzeichnis_alt, "Daten");
                                if (IXRITRA.Funktionen.Dateisystem.ZugriffVorhanden(Daten_alt, true))
                                {
                                    System.IO.Directory.Move(Daten_alt, System.IO.Path.Combine(App_DataPath, "Daten"));
                                }

                                // The old folder is deleted only when the app data path has access.
                                System.IO.Directory.Delete(Datenverzeichnis_alt, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Ereignislog();
                    }
                    #endregion

                    // Reached after both phases whatever their outcome, because each phase catches
                    // and logs its own exceptions.
                    Xamarin.Essentials.Preferences.Set("Update_2021042801_DateisystemUmzug", true);
                }
            }
            catch (Exception ex)
            {
                ex.Ereignislog();
            }
        }
        #endregion
    }
}
