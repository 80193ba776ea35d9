/*
 * Writes the project as a GM_Projekt XML file. All output goes into a single stack. For each
 * calculation except those of type Dateibeginn, the stack gets a GM_Berechnung that starts with an
 * antenna step built from project parameters, followed by one step per point that has a GNSS_Y
 * value. When a geoid database is given, each point's geoid height is looked up before its GNSS_X
 * and GNSS_Y are replaced by X and Y. Photos become image steps that GetFotos builds from stored
 * blobs; they are gathered in one shared photo calculation, which is appended last if it holds
 * any.
 */
using NorbeTia.Datenbank.GeoId;
using NorbeTia.Datenbank.Projekt;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace NorbeTia.Datenbank.Datenaustausch
{
    public class GM_ProjektXMLExporter : IFileExport
    {
        public string Postfix { get; set; } = "";
        private readonly NorbeTia.Datenbank.Projekt.Projekt Projekt;
        /// <summary>
        /// Optional geoid database; when null, points are exported without a geoid height lookup.
        /// </summary>
        private readonly GeoidDatenbank db;
        public GM_ProjektXMLExporter(NorbeTia.Datenbank.Projekt.Projekt Projekt, GeoidDatenbank db)
        {
            this.Projekt = Projekt;
            this.db = db;
        }

        public string FileExtension => ".XML";

        /// <summary>
        /// Loads the photos stored for a step ID and returns one image step per photo, with the
        /// file name under FOTO and the Base64-encoded bytes under FOTO_BYTES. ID -1 gets the
        /// prefix "P" and every other ID gets "M". A name is the prefix, "-", the project label,
        /// "_", the date as yyyyMMdd, "_", the time as HHmmss and ".jpg", so two photos from the
        /// same second share a name. No photos gives an empty list.
        /// </summary>
        private async Task<List<GM_Berechnungsschritt>> GetFotos(int itmBerechnungsschrittID)
        {
            var ret = new List<GM_Berechnungsschritt>();
            var fotos = await Projekt.Blobs.GetFotos(itmBerechnungsschrittID).ToListAsync();

            if (fotos.Any())
            {
                Konstanten.Logger.Information($"Export->Berechnungsschritt->Fotos {fotos.Count}");

                var imageNames = new List<string>();

                foreach (Blob foto in fotos)
                {
                    string prefix = "M";
                    if (itmBerechnungsschrittID == -1)
                    {
                        prefix = "P";
                    }

                    string imageName = prefix + "-" + this.Projekt.Bezeichnung + "_" + foto.Datum.ToString("yyyyMMdd") + "_" + foto.Datum.ToString("HHmmss") + ".jpg";
                    imageNames.Add(imageName);
                    var imgBerechnungsschritt = new GM_Berechnungsschritt();
                    imgBerechnungsschritt.Typ = ((int)Typdefinitionen.Bild).ToString();
                    imgBerechnungsschritt.WertHinzu("FOTO", imageName);
                    imgBerechnungsschritt.WertHinzu("FOTO_BYTES", Convert.ToBase64String(foto.Data));
                    ret.Add(imgBerechnungsschritt);
                }
            }
            return ret;
        }
        public async Task ExportAsync(string Ziel, string LST)
        {
            Konstanten.Logger.Information("GetXMLDatenaustaustauschAsync");
            // Opens the project when it has no connection yet, since every later read goes through
            // it.
            if (Projekt.cn == null)
            {
                await Projekt.OpenAsync();
            }
            var ret = new GM_Projekt();
            // Overrides the class default "1.00" with the version this exporter writes.
            ret.Formatversion = "1.0.0";
            ret.letzte_Änderung = DateTime.Now;
            ret.Projektname = Projekt.Bezeichnung;

            Konstanten.Logger.Debug("Formatversion " + ret.Formatversion);
            Konstanten.Logger.Debug($"letzte_Änderung {ret.letzte_Änderung}");
            Konstanten.Logger.Debug("Projektname " + ret.Projektname);

            // All calculations share this one stack with index 1.
            var Stapel = new GM_Meßstapel();
            ret.GM_Meßstapelliste.Add(Stapel);
            Stapel.Meßstapelindex = 1;
            Stapel.Datum = DateTime.Now;

            // Collects the photos loaded for ID -1 and every point's photos; it is added to the
            // stack only after the loop, so it comes last.
            var lstFotos = new GM_Berechnung();
            lstFotos.aktiv = true;
            lstFotos.Typ = ((int)Typdefinitionen.Bild).ToString();

            List<GM_Berechnungsschritt> Fotos = await GetFotos(-1);
            if (Fotos != null && Fotos.Any())
            {
                lstFotos.Berechnungsschritte.AddRange(Fotos);
            }

            foreach (Berechnung Berechnung in await Projekt.Berechnungen.GetAllAsync())
            {
                // Calculations of type Dateibeginn are left out entirely, including all of their
                // steps.
                if (Berechnung.TYP != Typdefinitionen.Dateibeginn)
                {
                    var lstBerechnung = new GM_Berechnung();
                    lstBerechnung.aktiv = true;

                    lstBerechnung.Datum = Berechnung.DATUM;
                    // The photo calculation takes the date of each exported calculation in turn
                    // and ends with the last one; with none, it keeps DateTime's default.
                    lstFotos.Datum = Berechnung.DATUM;

                    lstBerechnung.Typ = ((int)Berechnung.TYP).ToString();
                    // Each calculation begins with an antenna step whose four values are read anew
                    // from the project parameters for every calculation.
                    var antennenDatenSchritt = new GM_Berechnungsschritt()
                    {
                        Typ = ((int)Typdefinitionen.Antennenwechsel).ToString(),
                    };
                    antennenDatenSchritt.WertHinzu("GNSS_ANTENNE", (await Projekt.Parameter.GetParameterAsync("Antennen_Bezeichnung", "")).Value);
                    antennenDatenSchritt.WertHinzu("GNSS_SERIENNR", (await Projekt.Parameter.GetParameterAsync("Antennen_Seriennummer", "")).Value);
                    antennenDatenSchritt.WertHinzu("HST", (await Projekt.Parameter.GetParameterAsync("HST", "")).Value);
                    antennenDatenSchritt.WertHinzu("UNDULATIONSTABELLE", (await Projekt.Parameter.GetParameterAsync("Undulationstabelle", "")).Value);
                    lstBerechnung.Berechnungsschritte.Add(antennenDatenSchritt);


                    foreach (var itmBerechnungsschritt in await Projekt.Berechnungsschritte.GetAll(Berechnung))
                    {
                        if (itmBerechnungsschritt.Werte != null)
                        {
                            //Punkte ohne Werte ignorieren
                            if (!itmBerechnungsschritt.Werte.GNSS_Y.HasValue)
                            {
                                Konstanten.Logger.Information($"Export->Berechnungsschritt {itmBerechnungsschritt.Werte.P1}, wird übersrpungen. Feld GNSS* ist NULL");
                                continue;
                            }
                            Konstanten.Logger.Information($"Export->Berechnungsschritt {itmBerechnungsschritt.Werte.P1}");
                            if (db != null)
                            {
                                db.Open();
                                // The geoid height is looked up with GNSS_Y and GNSS_X, so this
                                // must run before those fields are overwritten below.
                                var Hoeh = await db.TabelleGeoId.GetHöheAsync((double)itmBerechnungsschritt.Werte.GNSS_Y.Value, (double)itmBerechnungsschritt.Werte.GNSS_X.Value);
                                itmBerechnungsschritt.Werte.GNSS_GEOID = (decimal?)Hoeh;
                            }

                            // Replaces the GNSS coordinates of the loaded step object with its X
                            // and Y, so GetWerte below sees X and Y in the GNSS fields.
                            itmBerechnungsschritt.Werte.GNSS_X = itmBerechnungsschritt.Werte.X;
                            itmBerechnungsschritt.Werte.GNSS_Y = itmBerechnungsschritt.Werte.Y;

                            var Datensatz = new GM_Berechnungsschritt();
                            Datensatz.Typ = ((int)itmBerechnungsschritt.TYP).ToString();
                            Datensatz.Werte.AddRange(itmBerechnungsschritt.Werte.GetWerte());

                            // Point photos go into the output twice: their names go into this
                            // step's FOTO value and the image steps themselves go into the shared
                            // photo calculation.
                            var Fotos2 = await GetFotos(itmBerechnungsschritt.ID);
                            if (Fotos2.Any())
                            {
                                //Falls mehr als ein Foto, dann FOTO=XXX.jpg*YYYY.jpg etc.
                                var Foto = string.Join("*", Fotos2.Select(x => x.GetWert("FOTO")));
                                Datensatz.WertHinzu("FOTO", Foto);
                                lstFotos.Berechnungsschritte.AddRange(Fotos2);

                            }

                            lstBerechnung.Berechnungsschritte.Add(Datensatz);

                        }
                    }
                    // A calculation is added even when all of its points were skipped; it then
                    // holds only the antenna step.
                    Stapel.GM_Berechnungen.Add(lstBerechnung);
                }
            }

            // The shared lstFotos instance is added once, after the calculations, while photos
            // exist; so project photos are kept in a project without calculations too.
            if (lstFotos.Berechnungsschritte.Any() && !Stapel.GM_Berechnungen.Contains(lstFotos))
            {
                Stapel.GM_Berechnungen.Add(lstFotos);
            }

            // The whole document is serialized in memory first and then written in one call, which
            // replaces any existing file at the target path.
            XmlSerializer ser = new XmlSerializer(ret.GetType());
            using (var m = new MemoryStream())
            {
                ser.Serialize(m, ret);

                File.WriteAllBytes(Ziel, m.ToArray());
            }
        }
    }
}
