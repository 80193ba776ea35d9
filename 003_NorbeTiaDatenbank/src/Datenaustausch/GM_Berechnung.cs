/*
 * XML-serializable calculation of the exchange format: a type code, a date, an active flag and its
 * steps, whose list starts empty so steps can be added directly.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NorbeTia.Datenbank.Datenaustausch
{
    [Serializable()]
    public class GM_Berechnung
    {
        public List<GM_Berechnungsschritt> Berechnungsschritte { get; set; } = new List<GM_Berechnungsschritt>();

        public string Typ { get; set; }

        public DateTime Datum { get; set; }

        public bool aktiv { get; set; }
    }
}
