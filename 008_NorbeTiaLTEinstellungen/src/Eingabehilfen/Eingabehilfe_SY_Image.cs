/*
 * Describes a symbol's image file. The path constructor stores the path and sets IstSVG when its
 * lower-cased extension is ".svg", so "icon.SVG" counts as SVG; the empty constructor leaves both
 * values at their defaults.
 */
using IXRITRA.Funktionen;
using IXRITRA.Funktionen.MVVM;
using LiteDB;
using SQLite;
using System;
using System.IO;
using System.Text.Json;
using System.Xml.Serialization;

namespace NorbeTiaLT.Einstellungen.Eingabehilfen
{
    [Serializable]
    public class Eingabehilfe_SY_Image
    {
        public string Datei { get; private set; }

        public bool IstSVG { get; private set; }

        public Eingabehilfe_SY_Image(string Datei)
        {
            this.Datei = Datei;

            IstSVG = Path.GetExtension(Datei).ToLower() == ".svg";
        }

        public Eingabehilfe_SY_Image()
        { }
    }
}
