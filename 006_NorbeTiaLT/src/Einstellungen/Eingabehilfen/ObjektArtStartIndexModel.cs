/*
 * Holds the starting new-point number for each object type as a settings model. `Load` copies the
 * seven values from the global GNSS parameters. `SpeicherObjektArtIndex` writes them back and
 * reloads the object types of the input helpers. `ToList` turns them into entries with a display
 * name, a key and a start number. The private constructor means instances come only from `Load`.
 */
using System;
using System.Collections.Generic;
using NorbeTiaLT.Klassen;

namespace NorbeTiaLT.Einstellungen.Eingabehilfen
{
    public class ObjektArtStartIndexModel
    {
        #region Properties

        /// <summary>
        /// The attribute gives each value an order number and a caption. The numbers run 0 to 3 and
        /// then 5 to 7, with no 4.
        /// </summary>
        [EingabehilfeEditor(0, "allgemein", typeof(int))]
        public int allgemein { get; set; } = -1;
        [EingabehilfeEditor(1, "wegfallende topogr. Pkte", typeof(int))]
        public int wegfallende_Topografische_Punkte { get; set; } = -1;
        [EingabehilfeEditor(2, "Topogr. Pkte", typeof(int))]
        public int Topografische_Punkte { get; set; } = -1;
        [EingabehilfeEditor(3, "AX_Aufnahmepunkt", typeof(int))]
        public int AX_Aufnahmepunkt { get; set; } = -1;
        [EingabehilfeEditor(5, "AX_BesondererGebaeudepunkt", typeof(int))]
        public int AX_BesondererGebaeudepunkt { get; set; } = -1;
        [EingabehilfeEditor(6, "AX_BesondererTopographischerPunkt", typeof(int))]
        public int AX_BesondererTopographischerPunkt { get; set; } = -1;
        [EingabehilfeEditor(7, "AX_Grenzpunkt", typeof(int))]
        public int AX_Grenzpunkt { get; set; } = -1;

        /// <summary>
        /// Private, so code outside this class obtains instances through `Load`.
        /// </summary>
        private ObjektArtStartIndexModel()
        {
        }

        /// <summary>
        /// Reads the project manager's current settings on every access, not a value captured once.
        /// </summary>
        private static Einstellungen.Globalparameter Globalparameter => NorbeTiaLT.Klassen.Projektmanager.Instanz.Einstellung.Globalparameter;

        #endregion
        #region Methods

        public static ObjektArtStartIndexModel Load()
        {
            ObjektArtStartIndexModel Model = new ObjektArtStartIndexModel();
            // Assignments run in order, so if one throws, the properties already copied keep their
            // values, the rest stay at -1, and the error is ignored.
            try
            {
                Model.allgemein = Globalparameter.GNSS.Neupunktnummer_allgemein;
                Model.wegfallende_Topografische_Punkte = Globalparameter.GNSS.Neupunktnummer_WegfallendeTopografischePunkte;
                Model.Topografische_Punkte= Globalparameter.GNSS.Neupunktnummer_TopografischePunkte;
                Model.AX_Aufnahmepunkt= Globalparameter.GNSS.Neupunktnummer_AX_Aufnahmepunkt;
                Model.AX_BesondererGebaeudepunkt = Globalparameter.GNSS.Neupunktnummer_AX_BesondererGebaeudepunkt;
                Model.AX_BesondererTopographischerPunkt = Globalparameter.GNSS.Neupunktnummer_AX_BesondererTopographischerPunkt;
                Model.AX_Grenzpunkt = Globalparameter.GNSS.Neupunktnummer_AX_Grenzpunkt;
            }
            catch (Exception)
            {
            }

            return Model;
        }

        /// <summary>
        /// Overwrites all seven global values, including any that are still -1, before the object
        /// types are reloaded from the input helpers.
        /// </summary>
        public void SpeicherObjektArtIndex()
        {
            Globalparameter.GNSS.Neupunktnummer_allgemein = allgemein;
            Globalparameter.GNSS.Neupunktnummer_WegfallendeTopografischePunkte = wegfallende_Topografische_Punkte;
            Globalparameter.GNSS.Neupunktnummer_TopografischePunkte = Topografische_Punkte;
            Globalparameter.GNSS.Neupunktnummer_AX_Aufnahmepunkt = AX_Aufnahmepunkt;
            Globalparameter.GNSS.Neupunktnummer_AX_BesondererGebaeudepunkt = AX_BesondererGebaeudepunkt;
            Globalparameter.GNSS.Neupunktnummer_AX_BesondererTopographischerPunkt = AX_BesondererTopographischerPunkt;
            Globalparameter.GNSS.Neupunktnummer_AX_Grenzpunkt = AX_Grenzpunkt;

            //Set Ojektarten
            ExtensionEingabehilfenObjektart.LoadObjektArten(Globalparameter.Eingabehilfen);
        }

        /// <summary>
        /// List order differs from the attribute order, since the boundary point entry comes before
        /// the building point entry. The display names also differ from the editor captions.
        /// </summary>
        public List<EingabehilfenObjektArt> ToList()
        {
            List<EingabehilfenObjektArt> liste=new List<EingabehilfenObjektArt>();

            liste.Add(new EingabehilfenObjektArt("allgemein", "allgemein", allgemein));
            liste.Add(new EingabehilfenObjektArt("wegfallende topogr. Pkte", "wegfallende topogr. Pkte", wegfallende_Topografische_Punkte));
            liste.Add(new EingabehilfenObjektArt("Topogr. Pkte für nicht Kataster", "Topogr. Pkte", Topografische_Punkte));
            liste.Add(new EingabehilfenObjektArt("AP´s", "AX_Aufnahmepunkt", AX_Aufnahmepunkt));
            liste.Add(new EingabehilfenObjektArt("GP´s", "AX_Grenzpunkt", AX_Grenzpunkt));
            liste.Add(new EingabehilfenObjektArt("Geb.Pkte", "AX_BesondererGebaeudepunkt", AX_BesondererGebaeudepunkt));
            liste.Add(new EingabehilfenObjektArt("topogr. Pkte", "AX_BesondererTopographischerPunkt", AX_BesondererTopographischerPunkt));

            return liste;
        }
        #endregion
    }
}
