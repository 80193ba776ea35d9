/*
 * XML-serializable position record of the exchange format: LST, an alt flag, Y and X coordinates
 * and the optional GST, KST, DES, LZV and VW texts.
 */
using System;
using System.Xml.Serialization;

namespace NorbeTia.Datenbank.Datenaustausch
{
    [Serializable()]
    public class GM_Lage
    {
        public string LST { get; set; }

        public bool alt { get; set; }

        public double Y { get; set; }

        public double X { get; set; }

        public string GST { get; set; }

        public string KST { get; set; }

        public string DES { get; set; }

        public string LZV { get; set; }

        public string VW { get; set; }

        /// <summary>
        /// XmlSerializer uses each XmlIgnore'd getter named after a property plus "Specified" as
        /// that property's flag, so GST, KST, DES, LZV and VW are omitted when null or empty.
        /// </summary>
        [XmlIgnoreAttribute()]
        public bool GSTSpecified
        {
            get { return !string.IsNullOrEmpty(GST); }
        }

        [XmlIgnoreAttribute()]
        public bool KSTSpecified
        {
            get { return !string.IsNullOrEmpty(KST); }
        }

        [XmlIgnoreAttribute()]
        public bool DESSpecified
        {
            get { return !string.IsNullOrEmpty(DES); }
        }

        [XmlIgnoreAttribute()]
        public bool LZVSpecified
        {
            get { return !string.IsNullOrEmpty(LZV); }
        }

        [XmlIgnoreAttribute()]
        public bool VWSpecified
        {
            get { return !string.IsNullOrEmpty(VW); }
        }

    }
}
