/*
 * Writes the project's points as a Kivid field export XML file. For each calculation other than
 * type Dateibeginn, every step whose values have a GNSS_Y becomes one Punkt named after P1, with
 * one Lage from X and Y and one Hoehe from Z. The result is serialized in memory and written to
 * the target path, replacing any existing file.
 */
using NorbeTia.Datenbank.Projekt;
using System.Threading.Tasks;

namespace NorbeTia.Datenbank.Datenaustausch.Kivid
{
    using NorbeTia.Datenbank.GeoId;
    using System.IO;
    using System.Xml.Serialization;

    public class KividXmlExporter : IFileExport
    {
        public string Postfix { get; set; } = "";
        private readonly NorbeTia.Datenbank.Projekt.Projekt Projekt;
        public KividXmlExporter(NorbeTia.Datenbank.Projekt.Projekt Projekt, GeoidDatenbank db)
        {
            this.Projekt = Projekt;
        }
        public string FileExtension => ".XML";

        public async Task ExportAsync(string Ziel, string LST)
        {
            Konstanten.Logger.Information("KividXmlExporter->ExportAsync");
            // Opens the project when it has no connection yet.
            if (Projekt.cn == null)
            {
                await Projekt.OpenAsync();
            }

            var ret = new KividFeldExport();

            foreach (Berechnung Berechnung in await Projekt.Berechnungen.GetAllAsync())
            {
                // Dateibeginn calculations and all of their steps are left out.
                if (Berechnung.TYP != Typdefinitionen.Dateibeginn)
                {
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

                            // Each exported step gives one point with exactly one position and one
                            // height; the Lage Name and both Stufe values keep their class
                            // defaults.
                            var Datensatz = new Punkt();
                            var LageElement = new Lage();
                            var HoeheElement = new Hoehe();

                            // GNSS_Y only decides whether a step is exported; the coordinates come
                            // from X and Y, not from the GNSS fields.
                            LageElement.X = System.Convert.ToDecimal(itmBerechnungsschritt.Werte.X);
                            LageElement.Y = System.Convert.ToDecimal(itmBerechnungsschritt.Werte.Y);
                            // A missing Z stays null and is written as an empty (nil) Z, not as 0.
                            HoeheElement.Z = itmBerechnungsschritt.Werte.Z;
                            Datensatz.Name = itmBerechnungsschritt.Werte.P1;
                            Datensatz.Lagen.Add(LageElement);
                            Datensatz.Hoehen.Add(HoeheElement);

                            // Points are written in the order of the calculations and then of
                            // their steps.
                            ret.Punktdaten.Punkte.Add(Datensatz);
                        }
                    }
                }
            }

            XmlSerializer ser = new XmlSerializer(ret.GetType());
            using (var m = new MemoryStream())
            {
                ser.Serialize(m, ret);
                File.WriteAllBytes(Ziel, m.ToArray());
            }
        }
    }
}
