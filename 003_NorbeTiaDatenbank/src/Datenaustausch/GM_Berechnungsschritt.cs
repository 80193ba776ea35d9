/*
 * Calculation step of the exchange format whose values are "field=value" strings, added by
 * WertHinzu and read back by GetWert.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorbeTia.Datenbank.Datenaustausch
{
    [Serializable()]
    public class GM_Berechnungsschritt
    {
        /// <summary>Typ</summary>
        public string Typ { get; set; }



        public List<string> Werte { get; set; } = new List<string>();

        /// <summary>
        /// XmlSerializer reads this as the Specified flag of Werte and leaves the list out when it
        /// is null or empty.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WerteSpecified
        {
            get { return Werte != null && Werte.Any(); }
        }

        /// <summary>
        /// Returns the text after the first '=' of the first entry with a matching field, or an
        /// empty string when none matches; "K=a=b" yields only "a".
        /// </summary>
        public string GetWert(string Feld)
        {
            foreach (string itm in this.Werte)
            {
                string[] parts = itm.Split('=');
                if (parts[0] == Feld)
                {
                    return parts[1];
                }
            }
            return String.Empty;
        }
        public void WertHinzu(string Feld, string Wert)
        {
            this.Werte.Add(Feld + "=" + Wert);
        }

    }
}
