/*
 * Keeps single values, such as a licence key, in a key-value store inside the file
 * OfflineBackup.db under the backup path so that they survive outside the app's own storage. Each
 * access first checks file access permission, which is only granted on OS version 11 or later, and
 * then opens the database only for that one call. The shared instance resolves the database path
 * once at construction. Errors are logged and turned into false, default or empty results, so
 * callers never see an exception and can't tell a failure apart from a missing value.
 */
using Serilog;
using System;
using System.Threading.Tasks;
using System.IO;
using IXRITRA.Logging;

using NorbeTiaLT.Einstellungen;

using System.IO.Compression;
using Xamarin.Essentials;

namespace NorbeTiaLT.SicherungUndWiederherstellung
{
    public class OfflineSicherung
    {
        
        /// <summary>
        /// One shared instance created at type initialization; the constructor stays public, so
        /// other instances with their own path lookup are possible.
        /// </summary>
        static public OfflineSicherung Current { get; } = new OfflineSicherung();
        private Serilog.ILogger Log = App.Log.ForContext<OfflineSicherung>();

        private const string constLizenzKey = "LizenzKey";
        private const string constParameterZIPKey = "EinstellungenZIP";

        private Sicherung _sicherung = null;
        private string _datenbankPfad = null;


        public OfflineSicherung()
        {
            _sicherung = new Sicherung();
            // When the backup check fails, the path stays null and every later call depends on the
            // permission check rejecting it first.
            if(_sicherung.CheckUnterstützungDatensicherung()) _datenbankPfad = Path.Combine(_sicherung.GetSicherungsPfad(""), "OfflineBackup.db");
        }

        /// <summary>
        /// Returns true only on version 11 or later and only if all-files access is already granted
        /// or, when BerechtigungErfragen is true, granted after asking the user.
        /// </summary>
        public async Task<bool> BerechtigungVorhandenAsync(bool BerechtigungErfragen = false)
        {
            Log.Information("OfflineSicherung->BerechtigungVorhandenAsync");
            try
            {
                bool Rückgabe = false;
                if (DeviceInfo.Version >= new Version(11, 0))
                {
                    Rückgabe = new IXRITRA.XF.Klassen.AllFilesAccessPermission().RechteVorhanden();
                    // Asks the user only when access is missing and asking was requested; checks
                    // called with false never show a prompt.
                    if (!Rückgabe & BerechtigungErfragen)
                    {
                       Rückgabe = await  new NorbeTiaLT.Klassen.CheckAllFilesBerechtigung().CheckAllFilesAccessAsync();
                    }
                }
                else
                {
                    Log.Information("Berechtigung zur Offline-Sicherung nicht möglich. Frage nach AllFiles Zugriff ist erst ab Android 11 möglich.");
                    Log.Debug("Android Version {0}", DeviceInfo.Version);
                    Rückgabe = false;
                }


                return Rückgabe;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }
        /// <summary>
        /// The type parameter is not used; only the key's existence in the "ohne" store decides the
        /// result.
        /// </summary>
        public async Task<bool> HatValueAsync<T>(string Key)
        {
            try
            {
                Log.Information("OfflineSicherung->HatValueAsync(" + Key + ")");
                if (await BerechtigungVorhandenAsync(false))
                {
                    bool erg = false;
                    // Opens the database per call and disposes it right after the lookup, so no
                    // connection stays open between calls.
                    using (var liteDb = new IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb.GsLiteDatabase(_datenbankPfad))
                    {
                        erg = await liteDb.GetSchlüsselWertSpeicher("ohne").ExistsAsync(Key);
                    }
                    Log.Information(string.Format("{0}->{1}: {2}", nameof(OfflineSicherung), nameof(this.HatValueAsync), erg));
                    return erg;
                }
                else return false;

            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }

        public async Task<T> GetValueAsync<T>(string Key)
        {
            try
            {
                Log.Information("OfflineSicherung->GetValueAsync(" + Key + ")");
                if (await BerechtigungVorhandenAsync(false))
                {
                    T erg;
                    using (var liteDb = new IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb.GsLiteDatabase(_datenbankPfad))
                    {
                        erg = await liteDb.GetSchlüsselWertSpeicher("ohne").GetAsync<T>(Key);
                    }
                    // Logs only whether the value is null, not the value itself.
                    Log.Information(string.Format("{0}->{1}: {2}", nameof(OfflineSicherung), nameof(this.GetValueAsync), erg == null));
                    return erg;
                }
                else return default(T);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return default(T);
            }
        }

        /// <summary>
        /// Writes Value under Key in the "ohne" store and returns the store's success flag, or
        /// false when permission is missing or an exception occurs.
        /// </summary>
        public async Task<bool> SetValueAsync<T>(string Key, T Value)
        {
            try
            {
                Log.Information(string.Format("{0}->{1}({2}, {3})", nameof(OfflineSicherung), nameof(this.GetValueAsync), Key, Value));
                if (await BerechtigungVorhandenAsync(false))
                {
                    bool erg;
                    using (var liteDb = new IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb.GsLiteDatabase(_datenbankPfad))
                    {
                        erg = await liteDb.GetSchlüsselWertSpeicher("ohne").SetAsync<T>(Key, Value);
                    }
                    Log.Information(string.Format("{0}->{1}: {2}", nameof(OfflineSicherung), nameof(this.SetValueAsync), erg));
                    return erg;
                }
                else return false;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }
        public async Task<string> GetLizenzKeyAsync()
        {
            if (await BerechtigungVorhandenAsync(false))
            {
                var erg = await GetValueAsync<string>(constLizenzKey);
                // A missing key gives null here and is normalised to an empty string, so callers
                // only need to check for empty.
                if (erg == null) erg = string.Empty;
                return erg;
            }
            else return string.Empty;
        }

        /// <summary>
        /// Stores the key under constLizenzKey, the same entry GetLizenzKeyAsync reads; false means
        /// no permission or a failed write.
        /// </summary>
        public async Task<bool> SetLizenzKeyAsync(string Value)
        {
            if (await BerechtigungVorhandenAsync(false))
            {
                return await SetValueAsync(constLizenzKey, Value);
            }
            else return false;
        }





    }
}
