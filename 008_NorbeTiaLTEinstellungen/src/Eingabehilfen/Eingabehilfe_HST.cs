/*
 * Holds one input-aid entry linking the code HST to a description and an Undulationstabelle
 * string. ToString joins description and code, so Bezeichnung "Nord" with HST "12" shows as "Nord
 * - 12".
 */
using IXRITRA.Funktionen;
using IXRITRA.Funktionen.MVVM;
using System;

namespace NorbeTiaLT.Einstellungen.Eingabehilfen
{
    [Serializable]
    public class Eingabehilfe_HST
    {
        public Eingabehilfe_HST()
        {
        }

        public int Id { get; set; }

        public override string ToString()
        {
            return $"{Bezeichnung} - {HST}";
        }

        public string HST { get; set; }

        public string Bezeichnung { get; set; }

        public string Undulationstabelle { get; set; }
    }
}
