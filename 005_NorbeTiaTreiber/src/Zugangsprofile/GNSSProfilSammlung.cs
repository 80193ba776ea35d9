using LiteDB;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NorbeTia.Treiber.Zugangsprofile
{
    /// <summary>
    /// Die gespeicherten Antennen-, APN- und RTK-Profile in der Einstellungsdatenbank.
    /// </summary>
    public class GNSSProfilSammlung
    {
        public ILiteCollection<GNSSProfil> GNSSProfile { get; private set; }
        public ILiteCollection<APNProfil> APNProfile { get; private set; }
        public ILiteCollection<RTKProfil> RTKProfile { get; private set; }

        /// <summary>
        /// Öffnet die Sammlungen. Eine neue Datenbank bekommt die Standardprofile, so wie sie der
        /// Standard-Reset der App herstellt.
        /// </summary>
        public Task LadenAsync(ILiteDatabase cn)
        {
            GNSSProfile = cn.GetCollection<GNSSProfil>(nameof(GNSSProfile));
            APNProfile = cn.GetCollection<APNProfil>(nameof(APNProfile));
            RTKProfile = cn.GetCollection<RTKProfil>(nameof(RTKProfile));

            if (APNProfile.Count() == 0)
                APNProfile.InsertBulk(APNProfil.StandardProfile());
            if (RTKProfile.Count() == 0)
                RTKProfile.InsertBulk(RTKProfil.StandardProfile());

            return Task.CompletedTask;
        }

        /// <summary>
        /// Übernimmt die Profile der alten Ini-Dateien (Inet.ini: APN, RTK.ini: Caster) aus dem
        /// Ordner der Datenbank. Je Abschnitt [Bezeichnung] ein Profil; vorhandene Bezeichnungen
        /// werden überschrieben.
        /// </summary>
        public async Task IniDateiLesenAsync(string dbPath)
        {
            string ordner = Path.GetDirectoryName(dbPath);

            foreach (var (name, werte) in await AbschnitteLesenAsync(Path.Combine(ordner, "Inet.ini")))
            {
                var apn = APNProfile.FindOne(x => x.Bezeichnung == name) ?? new APNProfil { Bezeichnung = name };
                apn.APN = Wert(werte, "APN");
                apn.PIN = Wert(werte, "PIN");
                apn.Benutzername = Wert(werte, "Benutzername");
                apn.Kennwort = Wert(werte, "Kennwort");
                APNProfile.Upsert(apn);
            }

            foreach (var (name, werte) in await AbschnitteLesenAsync(Path.Combine(ordner, "RTK.ini")))
            {
                var rtk = RTKProfile.FindOne(x => x.Bezeichnung == name) ?? new RTKProfil { Bezeichnung = name };
                rtk.IPAdresse = Wert(werte, "IPAdresse");
                rtk.Port = int.TryParse(Wert(werte, "Port"), out int port) ? port : 2101;
                rtk.Mountpoint = Wert(werte, "Mountpoint");
                rtk.Benutzername = Wert(werte, "Benutzername");
                rtk.Kennwort = Wert(werte, "Kennwort");
                RTKProfile.Upsert(rtk);
            }
        }

        private static string Wert(Dictionary<string, string> werte, string schlüssel)
        {
            return werte.TryGetValue(schlüssel, out string wert) ? wert : "";
        }

        private static async Task<List<(string, Dictionary<string, string>)>> AbschnitteLesenAsync(string datei)
        {
            var abschnitte = new List<(string, Dictionary<string, string>)>();
            if (!File.Exists(datei))
                return abschnitte;

            foreach (var roh in await File.ReadAllLinesAsync(datei))
            {
                var zeile = roh.Trim();
                if (zeile.StartsWith("[") && zeile.EndsWith("]"))
                    abschnitte.Add((zeile.Trim('[', ']').Trim(), new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)));
                else if (abschnitte.Any() && zeile.Contains("="))
                    abschnitte.Last().Item2[zeile.Substring(0, zeile.IndexOf('=')).Trim()] = zeile.Substring(zeile.IndexOf('=') + 1).Trim();
            }
            return abschnitte;
        }
    }
}
