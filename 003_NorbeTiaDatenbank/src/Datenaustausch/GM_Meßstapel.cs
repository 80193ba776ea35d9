/*
 * XML-serializable measurement stack: an index, an optional label, a date, a last transfer date
 * and its calculations, whose list starts empty so the exporter can add to it directly.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NorbeTia.Datenbank.Datenaustausch
{
    [Serializable()]
    public class GM_Meßstapel
    {

        public List<GM_Berechnung> GM_Berechnungen { get; set; } = new List<GM_Berechnung>();


        public int Meßstapelindex { get; set; }

        public string optionale_Bezeichnung { get; set; }

        public DateTime letztes_Übertragungsdatum_zu_PELNOMEX { get; set; }
        public DateTime Datum { get; set; }
    }
}
