/*
 * Holds one incoming file, with its name, MIME type, extension and bytes, and routes it to the
 * matching import. The caller fills the properties and calls DoImportAsync. That method first lets
 * a .zip file whose content is a tablet parameter archive bypass everything else. It then supplies
 * a timestamp name when none is given and, if Extension is empty, infers it from the MIME type and
 * the leading bytes. The resulting extension picks a project, SQLite, ASCII or CSV import. Unknown
 * or failed imports end in the same "unknown import file" alert.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using PELNOMEX.ImEx.Norbetia2;

using IXRITRA.Logging;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.UserDialogs;

using Serilog;


namespace NorbeTiaLT.Klassen;

public class ImportData
{
    // MainActivity builds it before the App (and App.Log) exists, so the logger is taken when used.
    private ILogger Log => App.Log.ForContext<ImportData>();

    /// <summary>
    /// May lack an extension; DoImportAsync then relies on Extension for the zip test.
    /// </summary>
    public string FileName { get; set; }
    public string MimeType { get; set; }
    public string Extension { get; set; }

    public byte[] Data { get; set; }

    /// <summary>
    /// Interpretiert den Import Dateityp
    /// </summary>
    public void ExtensionInterpretieren()
    {
        // With a null MIME type Extension stays null, and DoImportAsync shows the unknown-file
        // alert.
        if (this.MimeType != null)
        {
            switch (this.MimeType)
            {
                // Plain text maps to .pkt, so it goes to the ASCII import.
                case "text/plain":
                    this.Extension = ".pkt";
                    break;
                case "text/csv":
                    this.Extension = ".csv";
                    break;
                // Generic types are sniffed by their leading bytes; Data must be non-null here,
                // and a shorter array simply fails the comparison.
                case "application/octet-stream":
                case "*/*":
                    // Files starting with the standard SQLite header text are treated as .db2.
                    byte[] v = Encoding.UTF8.GetBytes("SQLite format 3");
                    if (this.Data.Take(v.Length).SequenceEqual(v))
                    {
                        this.Extension = ".db2";
                    }
                    else
                    {
                        // Anything starting with the zip signature "PK" is taken as a .g8m
                        // project; other content leaves Extension unchanged.
                        v = Encoding.UTF8.GetBytes("PK");
                        if (this.Data.Take(v.Length).SequenceEqual(v))
                        {
                            this.Extension = ".g8m";
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Test auf NorbeTia 2.0 Tablet Parameterzip
    /// </summary>
    /// <param name="b">Datenarray</param>
    /// <returns>Ergebnis Boolean</returns>
    private bool IstNorbeTia2TabletParameterZip(byte[] b)
    {
        // Returns true only if b is a zip that holds an entry named exactly "NorbeTia.ini" or
        // "Eingabehilfen/SY.xml"; names compare case-sensitively with the full path.
        bool ergebnis = false;
        this.Log.TraceStart();

        try
        {
            this.Log.Information("IstZip");
            // Non-zip data skips the archive check and returns false.
            if (IXRITRA.Funktionen.Dateiformat.IstZIP(ref b))
            {
                using (System.IO.MemoryStream ms = new(b))
                {
                    this.Log.Information("Öffne ZIPArchiv");
                    using (System.IO.Compression.ZipArchive ziparch = new(ms, System.IO.Compression.ZipArchiveMode.Read))
                    {
                        // Prüfe NorbeTia.ini (Tablet Einstellungen)
                        // oder Eingabehilfen/SY.xml (Systeme)
                        ergebnis = ziparch.Entries.Where(x => x.FullName == "NorbeTia.ini").Any();
                        if (!ergebnis)
                            ergebnis = ziparch.Entries.Where(x => x.FullName == "Eingabehilfen/SY.xml").Any();

                        this.Log.Debug($"Ergebnis -> IstNorbeTia2TabletParameterZip{ergebnis}");
                    }
                }
            }
            return ergebnis;
        }
        catch (System.Exception ex)
        {
            // A corrupt archive or any other error is logged and counts as "not a parameter zip".
            _ = this.Log.Error(ex);
            return false;
        }
    }

    /// <summary>
    /// führe den Datenimport aus mittles Daten welche übergeben wurden, u.a.Inforamtione über Eingangsdatei
    /// </summary>
    /// <returns>kein Rückgabewert</returns>
    public async Task DoImportAsync()
    {
        this.Log.TraceStart();

        // Null data returns silently, with no alert.
        if (this.Data == null)
            return;
        if (this.FileName != null)
        {
            // A name without a dot yields one element, so spl.Last() is the whole name;
            // "Tablet.ZIP" gives ["tablet", "zip"] and passes the first test.
            string[] spl = this.FileName.ToLower().Split('.');
            // Parameter ZIPs are recognised only by a .zip file name plus their content; they
            // bypass the extension switch entirely.
            // MainActivity hands the name over without its extension, which then stands in Extension.
            if ((spl.Last().ToLower() == "zip" || this.Extension?.ToLower() == ".zip") && this.IstNorbeTia2TabletParameterZip(this.Data)) // Hat die Datei die Endung ZIP und sind die internen NorbeTia.ini oder Parameter-Zipdatei eines Systems
            {
                // The parameter import ends the method, so the extension switch below never sees
                // these files.
                await Projektmanager.Instanz.Einstellung.ImportNorbeTia2TabletParameterAsync(this.Data, true); // aufrufen Methode dafür
                return;
            }
        }
        // The generated name is passed on to the db2, ASCII and CSV imports.
        if (this.FileName == null)
            this.FileName = DateTime.Now.ToString("dd.MM.yy HH mm ss.");

        // An Extension set by the caller wins over anything the MIME type or content would
        // suggest.
        if (this.Extension == null)
            this.ExtensionInterpretieren();

        this.Log.Debug("Importdatei: " + this.Extension);
        if (!string.IsNullOrWhiteSpace(this.Extension))
        {
            // Matching is exact and case-sensitive, so ".PKT" falls to the default alert.
            switch (this.Extension)
            {
                case ".g8m": // NorbeTia 2.0 PRojetkdateien
                    await this.ImportG8MDateiAsync(this.Data);
                    break;
                case ".db2": //  NorbeTia 2.0 SQLite
                    await Projektmanager.Instanz.ImportDb2Async(this.FileName, this.Data);
                    break;
                case ".txt": // Textdatei
                case ".pkt": // NorbeTia 2.0 Punkte
                    // A false result from the import leads to the unknown-file alert.
                    if (!await Projektmanager.Instanz.ImportAsciiAsync(this.FileName, this.Data))
                        await UserDialogs.Instance.AlertAsync(Konstanten.Texte.ProjekttauswahlUnbekannteImportDatei, string.Empty, Konstanten.Texte.AllgemeinOK);
                    break;
                case ".csv":
                    if (!await Projektmanager.Instanz.ImportCsvAsync(this.FileName, this.Data))
                        await UserDialogs.Instance.AlertAsync(Konstanten.Texte.ProjekttauswahlUnbekannteImportDatei, string.Empty, Konstanten.Texte.AllgemeinOK);
                    break;
                default: // Dateien welche nicht bekannt sind können auch nicht importiert werden
                    await UserDialogs.Instance.AlertAsync(Konstanten.Texte.ProjekttauswahlUnbekannteImportDatei, string.Empty, Konstanten.Texte.AllgemeinOK);
                    break;
            }
        }

        else
            await UserDialogs.Instance.AlertAsync(Konstanten.Texte.ProjekttauswahlUnbekannteImportDatei, string.Empty, Konstanten.Texte.AllgemeinOK);
    }

    private async Task ImportG8MDateiAsync(byte[] data)
    {
        // The progress form is shown for the whole load and is disposed in the finally block, on
        // every path.
        frmProgress frmp = new();
        try
        {
            frmp.Show();
            try
            {
                Project g8m = Project.LadenFürNorbetiaLT(data);
                // A null project ends the import without any message.
                if (g8m != null)
                    await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Projektmanager.Instanz.ErstelleNeuesProjektAsync(g8m, frmp);
                        frmp.Titel = Konstanten.Texte.ProjektauswahlImportGrafikUndPunkte;
                        AudioManager.Beep();
                    });
            }
            catch (Exception ex)
            {
                // Load or creation errors are only logged; the user gets no alert.
                Log.Error(ex, "ImportG8MDatei");
                return;
            }
        }
        finally
        {
            frmp?.Dispose();
        }
    }
}
