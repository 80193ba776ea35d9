using IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb;

namespace NorbeTia.Datenbank
{
    /// <summary>
    /// The settings database of the program (a LiteDB file): key/value stores and files.
    /// </summary>
    public class NorbeTiaEinstellungenLiteDB : GsLiteDatabase
    {
        public NorbeTiaEinstellungenLiteDB(string Pfad) : base(Pfad)
        {
        }
    }
}
