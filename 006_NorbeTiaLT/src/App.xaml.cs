using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.DataForm;
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Treiber.GNSS;
using NorbeTia.Treiber.GNSS.GeneralLaser.GRLM;
using NorbeTia.Treiber.Messverfahren;
using NorbeTia.Treiber.NMEA;
using static NorbeTia.Treiber.NMEA.GGA;
using static NorbeTia.Treiber.NMEA.GPSHandler;
using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using NorbeTiaLT.LeicaDisto;
using JallaTia.Data.Datenhaltung.GTG_Auftrag;
using JallaTia.Data.Fremdprogramm;
using IXRITRA.Funktionen;
using IXRITRA.Funktionen.WebApi;
using IXRITRA.Funktionen.WebApi.Lizenz;
using IXRITRA.Logging;
using IXRITRA.XF;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.Funktionen;
using IXRITRA.XF.Klassen;
using SkiaSharp.Extended.Svg;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace NorbeTiaLT
{
    /// <summary>
    /// Interaktionslogik für App.xaml
    /// </summary>
    public partial class App : Application
    {
        public event EventHandler OnResumeEvent;

        public static Serilog.ILogger Log;
        private ImportData ImportData;

        private static WebApiClient _api = null;
        private static LizenzClient _liz = null;

        public static App Instance;


        #region GNSSAntenne
        private NorbeTia.Treiber.GNSS.BasisGNSS _GNSSAntenne;
        public event EventHandler AntenneAusgewählt;

        #endregion

        public static WebApiClient WebApi
        {
            get
            {
                if (_api == null) _api = new WebApiClient();
                var bla = _api.BaseAddress;
                return _api;
            }
        }

        public static LizenzClient LizenzClient
        {
            get
            {
                if (_liz == null)
                {
                    _liz = new LizenzClient();
                }

                return _liz;
            }
        }

        /// <summary>
        /// Order matters: Log is assigned before the first trace, DevExpress is initialised and
        /// Instance set before InitializeComponent and the StartShell are built.
        /// </summary>
        public App(Serilog.ILogger Logger, ImportData ImportData)
        {
            GsControls.StandardSchrift = "DinNextRegular";
            GsControls.StandardSchriftMedium = "DinNextMedium";
            GsControls.FensterHintergrundfarbe = Farben.FensterHintergrundfarbe;

            Current.UserAppTheme = OSAppTheme.Dark;
            Log = Logger;
            Log.TraceStart(".ctor");

            LokaleEinstellungen.SpracheingabeMöglich = Betriebssystem.IsPlayStoreInstalled();

            DevExpress.XamarinForms.CollectionView.Initializer.Init();
            DevExpress.XamarinForms.DataForm.Initializer.Init();
            Instance = this;
            this.ImportData = ImportData;

            InitializeComponent();
            VersionTracking.Track();


            // Any exception from the database default check is ignored, so startup continues
            // regardless.
            try
            {
                CheckDbDefaultsKlasse.CheckDbDefaults();
            }
            catch (Exception e)
            {
            }


            DeviceDisplay.KeepScreenOn = true;
            MainPage = new StartShell();
            // On the very first launch OnStart is called here as well; the blnOnstart flag keeps a
            // second run of the load block from overlapping this one.
            if (VersionTracking.IsFirstLaunchEver) OnStart();
        }

        /// <summary>
        /// Replaces the app-data folder with the contents of Diagnosedaten.zip: deletes every
        /// subfolder and every file except the zip, extracts the entries under "Diagnosedaten/",
        /// then deletes the zip.
        /// </summary>
        private void RestoreDurchführen()
        {
            string Path = IXRITRA.XF.Funktionen.Dateisystem.GetAppdataPath();
            string zielFile = System.IO.Path.Combine(Path, "Diagnosedaten.zip");
            if (File.Exists(zielFile))
            {
                Log.Information("DEBUG Restore");
                foreach (string Verzeichnis in Directory.GetDirectories(IXRITRA.XF.Funktionen.Dateisystem.GetAppdataPath()))
                    Directory.Delete(Verzeichnis, true);

                foreach (string Datei in Directory.GetFiles(IXRITRA.XF.Funktionen.Dateisystem.GetAppdataPath()))
                    if (System.IO.Path.GetFileName(Datei) != "Diagnosedaten.zip")
                        File.Delete(Datei);

                using (ZipArchive archive = ZipFile.OpenRead(zielFile))
                {
                    foreach (ZipArchiveEntry file in archive.Entries)
                    {
                        if (file.FullName.StartsWith("Diagnosedaten/"))
                        {
                            // "Diagnosedaten/" is 14 characters, so "Diagnosedaten/a/b.db" becomes
                            // "a/b.db" relative to the app-data path.
                            string ziel = file.FullName.Remove(0, 14);
                            ziel = System.IO.Path.Combine(Path, ziel);
                            string Verz = System.IO.Path.GetDirectoryName(ziel);
                            if (!Directory.Exists(Verz)) Directory.CreateDirectory(Verz);
                            file.ExtractToFile(ziel, true);
                        }
                    }
                }


                File.Delete(zielFile);
            }
        }

        /// <summary>
        /// Name must be the full manifest resource name in the assembly of the running Application
        /// type; an unknown name gives a null stream, so the copy throws.
        /// </summary>
        public static async Task<byte[]> GetEmbeddedRessourceAsync(String Name)
        {
            var assembly = Application.Current.GetType().GetTypeInfo().Assembly;
            using (Stream msSvg = assembly.GetManifestResourceStream(Name))
            {
                MemoryStream ms = new MemoryStream();
                await msSvg.CopyToAsync(ms);
                ms.Position = 0;
                return await ms.ToArrayAsync();
            }
        }

        /// <summary>
        /// Every access sets LogFile from the current NMEALoggen setting, so switching NMEA logging
        /// takes effect on the next access.
        /// </summary>
        public static NorbeTia.Treiber.Bluetooth.IGsBluetooth Bluetooth
        {
            get
            {
                var g = DependencyService.Get<NorbeTia.Treiber.Bluetooth.IGsBluetooth>();
                if (Projektmanager.Instanz.Einstellung.LokaleEinstellungen.NMEALoggen)
                {
                    string Verz = Pfade.NMEALogDatei;
                    g.LogFile = Verz;
                }
                else
                {
                    g.LogFile = null;
                }

                return g;
            }
        }

        public static GPSEpochenMessung GPSMessung { get; set; }

        public NorbeTia.Treiber.GNSS.BasisGNSS GNSSAntenne
        {
            get => _GNSSAntenne;
            // Leaves the old antenna, subscribes to the new one and creates a fresh GPSEpochenMessung for it.
            // Subscribers to AntenneAusgewählt receive the battery status as the sender argument.
            set
            {
                if (_GNSSAntenne != null)
                {
                    _GNSSAntenne.PropertyChanged -= _GNSSAntenne_PropertyChanged;
                    _GNSSAntenne.GPSHandler.OnEpochComplete -= GPSHandler_OnEpochComplete;
                }
                _GNSSAntenne = value;
                _GNSSAntenne.PropertyChanged += _GNSSAntenne_PropertyChanged;
                _GNSSAntenne.GPSHandler.OnEpochComplete += GPSHandler_OnEpochComplete;
                GPSMessung = new GPSEpochenMessung(GNSSAntenne);
                AntenneAusgewählt?.Invoke(_GNSSAntenne.BatterieStatus, new EventArgs());
            }
        }

        private LeicaDisto.Disto _disto;

        public Disto Disto
        {
            get
            {
                if (_disto == null)
                    _disto = new Disto();
                return _disto;
            }
        }

        private Color _StatusBarColor = Farben.Rot;

        /// <summary>
        /// The field and the shell background change on the calling thread; the event is raised on
        /// the main thread.
        /// </summary>
        public Color StatusBarColor
        {
            get => _StatusBarColor;
            set
            {
                _StatusBarColor = value;
                if (StartShell.Instanz != null) StartShell.Instanz.SetBackgroundColor(value);
                if (OnStatusbarColorChanged != null)
                    MainThread.BeginInvokeOnMainThread(() => OnStatusbarColorChanged(this, value));
            }
        }

        public Action<int> OnBatterieNotification { get; set; }
        public EpochenAbschluss EpochenAbschluss { get; private set; }

        /// <summary>
        /// EpochenAbschluss is stored on the event's thread before the colour is worked out on the
        /// main thread.
        /// </summary>
        private void GPSHandler_OnEpochComplete(object sender, GPSEpocheCompletedEventArgs e)
        {
            EpochenAbschluss = e.Value;
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Antennas without correction data reach orange at best: orange with a fix, red
                // without.
                if (e.Value.HasGPSFix & !GNSSAntenne.UnterstütztKorrekturDaten)
                    StatusBarColor = Farben.Orange;
                else if (!e.Value.HasGPSFix & !GNSSAntenne.UnterstütztKorrekturDaten)
                    StatusBarColor = Farben.Rot;
                else if (GNSSAntenne.UnterstütztKorrekturDaten)
                {
                    if (e.Value.HasGPSFix)
                    {
                        // 0 checks 2D quality and requires a PPS fix; 1 checks 3D quality only.
                        // Any other value leaves the colour unchanged.
                        int KnotenprüfungArt = Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.KQ_prüfen;

                        // True when an IMU is installed but not active; this always blocks green.
                        var odo = e.Value.Imu.Status != EpochenAbschluss.EpochenImu.ImuStatusEnum.Aus &&
                                  !e.Value.Imu.Aktiv;

                        if (KnotenprüfungArt == 0)
                        {
                            if (!odo &&
                                e.Value.FixQuality == FixQualityEnum.GpsFixPPS &&
                                e.Value.Genauigkeiten.KQ2D <=
                                Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.KQ_max)
                            {
                                StatusBarColor = Farben.Grün;
                            } else StatusBarColor = Farben.Orange;
                        }
                        else if (KnotenprüfungArt == 1)
                        {
                            if (!odo &&
                                e.Value.Genauigkeiten.KQ3D <=
                                Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.KQ_max)
                                StatusBarColor = Farben.Grün;
                            else StatusBarColor = Farben.Orange;
                        }
                    }
                    else StatusBarColor = Farben.Rot;
                }
            });
        }


        public event EventHandler<Color> OnStatusbarColorChanged;

        private void _GNSSAntenne_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case (nameof(_GNSSAntenne.AntenneVerbunden)):
                {
                    if (_GNSSAntenne.AntenneVerbunden)
                    {
                        AudioManager.PlayAudio(AudioManager.eAudioFile.Mittel_Hoch);
                    }
                    else
                    {
                        AudioManager.PlayAudio(AudioManager.eAudioFile.Mittel_Tief);
                        // Sets only the shell background, so StatusBarColor keeps its previous
                        // value until the next epoch.
                        if (StartShell.Instanz != null) StartShell.Instanz.SetBackgroundColor(Farben.Rot);
                    }

                    break;
                }
                case nameof(_GNSSAntenne.BatterieStatus):
                {
                    if(GNSSAntenne.BatterieStatus.HasValue && (OnBatterieNotification != null))
                        OnBatterieNotification(GNSSAntenne.BatterieStatus.Value);
                    break;
                }
            }

            // Every property change, handled above or not, is forwarded with the property name as
            // the message and the antenna as sender.
            MessagingCenter.Send(GNSSAntenne, e.PropertyName);
        }

        private bool blnOnstart = false;
        private bool projekteGeladen = false;

        /// <summary>
        /// async void: the platform does not await this. blnOnstart skips the load block while an
        /// earlier run is still in it; the update check runs on every call.
        /// </summary>
        protected override async void OnStart()
        {
            Log.TraceStart(nameof(OnStart));

            if (blnOnstart == false)
            {
                blnOnstart = true;
                try
                {
                    await Projektmanager.Instanz.LadenAsync();
                    projekteGeladen = true;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "OnStart->LadenAsync");
                }

                // A pending import takes precedence; the stored external-program command is only
                // evaluated when there is no import.
                if (ImportData != null) await ImportData.DoImportAsync();
                else if (_TempFremdCommand != null) await FremdProgrammAufrufAuswertenAsync();
                // A failing licence check is logged, so the start still finishes and blnOnstart
                // is reset.
                try
                {
                    await Klassen.Konstanten.Lizenzprüfung.DoLizenzprüfungAsync();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "OnStart->DoLizenzprüfungAsync");
                }
                await new CheckAllFilesBerechtigung().CheckAllFilesAccessAsync();
                blnOnstart = false;
                
                Sprachausgabe.IsEnabled = false;
            }

            await NorbeTiaLT.Klassen.Funktionen.CheckForUpdateAsync((ContentPage)Shell.Current.CurrentPage, false);
        }

#if BLE_TREIBER // tries the GLRM driver, a Bluetooth LE driver that exists nowhere in the repo (README); nothing calls it
        private async Task TreiberTesten()
        {
            // Looks up the RTK profile by its exact Bezeichnung.
            var rtk = Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.RTKProfile.FindOne(x => x.Bezeichnung == "IXRITRA NW");

            var erg = await GLRM.SucheGeräteAsync(rtk, "");
            if (erg.Any())
            {
                var Antenne = erg.FirstOrDefault();
                using (var cts = new CancellationTokenSource())
                using (frmProgress frmp = new frmProgress(cts))
                {
                    if (Antenne != null)
                    {
                        Antenne.ProgressInfo +=
                            (object sender, NorbeTia.Treiber.GNSS.AntennenInfoMeldung e) => frmp.Titel = e.Meldung;
                        if (await Antenne.AntenneVerbindenAsync(cts))
                        {
                            if (await Antenne.IstKorrektKonfiguriertAsync())
                            {
                                if (Antenne.UnterstütztExterneKorrekturDaten)
                                    await Antenne.RTKVerbindenAsync();
                            }
                            else return;
                        }
                        
                        // Also reached when the connection attempt fails; only a configuration
                        // check that returns false ends the method early.
                        Instance.GNSSAntenne = Antenne;
                        frmp.Close();
                        FormularSkyplot frm = new FormularSkyplot();
                        await frm.ShowDialogAsync();
                        await Antenne.AntenneTrennenAsync();
                        frmp.Close();
                    }
                }
            }
        }
#endif

        


        /// <summary>
        /// The platform does not await this; projects are backed up before the parameters.
        /// </summary>
        protected override async void OnSleep()
        {
            Log.TraceStart(nameof(OnSleep));
            await BackupProjekteAsync();
            await BackupParameterAsync();
        }

        public async Task BackupProjekteAsync()
        {
            await Projektmanager.Instanz.ProjekteSichernAsync();
        }
        public async Task BackupParameterAsync()
        {
            await Projektmanager.Instanz.Einstellung.DoBackupAsync();
        }

        /// <summary>
        /// Starts at construction, so the first day-based check needs the app to have been alive
        /// for at least a day.
        /// </summary>
        private DateTime Resume1 = DateTime.UtcNow;

        protected override async void OnResume()
        {
            Log.TraceStart(nameof(OnResume));

            OnResumeEvent?.Invoke(this, new EventArgs());
            NorbeTiaLT.Klassen.Funktionen.CacheNachResumeReset();
            Log.Debug("letztes OnResume Datum {datum} , Differenz zu JETZT {dif} Tage", Resume1, DateTime.UtcNow.Subtract(Resume1).TotalDays );
            // The licence and update checks run at most once per day of resumes; the timestamp is
            // reset before the awaits so that a resume during the checks does not repeat them.
            if (DateTime.UtcNow.Subtract(Resume1).TotalDays >= 1)
            {
                Log.Information("Überprüfe Lizenzsituation, App war länger als ein Tag nicht in Benutzung");
                Resume1 = DateTime.UtcNow;
                await Klassen.Konstanten.Lizenzprüfung.DoLizenzprüfungAsync();
                await NorbeTiaLT.Klassen.Funktionen.CheckForUpdateAsync((ContentPage)Shell.Current.CurrentPage, false);
            }

        }



        public async void PririlorAuftragStarten(string ServerToken, string UserToken, string Auftrag)
        {
            var gfc = new GTG_Fremdprogramm_Command();
            // The order hub's address is a setting (Preferences "PririlorServer").
            gfc.PririlorBaseAdress = Preferences.Get("PririlorServer", "http://127.0.0.1:5000/v2/hub/");
            gfc.UserToken = UserToken;
            gfc.ServerToken = ServerToken;
            gfc.Auftrag = new GTG_Auftrag();
            gfc.Auftrag.AuftragsnummerIntern = Auftrag;
            // Before the projects are loaded (a link at the start) OnStart evaluates the order after loading them;
            // creating the project now would race with the loading of the list.
            if (!projekteGeladen) { Fremdprogramm_Command(gfc); return; }
            await FormularProjektauswahl.Current.ProjektAnlegenAsync(gfc);
        }



        private GTG_Fremdprogramm_Command _TempFremdCommand = null;


        /// <summary>
        /// A null command is ignored and leaves any earlier command in place. The command is only
        /// evaluated during OnStart.
        /// </summary>
        public void Fremdprogramm_Command(GTG_Fremdprogramm_Command cmd)
        {
            Log.TraceStart(nameof(Fremdprogramm_Command));
            if (cmd != null) _TempFremdCommand = cmd;
        }


        private async Task FremdProgrammAufrufAuswertenAsync()
        {
            Log.TraceStart(nameof(FremdProgrammAufrufAuswertenAsync));
            if (_TempFremdCommand == null) return;
            if (_TempFremdCommand.Auftrag != null)
            {
                // The project name is the internal order number minus its first two characters,
                // e.g. "AB1234" matches project "1234". Numbers shorter than two characters throw.
                var p = Projektmanager.Instanz.Projekts.FirstOrDefault(x =>
                    x.Bezeichnung == _TempFremdCommand.Auftrag.AuftragsnummerIntern.Substring(2));

                if (p == null) await FormularProjektauswahl.Current.ProjektAnlegenAsync(_TempFremdCommand);
                else await FormularProjektauswahl.Current.ProjektLadenAsync(p.Bezeichnung);
            }
        }

        public static NorbeTia.Datenbank.Projekt.Projekt Projekt = new NorbeTia.Datenbank.Projekt.Projekt("");
    }
}
