/*
 * XML-serializable height record of the exchange format: HST text, alt flag and Z value.
 */
using System;
using System.Xml.Serialization;

namespace NorbeTia.Datenbank.Datenaustausch
{
    [Serializable()]
    public class GM_Höhe
    {

        public string HST { get; set; }

        public bool alt { get; set; }

        public double Z { get; set; }
    }
}
