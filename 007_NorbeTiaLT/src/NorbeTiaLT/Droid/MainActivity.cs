using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using NorbeTia.Treiber;
using NorbeTia.Treiber.GNSS;
using NorbeTia.Treiber.Socket;
using NorbeTiaLT.Droid.Klassen;
using NorbeTiaLT.Klassen;
using JallaTia.Data.Datenhaltung.JsonDB;
using JallaTia.Data.Fremdprogramm;
using IXRITRA.Funktionen.CloudSpeicher.MSGraph;
using IXRITRA.Logging;
using IXRITRA.XF.Klassen.Updater;
using IXRITRA.XF.Platform.GoogleAndroid;
using IXRITRA.XF.UserDialogs;
using Microsoft.VisualStudio.Threading;
using Serilog;
using Serilog.Formatting.Log4Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Activity = Android.App.Activity;
using AlertDialog = Android.App.AlertDialog;
using Thread = System.Threading.Thread;

[assembly: Dependency(typeof(NorbeTiaLT.Droid.AndroidNMEAListener))]

namespace NorbeTiaLT.Droid
{
    [Activity(Label = "NorbeTia", Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher_round", Theme = "@style/StartPage", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "norbetia", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
    [IntentFilter(new[] { Intent.ActionSend, Intent.ActionView }, DataSchemes = new[] { "content", "file" }, DataHost = "*", DataMimeType = "*/*", DataPathPatterns = new[] { ".*\\.g8m", ".*\\..*\\.g8m", ".*\\..*\\..*\\.g8m", ".*\\..*\\..*\\..*\\.g8m", ".*\\..*\\..*\\..*\\..*\\.g8m" }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
    public class MainActivity : IxritraMainActivity, IHauptfenster
    {
        public static MainActivity Instanz = null;
        private GSBerechtigungen Rechte = null;

        public override Android.Content.Res.Resources Resources
        {
            get
            {
                if (this._Resources == null)
                {
                    var cfg = new Configuration();
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
                        this._Resources = this.CreateConfigurationContext(cfg).Resources;
                    else
                    {
                        var r = base.Resources;
                        r.UpdateConfiguration(cfg, r.DisplayMetrics);
                        this._Resources = r;
                    }
                }
                return this._Resources;
            }
        }
        private const string _batterieChannelID = "Batteriestatus";
        private Android.Content.Res.Resources _Resources = null;
        internal Serilog.ILogger _silentLogger;

        public Activity activity => this;

        public void AppStarten()
        {
            // ImportData's constructor logs through App.Log, so the logger is set before the intent is read.
            App.Log = GetLogger();
            LoadApplication(new App(App.Log, GetSendToData()));
            App.Instance.AntenneAusgewählt += Instance_AntenneAusgewählt;
            Benachrichtigung.Init();
            VerarbeiteNorbetiaUrl(this.Intent);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");

            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                RequestedOrientation = ScreenOrientation.Portrait; 
            }

            MimetypeExtensionErmittler.Ermitteln();
            Forms.SetFlags("SwipeView_Experimental", "Brush_Experimental");
            Instanz = this;
            Rechte = new GSBerechtigungen();
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.TabLayout;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;


            base.OnCreate(savedInstanceState);
            UserDialogs.Init(() => (Activity)this);
            Forms.Init(this, savedInstanceState);
            FormsMaterial.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            ApkUpdater.Init(AppInfo.PackageName + ".fileprovider");

            var msAuthEinstellungen = new GsGraphClientEinstellungen
            {
                ApplicationId = "<application-id>", RedirectUri = "msauth://" + AppInfo.PackageName,
            };
            msAuthEinstellungen.Scopes.Add(GsGraphClientEinstellungen.OneDriveScope);
            msAuthEinstellungen.Scopes.Add(GsGraphClientEinstellungen.OneDriveAppFolderScope);

            SetTheme(Resource.Style.MainTheme);
            Rechte.Init(this);
            var berechtigungenListe = GSBerechtigungen.NorbeTiaBerechtigungen;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                berechtigungenListe.Add("android.permission.BLUETOOTH_SCAN");
            }
            if (Rechte.RechteÜberprüfenUndGgfSetzen(berechtigungenListe, false))
            {
                // ImportData's constructor logs through App.Log, so the logger is set before the intent is read.
                App.Log = GetLogger();
                var sendData = GetSendToData();

                LoadApplication(new App(App.Log, sendData));
                App.Instance.AntenneAusgewählt += Instance_AntenneAusgewählt;
            }

            Benachrichtigung.Init();

            VerarbeiteNorbetiaUrl(this.Intent);
        }

        private void Instance_AntenneAusgewählt(object sender, EventArgs e)
        {
            App.Instance.GNSSAntenne.PropertyChanged += Battery_GNSSAntenne_PropertyChanged;
        }


        public void Battery_GNSSAntenne_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BatterieStatus")
            {
                if (App.Instance.GNSSAntenne.BatterieStatus.HasValue)
                {
                    Benachrichtigung.ShowBatteryNotification(App.Instance.GNSSAntenne.BatterieStatus.Value);
                }
            }
            else if (e.PropertyName == "AntenneVerbunden")
            {
                if (App.Instance.GNSSAntenne.AntenneVerbunden == false)
                {
                    Benachrichtigung.RemoveBatteryNotification();
                }
            }
        }


        private Serilog.ILogger GetLogger()
        {
            try
            {
                var lc = IxritraLogger.GetIxritraStandardLogConfiguration(Konstanten.Pfade.vLog, "NorbeTiaLT");

                Serilog.Log.Logger = lc.CreateLogger();
                return IXRITRA.Logging.SerilogExtension.Logger;
            }
            catch (Exception)
            {
                // A later start in the same process (a new activity) gets the logger made before: the guard
                // refuses a second one.
                if (IXRITRA.Logging.SerilogExtension.Logger is Serilog.Core.Logger)
                    return IXRITRA.Logging.SerilogExtension.Logger;
                if (_silentLogger == null)
                    _silentLogger = new Serilog.LoggerConfiguration().CreateLogger();
                return _silentLogger;
            }
        }

        private ImportData GetSendToData()
        {
            try
            {
                if (Intent.Action != Intent.ActionSend && Intent.Action != Intent.ActionView)
                    return null;

                var ImportData = new ImportData();

                Android.Net.Uri uri = null;
                if (Intent.Action == Intent.ActionSend)
                {
                    if (Intent.ClipData != null)
                    {
                        if (Intent.ClipData.ItemCount > 0)
                        {
                            var item = Intent.ClipData.GetItemAt(0);
                            uri = item.Uri;
                        }
                    }
                    else
                    {
                        // Direkte Intentausführung
                        var test = Intent.GetByteArrayExtra(Intent.ExtraStream);
                        ImportData.Data = test;
                    }
                }
                else
                {
                    if (Intent.Data == null)
                        return null;
                    uri = Intent.Data;
                }

                if (uri != null)
                {
                    if (uri.Scheme == "norbetia")
                    {
                        // Darf auf keinen Fall importiert werden.
                        return null;
                    }

                    ImportData.MimeType = Intent.Type;

                    ImportData.FileName = GetFileNameFromUri(uri);
                    if (!string.IsNullOrWhiteSpace(ImportData.FileName))
                    {
                        ImportData.Extension = Path.GetExtension(ImportData.FileName);
                        ImportData.FileName = Path.GetFileNameWithoutExtension(ImportData.FileName);
                    }

                    using (var inputStream = ContentResolver.OpenInputStream(uri))
                    using (var memoryStream = new MemoryStream())
                    {
                        inputStream.CopyTo(memoryStream);
                        ImportData.Data = memoryStream.ToArray();
                    }
                }

                return ImportData;
            }
            catch
            {
                return null;
            }
        }

        private string GetFileNameFromUri(Android.Net.Uri uri)
        {
            string fileName = "unbekannt.datei";

            if (uri.Scheme == "content")
            {
                using (var cursor = ContentResolver.Query(uri, null, null, null, null))
                {
                    if (cursor != null && cursor.MoveToFirst())
                    {
                        int nameIndex = cursor.GetColumnIndex(Android.Provider.OpenableColumns.DisplayName);
                        if (nameIndex != -1)
                        {
                            fileName = cursor.GetString(nameIndex);
                        }
                    }
                }
            }
            else if (uri.Scheme == "file")
            {
                fileName = Path.GetFileName(uri.Path);
            }

            return fileName;
        }



        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            Intent = intent;
            VerarbeiteNorbetiaUrl(intent);
            ImportData ImportData = GetSendToData();
            if (ImportData != null)
            {
                var x = Konstanten.JoinableTaskFactory.RunAsync(async () => { await ImportData.DoImportAsync(); });
            }
        }

        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            var exception = new Exception(nameof(TaskSchedulerOnUnobservedTaskException), unobservedTaskExceptionEventArgs.Exception);

            if (App.Log != null)
            {
                App.Log.ForContext<MainActivity>().Error(exception, nameof(TaskSchedulerOnUnobservedTaskException));
            }
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            var exception = new Exception(nameof(CurrentDomainOnUnhandledException), unhandledExceptionEventArgs.ExceptionObject as Exception);
            if (App.Log != null)
            {
                App.Log.ForContext<MainActivity>().Error(exception, nameof(CurrentDomainOnUnhandledException));
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Rechte.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }



        public override void OnBackPressed()
        {
            if (Shell.Current.CurrentPage.GetType() == typeof(Formular.FormularProjektauswahl))
            {
                if (App.Instance.GNSSAntenne != null && App.Instance.GNSSAntenne.AntenneVerbunden == true)
                {
                    using (var builder = new AlertDialog.Builder(this))
                    {
                        builder.SetTitle(NorbeTiaLT.Klassen.Konstanten.Texte.AllgemeinNorbeTiaBeenden);
                        builder.SetMessage(NorbeTiaLT.Klassen.Konstanten.Texte.AllgemeinNorbeTiaBeenden2);

                        builder.SetPositiveButton(NorbeTiaLT.Klassen.Konstanten.Texte.AllgemeinJa, ((sender, args) =>
                        {
                            FinishAffinity();
                        }));

                        builder.SetNegativeButton(NorbeTiaLT.Klassen.Konstanten.Texte.AllgemeinNein, (sender, args) =>
                        {
                        });

                        var dialog = builder.Create();

                        dialog.Show();
                    }
                    return;
                }
                FinishAffinity();
            }
            base.OnBackPressed();

        }

        protected override void OnResume()
        {
            base.OnResume();

            if (this.Intent != null && this.Intent.HasExtra("GTG_Fremdprogramm_Command"))
            {
                var command = this.Intent.GetStringExtra("GTG_Fremdprogramm_Command");
                byte[] commandBytes = System.Text.Encoding.UTF8.GetBytes(command);
                GTG_Fremdprogramm_Command cmd = JsonDatenSpeicherung.FromByte<GTG_Fremdprogramm_Command>(ref commandBytes);

                if (cmd != null)
                {
                    App.Instance.Fremdprogramm_Command(cmd);
                }
            }
        }

        private void VerarbeiteNorbetiaUrl(Intent intent)
        {
            if (intent == null)
                return;

            if (intent.Action == Intent.ActionView && intent.Data != null && intent.Data.Scheme == "norbetia")
            {
                var serverToken = intent.Data.GetQueryParameter("servertoken");
                var userToken = intent.Data.GetQueryParameter("usertoken");
                var auftrag = intent.Data.GetQueryParameter("auftrag");

                if (App.Instance != null)
                {
                    // Lass die App entscheiden, wann das URI geladen wird
                    App.Instance.PririlorAuftragStarten(serverToken, userToken, auftrag);
                }
            }
        }

    }

    public class AndroidNMEAListener : Java.Lang.Object, ILocationListener, iInternGNSS, IOnNmeaMessageListener
    {
        LocationManager loc;
        public event EventHandler<TextEmpfangenEventHandler> TextEmpfangen;
        public AndroidNMEAListener()
        {

        }
        public void StartNMEA()
        {
            loc = MainActivity.Instanz.GetSystemService("location") as LocationManager;
            loc.AddNmeaListener(this);
            var provider = LocationManager.GpsProvider;
            loc.RequestLocationUpdates(provider, 1000, 0, this);
        }

        public void StopNMEA()
        {
            loc.RemoveUpdates(this);
            loc.RemoveNmeaListener(this);
        }

        public void OnNmeaMessage(string message, long timestamp)
        {
            if (TextEmpfangen != null)
            {
                TextEmpfangen(this, new TextEmpfangenEventHandler(message));
            }
        }

        public void OnNmeaReceived(long timestamp, string nmea)
        {
            if (TextEmpfangen != null)
            {
                TextEmpfangen(this, new TextEmpfangenEventHandler(nmea));
            }
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {

        }

        public void OnProviderDisabled(string provider)
        {

        }

        public void OnProviderEnabled(string provider)
        {

        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {

        }
    }

    public class CustomSwitchCellRenderer : SwitchCellRenderer
    {
        public CustomSwitchCellRenderer()
        {
        }
    }
}
