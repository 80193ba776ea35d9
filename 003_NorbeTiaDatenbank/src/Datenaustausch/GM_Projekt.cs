/*
 * Root object of the XML exchange format, holding the project name, last change time, format
 * version and the lists of stacks and points.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorbeTia.Datenbank.Datenaustausch
{
    [Serializable]
    public class GM_Projekt
    {
        public List<GM_Meßstapel> GM_Meßstapelliste { get; set; } = new List<GM_Meßstapel>();

        public List<GM_Punkt> GM_Punktliste { get; set; } = new List<GM_Punkt>();

        public string Projektname { get; set; }

        public System.DateTime letzte_Änderung { get; set; }

        public string Formatversion { get; set; } = "1.00";

        /// <summary>
        /// These flags let XmlSerializer omit empty lists. They call Any() without a null check, so
        /// both lists must stay non-null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GM_MeßstapellisteSpecified
        {
            get { return GM_Meßstapelliste.Any(); }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GM_PunktlisteSpecified
        {
            get { return GM_Punktliste.Any(); }
        }

        public string FileExtension => ".XML";
    }
}
