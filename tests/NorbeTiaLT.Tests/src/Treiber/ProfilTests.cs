using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LiteDB;
using NorbeTia.Treiber.Zugangsprofile;
using Xunit;

namespace NorbeTiaLT.Tests.Treiber
{
    // Receiver profiles in the settings database (GNSSProfilSammlung), as the app loads and migrates them.
    public class ProfilTests
    {
        [Fact]
        public async Task Neue_Datenbank_bekommt_Standardprofile_und_uebernimmt_die_alten_Ini_Dateien()
        {
            string ordner = Path.Combine(Path.GetTempPath(), "norbetia-profile-" + Path.GetRandomFileName());
            Directory.CreateDirectory(ordner);
            try
            {
                string db = Path.Combine(ordner, "NorbeTiaEinstellungen.liteDb");
                File.WriteAllText(Path.Combine(ordner, "RTK.ini"), "[Eigener Caster]\nIPAdresse = 127.0.0.1\nPort = 2102\nMountpoint = NORB00\nBenutzername = nutzer\nKennwort = geheim\n");
                using (var cn = new LiteDatabase(db))
                {
                    var profile = new GNSSProfilSammlung();
                    await profile.LadenAsync(cn);
                    await profile.IniDateiLesenAsync(db);

                    Assert.Equal(APNProfil.StandardProfile().Count, profile.APNProfile.Count());
                    Assert.Single(profile.APNProfile.FindAll(), x => x.IstLocal);
                    var eigener = profile.RTKProfile.FindOne(x => x.Bezeichnung == "Eigener Caster");
                    Assert.Equal(2102, eigener.Port);
                    Assert.Equal("NORB00", eigener.Mountpoint);
                    // A receiver profile refers to its RTK profile by the int ID the collection gave it.
                    profile.GNSSProfile.Insert(new GNSSProfil { Bezeichnung = "Rover", RTKProfil = eigener.ID });
                }
                using (var cn = new LiteDatabase(db))
                {
                    var profile = new GNSSProfilSammlung();
                    await profile.LadenAsync(cn);
                    var rover = profile.GNSSProfile.FindAll().Single();
                    Assert.Equal("Eigener Caster", profile.RTKProfile.FindOne(x => x.ID == rover.RTKProfil).Bezeichnung);
                    Assert.Equal(RTKProfil.StandardProfile().Count + 1, profile.RTKProfile.Count());
                }
            }
            finally
            {
                Directory.Delete(ordner, true);
            }
        }
    }
}
