using SQLite;

namespace NorbeTia.Datenbank.Projekt
{
    /// <summary>
    /// Row of table GrafikEigenschaft: one named property of a graphic object.
    /// </summary>
    [Table("GrafikEigenschaft")]
    public class GrafikEigenschaft
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        [Indexed]
        public int OBJEKT_ID { get; set; }

        public string Name { get; set; }

        public string Wert { get; set; }
    }
}
