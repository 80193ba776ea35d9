/*
 * XML shape of the Kivid field export: a root with Punktdaten that lists points, each carrying
 * lists of Lage and Hoehe elements. Lage holds Y, X and a Name, and Hoehe holds a nullable Z; both
 * have a Stufe that defaults to 100.
 */
using System;
using System.Collections.Generic;

namespace NorbeTia.Datenbank.Datenaustausch.Kivid
{
    [Serializable]
    public class KividFeldExport
    {
        public Punktdaten Punktdaten { get; set; } = new Punktdaten();
    }

    [Serializable]
    public class Punktdaten
    {
        public List<Punkt> Punkte { get; set; } = new List<Punkt>();
    }

    [Serializable]
    public class Punkt
    {
        /// <summary>
        /// Written as the XML attribute Name of the element rather than as a child element.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Name")]
        public string Name { get; set; }
        public List<Lage> Lagen { get; set; }  = new List<Lage>();

        public List<Hoehe> Hoehen { get; set; }  = new List<Hoehe>();
    }

    [Serializable]
    public class Lagen
    {
        public Lage Lage { get; set; }  = new Lage();
    }
    [Serializable]
    public class Lage
    {
        public decimal Y { get; set; }
        public decimal X { get; set; }

        [System.Xml.Serialization.XmlAttribute("Name")]
        public string Name { get; set; } = "489";
        public int Stufe { get; set; } = 100;
    }

    [Serializable]
    public class Hoehe
    {
        public decimal? Z { get; set; }
        public int Stufe { get; set; } = 100;
    }
}
