/*
 * Holds one reusable remark as an input-aid entry with an id, the text and a last-use time.
 * ToString returns the text itself, and the Datenbank flag is excluded from LiteDB documents.
 */
using IXRITRA.Funktionen;
using IXRITRA.Funktionen.MVVM;
using LiteDB;
using SQLite;
using System;
using System.Xml.Serialization;

namespace NorbeTiaLT.Einstellungen.Eingabehilfen
{
    [Serializable]
    public class Eingabehilfe_Bemerkung
    {
        public Eingabehilfe_Bemerkung()
        {
        }

        public int Id { get; set; }

        [EingabehilfeEditor(0, "Bezeichnung", typeof(string))]
        public string Bemerkung { get; set; }

        public DateTime LetzteVerwendung { get; set; } = DateTime.MinValue;

        [BsonIgnore]
        public bool Datenbank { get; set; } = true;

        public override string ToString()
        {
            return Bemerkung;
        }

        public Eingabehilfe_Bemerkung Kopie()
        {
            // Only the text is copied, so the copy starts with Id 0, LetzteVerwendung at
            // DateTime.MinValue and Datenbank true.
            return new Eingabehilfe_Bemerkung()
            {
                Bemerkung = Bemerkung,
            };
        }
    }
}
