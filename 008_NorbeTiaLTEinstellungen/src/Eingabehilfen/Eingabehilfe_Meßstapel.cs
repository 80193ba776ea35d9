/*
 * Holds one input-aid entry made of an id and a description, with a constructor that sets only
 * Bezeichnung and leaves Id at its default of 0.
 */
using NorbeTia.Datenbank;
using IXRITRA.Funktionen;
using IXRITRA.Funktionen.MVVM;
using LiteDB;
using Serilog;
using SQLite;
using System;
using System.Xml.Serialization;

namespace NorbeTiaLT.Einstellungen.Eingabehilfen
{
    [Serializable]
    public class Eingabehilfe_Meßstapel
    {
        public Eingabehilfe_Meßstapel() { }

        public Eingabehilfe_Meßstapel (string Bezeichnung)
        {
            this.Bezeichnung = Bezeichnung;
        }

        public int Id { get; set; }

        public string Bezeichnung { get; set; }
    }
}
