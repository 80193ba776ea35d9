using System;
using SQLite;

namespace NorbeTia.Datenbank.Projekt
{
    /// <summary>
    /// Row of table Berechnung: one calculation, the frame of its steps (Berechnungsschritt).
    /// </summary>
    [Table("Berechnung")]
    public class Berechnung
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        public Typdefinitionen TYP { get; set; }

        public DateTime DATUM { get; set; }

        public bool AKTIV { get; set; }

        public string BEMERKUNG { get; set; }

        public string Datei { get; set; }

        public bool GELOESCHT { get; set; }
    }
}
