/*
 * Holds the app-wide settings: input helpers, GNSS and laser distance settings, GNSS profiles and
 * the geoid undulation tables keyed by name. LadenAsync records the settings folder as Pfad. Only
 * when that folder exists does it load each settings part from Programmeinstellungen.CnKonfig and
 * then scan the Undulationstabellen subfolder. VerschmelzenAsync opens the settings database in a
 * second folder and reads its parts into temporary objects. ParameterVerschmelzenOptionen then
 * merges them into the live ones, and the profile collections are replaced as a whole when that
 * option is set. AddUndulationsaTabelle writes a new table file into the same subfolder and
 * registers it, so LadenAsync must set Pfad first.
 */
using NorbeTia.Datenbank.GeoId;
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Formeln;
using NorbeTia.Treiber.Zugangsprofile;
using NorbeTiaLT.Einstellungen.Eingabehilfen;
using NorbeTiaLT.Einstellungen.Eingabehilfen.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace NorbeTiaLT.Einstellungen
{
    /// <summary>
    /// Allgemeine Einstellungen
    /// </summary>
    public class Globalparameter
    {
        /// <summary>
        /// Gibt es alle Eingabehilfen an.
        /// </summary>
        public Eingabehilfen.Eingabehilfen Eingabehilfen { get; set; } = new Eingabehilfen.Eingabehilfen();

        /// <summary>
        /// Einstellungen für GNSS
        /// </summary>
        public GNSS_AllgemeineEinstellungen GNSS { get; set; } = new GNSS_AllgemeineEinstellungen();

        /// <summary>
        /// Einstellungen für LaserDistanzer
        /// </summary>
        public LaserDistanz_AllgemeineEinstellungen LaserDistanzer { get; set; } = new LaserDistanz_AllgemeineEinstellungen();

        /// <summary>
        /// Undulationstabellen mit denen "gerechnet" werden.
        /// </summary>
        public Dictionary<string, GeoidDatenbank> GeoidDatenbanken { get; set; } = new Dictionary<string, GeoidDatenbank>();

        /// <summary>
        /// GNSS-Profile (APN- und Antennenprofile)
        /// </summary>
        public GNSSProfilSammlung GNSSProfile { get; set; } = new GNSSProfilSammlung();

        /// <summary>
        /// Settings folder passed to LadenAsync; it stays null until then, and every undulation
        /// table path is built from it.
        /// </summary>
        private string _Pfad;

        public Globalparameter()
        {
        }

        public string Pfad => _Pfad;

        /// <summary>
        /// Path.Combine throws ArgumentNullException while Pfad is still null, so this property is
        /// only usable after LadenAsync.
        /// </summary>
        private string UndulationstabellenOrdner => System.IO.Path.Combine(Pfad, "Undulationstabellen");

        /// <summary>
        /// Methode zum laden.
        /// </summary>
        /// <param name="PfadZuParameter">Pfad zu Einstellungen.</param>
        public async Task LadenAsync(String PfadZuParameter)
        {
            // Pfad is stored before the existence check, so it is set even when the folder is
            // missing and nothing else gets loaded.
            _Pfad = PfadZuParameter;

            if (Directory.Exists(PfadZuParameter))
            {
                // Eingabehilfen
                Eingabehilfen.Laden(Programmeinstellungen.CnKonfig);

                // GNSS
                await GNSS.LadenAsync(Programmeinstellungen.CnKonfig);

                // Lasereinstellungen.
                await LaserDistanzer.LadenAsync(Programmeinstellungen.CnKonfig);

                await GNSSProfile.LadenAsync(Programmeinstellungen.CnKonfig);

                // Runs after Eingabehilfen.Laden, so LoadObjektArten receives the already filled
                // instance.
                ExtensionEingabehilfenObjektart.LoadObjektArten(Eingabehilfen);

                // Tables are scanned last, from the Undulationstabellen subfolder of the path just
                // stored.
                UndulationsTabellenLaden();
            }
        }

        /// <summary>
        /// Methode für verschmelzen.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task VerschmelzenAsync(String PfadZuTmpParameter, ParameterVerschmelzenOptionen optionen)
        {
            if (optionen == null)
                throw new ArgumentNullException(nameof(optionen));

            if (Directory.Exists(PfadZuTmpParameter))
            {

                // The temporary folder must contain NorbeTiaEinstellungen.liteDb; the connection
                // is disposed once all parts have been read.
                using (var cn = new NorbeTia.Datenbank.NorbeTiaEinstellungenLiteDB(System.IO.Path.Combine(PfadZuTmpParameter, "NorbeTiaEinstellungen.liteDb")))
                {
                    var hilfe = new Eingabehilfen.Eingabehilfen();
                    hilfe.Laden(cn);
                    // Each part is read into a fresh object from the temporary database and passed
                    // first, with the live part second, to optionen.Merge.
                    optionen.Merge(hilfe, Eingabehilfen);

                    var tmpgnss = new GNSS_AllgemeineEinstellungen();
                    await tmpgnss.LadenAsync(cn);
                    optionen.Merge(tmpgnss, GNSS);

                    // Profiles are always read from the temporary database but only applied when
                    // APN_und_Antennenprofile is set; then both live collections are emptied and
                    // refilled with all entries from the other database, replacing rather than
                    // merging.
                    var tmpProfile = new GNSSProfilSammlung();
                    await tmpProfile.LadenAsync(cn);
                    if (optionen.APN_und_Antennenprofile)
                    {
                        GNSSProfile.RTKProfile.DeleteAll();
                        GNSSProfile.APNProfile.DeleteAll();
                        GNSSProfile.RTKProfile.InsertBulk(tmpProfile.RTKProfile.FindAll());
                        GNSSProfile.APNProfile.InsertBulk(tmpProfile.APNProfile.FindAll());
                    }

                    // Rescans the Undulationstabellen folder under Pfad, not the temporary folder;
                    // names already registered are left unchanged.
                    UndulationsTabellenLaden();
                }
            }

        }


        /// <summary>
        /// Findet eine Eingabehilfe_SY für die Punktart
        /// </summary>
        public Eingabehilfe_SY GetSy(string Code)
        {
            // Returns the first entry whose SY equals Code exactly.
            return Eingabehilfen.SY.FindOne(x => x.SY == Code);
        }

        /// <summary>
        /// Fügt eine Undulationstabelle hinzu.
        /// </summary>
        public void AddUndulationsaTabelle(string Bezeichnung, byte[] Data)
        {
            // Appends .db unless the name already ends with it in any letter case: "Bayern"
            // becomes "Bayern.db", while "Bayern.DB" stays as it is.
            if (Bezeichnung.ToLower().EndsWith(".db") != true)
                Bezeichnung = Bezeichnung + ".db";

            if (Directory.Exists(UndulationstabellenOrdner) == false)
                Directory.CreateDirectory(UndulationstabellenOrdner);

            var FN = System.IO.Path.Combine(UndulationstabellenOrdner, Bezeichnung);

            // An existing file with the same name is overwritten.
            File.WriteAllBytes(FN, Data);

            GeoidDatenbank geoidDatenbank = new GeoidDatenbank(FN);

            // If a table with the same Name is already registered, the old instance stays in the
            // dictionary and the new one is dropped.
            if (GeoidDatenbanken.ContainsKey(geoidDatenbank.Name) == false)
                GeoidDatenbanken.Add(geoidDatenbank.Name, geoidDatenbank);

        }


        /// <summary>
        /// Registers each .db file directly inside the tables folder, comparing the extension
        /// case-insensitively and skipping subfolders; entries are only added, never removed, so
        /// repeated calls add only new names.
        /// </summary>
        private void UndulationsTabellenLaden()
        {
            if (Directory.Exists(UndulationstabellenOrdner))
            {
                var Files = Directory.GetFiles(UndulationstabellenOrdner);
                foreach (var item in Files)
                {
                    if (item != null)
                    {
                        if (Path.GetExtension(item).ToLower() == ".db")
                        {
                            var geoidDatenbank = new GeoidDatenbank(item);
                            if (GeoidDatenbanken.ContainsKey(geoidDatenbank.Name) == false)
                                GeoidDatenbanken.Add(geoidDatenbank.Name, geoidDatenbank);
                        }
                    }
                }
            }
        }


    }
}
