/*
 * XML-serializable point of the exchange format: number, ABM, OA and SY texts plus lists of
 * positions and heights, both of which start empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace NorbeTia.Datenbank.Datenaustausch
{
    [Serializable()]
    public class GM_Punkt
    {

        public List<GM_Lage> Lagen { get; set; } = new List<GM_Lage>();

        public List<GM_Höhe> Höhen { get; set; } = new List<GM_Höhe>();

        public string PNR { get; set; }

        public string ABM { get; set; }

        public string OA { get; set; }

        public string SY { get; set; }

        /// <summary>
        /// XmlSerializer takes each XmlIgnore'd "&lt;property&gt;Specified" getter as that
        /// property's flag, so PNR, ABM, OA and SY are omitted when null or empty.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PNRSpecified
        {
            get { return !string.IsNullOrEmpty(PNR); }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ABMSpecified
        {
            get { return !string.IsNullOrEmpty(ABM); }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OASpecified
        {
            get { return !string.IsNullOrEmpty(OA); }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SYSpecified
        {
            get { return !string.IsNullOrEmpty(SY); }
        }

        /// <summary>
        /// The list flags check for null first, so a list that is null or empty is omitted instead
        /// of being written as an empty element.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LagenSpecified
        {
            get { return Lagen != null && Lagen.Any(); }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HöhenSpecified
        {
            get { return Höhen != null && Höhen.Any(); }
        }
    }
}
