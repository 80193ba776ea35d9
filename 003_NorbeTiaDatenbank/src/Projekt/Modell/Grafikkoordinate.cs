using SQLite;

namespace NorbeTia.Datenbank.Projekt
{
    /// <summary>
    /// Row of table Grafikkoordinate: one vertex of a graphic object, X north and Y east.
    /// </summary>
    [Table("Grafikkoordinate")]
    public class Grafikkoordinate
    {
        public enum eFLAG
        {
            Standard = 0
        }

        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        [Indexed]
        public int OBJEKT_ID { get; set; }

        public decimal X { get; set; }

        public decimal Y { get; set; }

        /// <summary>
        /// 8 marks an arc point.
        /// </summary>
        public int FLAGS { get; set; }

        public decimal BULGE { get; set; }
    }
}
