/*
 * Collects diagnostic files in a scratch folder under the cache directory, writes a system
 * information text once, and packs the folder into a zip archive. It can also email that archive
 * together with the system text. The usual order is: construct the object, which clears what an
 * earlier run left behind, then add files and folders, then call GetDiagnoseDateiAsync or
 * DiagnosedatenSenden, and finally Dispose. If no network is available, sending switches WiFi on
 * for a while and turns it off again afterwards. Progress is reported through the StatusMeldung
 * event.
 */
using IXRITRA.Funktionen;
using IXRITRA.Funktionen.WebApi.MailClient;
using IXRITRA.XF.Funktionen;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace IXRITRA.XF.Klassen
{
    public class Diagnosedaten : IDisposable
    {
        /// <summary>
        /// Only VersucheInternetzuAktivieren, InternetAktiviert and DiagnosedatenVerpacken are
        /// raised by this class.
        /// </summary>
        public enum Status
        {
            SendeDiagnosedaten,
            DiagnosedatenGesendet,
            VersucheInternetzuAktivieren,
            InternetAktiviert,
            DiagnosedatenVerpacken,
            // Steps the app's settings page names
            VBA,
            ArchivDaten,
            ZielDateien,
            Ordner,
            SendeEMail
        }
        /// <summary>
        /// Raised on the thread that runs the sending or packing method.
        /// </summary>
        public event EventHandler<Status> StatusMeldung;
        /// <summary>
        /// Separates the blocks of the text built by GetSystemInformation.
        /// </summary>
        public const string SEPERATOR = "_____________________________________________________________";
        private string DiagnosedatenDatei { get; }
        private string TempDiagnosedaten { get; }
        public MailAddress Empfänger { get; set; }
        public MailAddress Sender { get; }

        [Serializable]
        public class NetworkAccessException : Exception
        {
            public NetworkAccessException() { }
            public NetworkAccessException(string message) : base(message) { }
            public NetworkAccessException(string message, Exception inner) : base(message, inner) { }
            protected NetworkAccessException(
              SerializationInfo info,
              StreamingContext context) : base(info, context) { }
        }
        /// <summary>
        /// Ensures Systeminformationen.txt is written only once per instance, even if the archive
        /// is requested more than once.
        /// </summary>
        private bool SystemInformationAdded { get; set; } = false;

        /// <summary>
        /// Zusätzliche Systeminformationen, die in den Diagnosedaten hinzugefügt werden.
        /// </summary>
        public List<string> AdditionalSystemInformationText { get; set; } = new List<string>();

        /// <summary>
        /// Pfad zum Programm Ordner
        /// </summary>
        public string AppBaseDataPath { get; set; }

        /// <summary>
        /// Every instance uses the same zip path and the same scratch folder, so creating one
        /// deletes what another instance has collected.
        /// </summary>
        public Diagnosedaten(string AppBaseDataPath)
        {
            this.DiagnosedatenDatei = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "Diagnosedaten.zip");
            this.TempDiagnosedaten = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "Diagnosedaten");
            if (File.Exists(DiagnosedatenDatei))
                File.Delete(DiagnosedatenDatei);
            if (Directory.Exists(TempDiagnosedaten))
                Directory.Delete(TempDiagnosedaten, true);
            Directory.CreateDirectory(TempDiagnosedaten);
            Empfänger = new MailAddress("support@mailhost.example");
            Sender = new MailAddress("noreply@mailhost.example");
            this.AppBaseDataPath = AppBaseDataPath;
        }

        /// <summary>
        /// A source file that does not exist is skipped without an error. If Überschreiben is false
        /// and the target already exists, File.Copy throws an IOException.
        /// </summary>
        public async Task AddFileAsync(string Pfad, bool Überschreiben = true)
        {
            await Task.Run(() =>
            {
                if (File.Exists(Pfad))
                {
                    var ziel = BuildPath(Pfad);
                    Directory.CreateDirectory(Path.GetDirectoryName(ziel));
                    File.Copy(Pfad, ziel, Überschreiben);
                }
            });
        }

        public async Task AddDirectoryAsync(string Pfad, bool Überschreiben = true)
        {
            // A folder that does not exist is skipped. Only the parent of the target is created
            // here; the copy helper fills the target itself.
            if (Directory.Exists(Pfad))
            {
                var ziel = BuildPath(Pfad);
                Directory.CreateDirectory(Path.GetDirectoryName(ziel));
                await IXRITRA.Funktionen.Dateisystem.OrdnerKopierenAsync(Pfad, ziel, Überschreiben);
            }
        }

        /// <summary>
        /// Replace swaps every occurrence of the base path. Example: with AppBaseDataPath
        /// "/data/app", "/data/app/logs/a.txt" maps to TempDiagnosedaten + "/logs/a.txt". Without a
        /// base path only the file name is kept, so files with the same name from different folders
        /// end up at the same target.
        /// </summary>
        private string BuildPath(string Target)
        {
            if (!string.IsNullOrWhiteSpace(AppBaseDataPath))
                return Target.Replace(AppBaseDataPath, TempDiagnosedaten);
            else
                return Path.Combine(TempDiagnosedaten, Path.GetFileName(Target));
        }

        /// <summary>
        /// Runs synchronously and returns a completed task.
        /// </summary>
        private Task AddSystemInformation()
        {
            if (!SystemInformationAdded)
            {
                File.WriteAllText(Path.Combine(TempDiagnosedaten, "Systeminformationen.txt"), GetSystemInformation());
                SystemInformationAdded = true;
            }
            return Task.CompletedTask;
        }

        public async Task<string> GetDiagnoseDateiAsync()
        {
            await AddSystemInformation();
            StatusMeldung?.Invoke(this, Status.DiagnosedatenVerpacken);
            await Task.Run(() =>
            {
                // The true argument puts the folder itself into the archive, so every entry starts
                // with "Diagnosedaten/". The archive must not exist yet: a second call on the same
                // instance throws an IOException because the first archive is still there.
                ZipFile.CreateFromDirectory(TempDiagnosedaten, DiagnosedatenDatei, System.IO.Compression.CompressionLevel.NoCompression, true);
            });
            return DiagnosedatenDatei;
        }

        /// <summary>
        /// Sendet Diagnosedaten per eMail an den Support
        /// </summary>
        /// <param name="Betreff">Betreff der eMail</param>
        public async Task DiagnosedatenSenden(string Betreff)
        {
            // True only when this method switched WiFi on, so the finally block switches it off
            // again without touching a WiFi that the user had enabled.
            bool WiFiDeaktivieren = false;
            try
            {
                // Runs only when there is no connection and WiFi is off. The loop checks up to 11
                // times, one second apart (about 11 seconds), and reports
                // VersucheInternetzuAktivieren after each failed check.
                if (!Netzwerk.IsNetworkConnectionAvailable && !Netzwerk.WIFI.IsWifiEnabled)
                {
                    Netzwerk.WIFI.SetWifiEnabled(true);
                    WiFiDeaktivieren = true;

                    for (int i = 0; i <= 10; i++)
                    {
                        if (Netzwerk.IsNetworkConnectionAvailable)
                        {
                            break;
                        }
                        StatusMeldung?.Invoke(this, Status.VersucheInternetzuAktivieren);
                        await Task.Delay(1000);
                    }
                }

                if (!Netzwerk.IsNetworkConnectionAvailable)
                {
                    // Sending is still attempted after this point, even without a connection.
                    if (WiFiDeaktivieren) Netzwerk.WIFI.SetWifiEnabled(false);
                }

                // Raised whenever this method switched WiFi on, whether or not a connection was
                // reached.
                if (WiFiDeaktivieren) StatusMeldung?.Invoke(this, Status.InternetAktiviert);
                MailMessage message = new MailMessage();
                message.Empfänger = Empfänger;
                message.Sender = Sender;
                message.Betreff = Betreff;
                // The same system text is also written into the archive by GetDiagnoseDateiAsync.
                message.Body = GetSystemInformation();
                var ZipDatei = await GetDiagnoseDateiAsync();
                message.Attachments.Add(new Attachment(ZipDatei));

                var ret = await MailClient.SendMailAsync(message);

                // An error status with recorded exceptions rethrows the latest one. An error
                // status with none recorded ends the method without an exception.
                if (ret == MailClient.eMailResponseStatus.Error)
                {
                    if (MailClient.exceptions.Any())
                        throw MailClient.exceptions.LastOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the rethrown mail exception, reaches the caller wrapped
                // in this exception as its inner exception.
                throw new Exception("Fehler beim Senden der Diagnosedaten.", ex);
            }
            finally
            {
                if (WiFiDeaktivieren) Netzwerk.WIFI.SetWifiEnabled(false);
            }
        }

        public static string TodoistAufbereitung(string Betreff, string Label)
        {
            if (DateTime.Now.Hour < 13)
            {
                Betreff = "<date heute 13:00>@diagnose " + Label + " " + Betreff;
            }
            else
            {
                Betreff = "<date heute 16:00>@diagnose " + Label + " " + Betreff;
            }

            return Betreff;
        }

        /// <summary>
        /// Gibt Informationen zum System zurück.
        /// </summary>
        /// <returns>Systeminformationen</returns>
        public string GetSystemInformation()
        {
            StringBuilder sb = new StringBuilder();

            // The extra lines and their separator appear only when the list is non-null and has
            // entries.
            if (AdditionalSystemInformationText != null && AdditionalSystemInformationText.Any())
            {
                foreach (var item in AdditionalSystemInformationText)
                    sb.AppendLine(item);
                sb.AppendLine(SEPERATOR);
            }

            sb.AppendLine("App-Version: V" + AppInfo.VersionString + " (" + AppInfo.BuildString + ")");

            if (Funktionen.Anwendung.IsPlayStoreInstallation())
            {
                sb.AppendLine("Installations-Quelle: Play-Store");
            }
            else
            {
                sb.AppendLine("Installations-Quelle: IXRITRA-APK");
            }

            sb.AppendLine("InstallationsID: " + Funktionen.Anwendung.InstallationsID());
            sb.AppendLine(SEPERATOR);
            sb.AppendLine("IsWifiEnabled: " + Funktionen.Netzwerk.WIFI.IsWifiEnabled);
            sb.AppendLine("Hat Internet: " + Funktionen.Netzwerk.IsNetworkConnectionAvailable);
            sb.AppendLine(SEPERATOR);
            sb.AppendLine("DeviceType: " + DeviceInfo.DeviceType);
            sb.AppendLine("Idiom: " + DeviceInfo.Idiom);
            sb.AppendLine("Manufacturer: " + DeviceInfo.Manufacturer);
            sb.AppendLine("Model: " + DeviceInfo.Model);
            sb.AppendLine("Name: " + DeviceInfo.Name);
            sb.AppendLine($"Platform: {DeviceInfo.Platform}");
            sb.AppendLine("Version: " + DeviceInfo.VersionString);
            sb.AppendLine(SEPERATOR);

            return sb.ToString();
        }

        /// <summary>
        /// Deletes both the scratch folder and the archive, so a path returned by
        /// GetDiagnoseDateiAsync is no longer valid after this call.
        /// </summary>
        public void Dispose()
        {
            //vorhandene Dateien Löschen
            if (Directory.Exists(TempDiagnosedaten))
                Directory.Delete(TempDiagnosedaten, true);
            if (File.Exists(DiagnosedatenDatei))
                File.Delete(DiagnosedatenDatei);
        }
    }
}
