using System.Collections.Generic;
using SQLite;

namespace NorbeTia.Datenbank.Projekt
{
    /// <summary>
    /// Row of table GrafikObjekt: a text, line or sketch of the map. Its coordinates and
    /// properties are rows of their own tables, joined by TblGrafikObjekte.
    /// </summary>
    [Table("GrafikObjekt")]
    public class GrafikObjekt
    {
        /// <summary>
        /// Numbers as the map's GeometrieOption (Text = 2, Linie = 3).
        /// </summary>
        public enum eGEOMETRIE
        {
            TEXT = 2,
            LINIE = 3
        }

        public enum eHerkunft
        {
            AUS_IMPORT_DATENDEI = 1
        }

        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        public int GEOMETRIE { get; set; }

        public int HERKUNFT { get; set; }

        public string LST { get; set; }

        [Ignore]
        public List<Grafikkoordinate> lstKoordinaten { get; set; } = new List<Grafikkoordinate>();

        [Ignore]
        public List<GrafikEigenschaft> lstGrafikEigenschaften { get; set; } = new List<GrafikEigenschaft>();
    }
}
