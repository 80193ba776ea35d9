/*
 * Holds one stored height value for an input aid: an id, a decimal height, whether it is an
 * antenna or a reflector height according to eArt, and a Standard flag.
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
    public class Eingabehilfe_RH_AH
    {
        public Eingabehilfe_RH_AH()
        {
        }

        public int Id { get; set; }

        public enum eArt
        {
            Antennenhöhe,
            Reflektorhöhe
        }

        public eArt Art { get; set; }
        public decimal Höhe { get; set; }
        public bool Standard { get; set; }
    }
}
