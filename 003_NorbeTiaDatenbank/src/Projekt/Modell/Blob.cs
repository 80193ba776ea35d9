using System;
using SQLite;

namespace NorbeTia.Datenbank.Projekt
{
    /// <summary>
    /// Row of table Blob: binary data (photos, the raw data of an import). BerechnungsschrittID
    /// -1 ties it to the project instead of a step.
    /// </summary>
    [Table("Blob")]
    public class Blob
    {
        public enum eType
        {
            Foto = 0,
            ImportRAW_Data = 1
        }

        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        [Indexed]
        public int BerechnungsschrittID { get; set; }

        public eType TYP { get; set; }

        public DateTime Datum { get; set; }

        public byte[] Data { get; set; }
    }
}
