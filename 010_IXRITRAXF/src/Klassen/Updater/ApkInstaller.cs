/*
 * Handles self-updates of an app installed outside the Play Store. A JSON file on the download
 * server holds the newest version code, and it is compared with the installed build number. If
 * that code is higher, the update is either downloaded to the app data folder with a progress form
 * and handed to the platform installer, or only the download URL is handed over, depending on the
 * static InstallationsModus. A date stored in Preferences limits automatic checks to at most one
 * per day, and manual checks bypass that limit.
 */
using IXRITRA.Logging;
using IXRITRA.XF.Funktionen;
using IXRITRA.XF.Funktionen.Interfaces;
using IXRITRA.XF.Forms.Progress;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IXRITRA.XF.Klassen.Updater
{


    /// <summary>
    /// Pairs the installed version with the version described by the server.
    /// </summary>
    public class ApkUpdateInfo
    {
        internal ApkUpdateInfo(ApkVersionInfo aktuelleVersion, ApkVersionInfo neueVersion)
        {
            this.aktuelleVersion = aktuelleVersion;
            this.neueVersion = neueVersion;
        }

        public ApkVersionInfo aktuelleVersion { get; }
        public ApkVersionInfo neueVersion { get; }

        public bool UpdateVerfügbar
        {
            get
            {
                // Only the version codes are compared; the version names play no part.
                return this.aktuelleVersion.KönnteUpdateSein(this.neueVersion);
            }
        }
    }
    public class ApkUpdater : IUpdater
    {
        private readonly ILogger Logger = Log.Logger.ForContext<ApkUpdater>();
        /// <summary>
        /// URL zum Server. 
        /// Standard: https://downloads.example/dl
        /// </summary>
        public string ServerBasePath { get; set; } = "https://downloads.example/dl/";

        private string ServerDirectory
        {
            get => ServerBasePath + AppInfo.PackageName;
        }

        private string ServerJSON { get => ServerDirectory + "/info.json"; }

        /// <summary>
        /// Static, so the setting applies to every ApkUpdater instance.
        /// </summary>
        public static InstallationsModus InstallationsModus { get; set; } = Klassen.Updater.InstallationsModus.WebBrowser;

        public string DownloadUrl
        {
            get
            {
                // The package name and the app name are appended to the query exactly as they are.
                return ServerBasePath + "download.php?PackageName=" + AppInfo.PackageName + "&AppName=" + AppInfo.Name;
            }
        }

        public static void Init(string fileProviderAuthorities)
        {
            DependencyService.Get<IApkInstaller>().Init(fileProviderAuthorities);
        }

        public static bool KannApkInstallieren()
        {
            return DependencyService.Get<IApkInstaller>().KannApkInstallieren();
        }

        public static async Task<bool> NachBerechtigungenFragenAsync()
        {
            return await DependencyService.Get<IApkInstaller>().NachBerechtigungenFragenAsync();
        }

        public static bool BerechtigungInstallationUnbekannterAppsErteilen()
        {
            return DependencyService.Get<IApkInstaller>().BerechtigungInstallationUnbekannterAppsErteilen();
        }

        public bool AutomatischUpdatePrüfung
        {
            get
            {
                // Stores a date rather than a flag. When nothing is stored, the default of
                // yesterday makes the getter return true. Setting false stores today, which blocks
                // checks for the rest of the day; setting true stores yesterday. Example: set
                // false on the 5th, it returns false all of that day and true from the 6th.
                if (DateTime.Today > Preferences.Get("AutomatischeUpdateprüfung", DateTime.Today.AddDays(-1)))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (value)
                    Preferences.Set("AutomatischeUpdateprüfung", DateTime.Today.AddDays(-1));
                else
                    Preferences.Set("AutomatischeUpdateprüfung", DateTime.Today);
            }
        }

        public async Task<ApkUpdateInfo> IstUpdateVerfügbar()
        {
            Logger.TraceStart();
            ApkVersionInfo ServerInfo;
            // Without braces, the using covers only the next statement, so the Downloader is
            // disposed right after the JSON has been read.
            using (var dl = new Downloader())

                ServerInfo = (ApkVersionInfo)JsonSerializer.Deserialize(await dl.DownloadStringAsync(ServerJSON), typeof(ApkVersionInfo));

            ApkVersionInfo Aktuell = new ApkVersionInfo();
            // Expects a numeric build string; anything else makes Convert.ToInt32 throw a
            // FormatException.
            Aktuell.versionCode = Convert.ToInt32(AppInfo.BuildString);
            Aktuell.versionName = AppInfo.VersionString;


            var ret = new ApkUpdateInfo(Aktuell, ServerInfo);
            Logger.Information("Update verfügbar: {@0}", ret);

            return ret;
        }

        /// <summary>
        /// Installs without asking the user. With no network it does nothing, and when there is no
        /// update it blocks automatic checks for the rest of today.
        /// </summary>
        public async Task UpdateInstallierenAsync()
        {
            Logger.TraceStart();

            Logger.Debug("IsNetworkConnectionAvailable {0}", Netzwerk.IsNetworkConnectionAvailable);
            Logger.Debug("DownloadUrl {0}", DownloadUrl);
            if (Netzwerk.IsNetworkConnectionAvailable)
            {
                var itm = await IstUpdateVerfügbar();
                Logger.Debug("DowloadItem {@0}", itm);
                if (itm.UpdateVerfügbar)
                {
                    if (InstallationsModus == InstallationsModus.APK)
                    {
                        bool hatBerechtigung = DependencyService.Get<IApkInstaller>().KannApkInstallieren();
                        if (!hatBerechtigung)
                        {
                            hatBerechtigung = await DependencyService.Get<IApkInstaller>().NachBerechtigungenFragenAsync();
                        }
                        // If permission is still denied after asking, the method returns without a
                        // message.
                        if (!hatBerechtigung)
                        {
                            return;
                        }


                        var tmp = Path.Combine(Funktionen.Dateisystem.GetAppdataPath(), "Update.apk");
                        // Removed first because FileMode.CreateNew throws if the file already
                        // exists.
                        if (File.Exists(tmp))
                            File.Delete(tmp);

                        using (var frm = new frmProgress())
                        {
                            frm.Show("Update wird heruntergeladen");
                            // The stream is closed before installing, so the installer receives a
                            // fully written file.
                            using (var fs = new FileStream(tmp, FileMode.CreateNew))
                            {
                                await frm.DownloadDataAsync(DownloadUrl, fs);
                            }
                            frm.Close();
                        }
                        Logger.Information("Download abgeschlossen");
                        await DependencyService.Get<IApkInstaller>().InstallAppAsync(tmp, InstallationsModus);
                    }
                    else
                    {
                        // In other modes only the URL is passed, and the platform installer
                        // handles the download.
                        await DependencyService.Get<IApkInstaller>().InstallAppAsync(DownloadUrl, InstallationsModus);
                    }
                }
                else
                {
                    AutomatischUpdatePrüfung = false;
                }
            }
        }
        /// <summary>
        /// Checks in this order: Play Store installation, then network, then the daily limit, which
        /// a manual call bypasses. After that it asks the user and installs the same way as
        /// UpdateInstallierenAsync. Only a manual call shows messages for the Play Store case and
        /// for having no update.
        /// </summary>
        public async Task UpdateprüfenUndAutomatischInstallierenAsync(bool ManuellesUpdate = false)
        {
            Logger.TraceStart();
            Logger.Debug("ManuellesUpdate {0}", ManuellesUpdate);
            Logger.Debug("IsPlayStoreInstallation {0}", Funktionen.Anwendung.IsPlayStoreInstallation());
            Logger.Debug("IsNetworkConnectionAvailable {0}", Netzwerk.IsNetworkConnectionAvailable);
            try
            {

                if (IXRITRA.XF.Funktionen.Anwendung.IsPlayStoreInstallation())
                {

                    Logger.Information("Die App ist eine PlayStore-Installation. Ein externes Update wird nicht durchgeführt.");
                    if (ManuellesUpdate)
                        await Shell.Current.CurrentPage.DisplayAlert(string.Empty, "Diese Funktion ist deaktiviert, da die App über den PlayStore installiert wurde.", "OK");
                }
                else if(!Netzwerk.IsNetworkConnectionAvailable)
                {

                    Logger.Information("Keine Internetverbindung vorhanden. Ein externes Update wird nicht durchgeführt.");
                }
                else
                {
                    if (ManuellesUpdate || AutomatischUpdatePrüfung)
                    {
                        Logger.Information("Führe Update durch.");
                        Logger.Information($"Update Manuell: {ManuellesUpdate}");
                        if ((await IstUpdateVerfügbar()).UpdateVerfügbar)
                        {
                            // On an automatic check, declining means "ask later"; on a manual
                            // check it is a plain "No".
                            var abbruchText = "Später nachfragen...";
                            if (ManuellesUpdate)
                                abbruchText = "Nein";
                            if (!await Shell.Current.CurrentPage.DisplayAlert(String.Empty, "Es ist ein Update vorhanden. Möchten Sie es herunterladen und installieren?", "Ja", abbruchText))
                            {
                                Logger.Information("Automatisches Update später durchführen.");
                                // Declining blocks automatic checks until tomorrow.
                                AutomatischUpdatePrüfung = false;
                            }
                            else
                            {

                                if (InstallationsModus == InstallationsModus.APK)
                                {
                                    bool hatBerechtigung = DependencyService.Get<IApkInstaller>().KannApkInstallieren();
                                    if (!hatBerechtigung)
                                    {
                                        hatBerechtigung = await DependencyService.Get<IApkInstaller>().NachBerechtigungenFragenAsync();
                                    }
                                    if (!hatBerechtigung)
                                    {
                                        return;
                                    }

                                    var tmp = Path.Combine(Funktionen.Dateisystem.GetAppdataPath(), "Update.apk");
                                    if (File.Exists(tmp))
                                        File.Delete(tmp);
                                    
                                    using (var frm = new frmProgress())
                                    {
                                        frm.Show("Update wird heruntergeladen");
                                        using (var fs = new FileStream(tmp, FileMode.CreateNew))
                                        {
                                            await frm.DownloadDataAsync(DownloadUrl, fs);
                                        }
                                        frm.Close();
                                    }
                                    await DependencyService.Get<IApkInstaller>().InstallAppAsync(tmp, InstallationsModus);
                                }
                                else
                                {
                                    await DependencyService.Get<IApkInstaller>().InstallAppAsync(DownloadUrl, InstallationsModus);
                                }
                            }
                        }
                        else
                        {
                            Logger.Information("Kein Update vorhanden.");
                            if (ManuellesUpdate)
                            {
                                await Shell.Current.CurrentPage.DisplayAlert(String.Empty, "Sie verwenden bereits die aktuellste Version.", "OK");
                                // Stores yesterday, so the next automatic check is not held back
                                // by the daily limit.
                                AutomatischUpdatePrüfung = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "");
                // A 404 from the server is logged and otherwise ignored. The exact type comparison
                // means subclasses of WebException go to the else branch. Other errors are shown
                // to the user only on a manual call or when a debugger is attached.
                if (ex.GetType() == typeof(WebException) && (((WebException)ex).Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
                {

                }
                else
                    if (ManuellesUpdate || Debugger.IsAttached)
                    await Shell.Current.CurrentPage.DisplayAlert(String.Empty, ex.ToString(), "OK");
            }
        }
    }



    [Serializable]
    public class ApkVersionInfo
    {
        public int versionCode { get; set; }
        public string versionName { get; set; }
        /// <summary>
        /// Equal to the file name that ServerJSON appends as a literal.
        /// </summary>
        public const string NameAufServer = "info.json";

        /// <summary>
        /// True only when the server code is strictly higher. Example: installed 41 and server 42
        /// gives true; 42 and 42 gives false.
        /// </summary>
        public Boolean KönnteUpdateSein(ApkVersionInfo Neu)
        {
            if (this.versionCode < Neu.versionCode)
                return true;
            else
                return false;
        }
    }
}
