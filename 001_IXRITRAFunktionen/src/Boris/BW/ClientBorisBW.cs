/*
 * Data classes that System.Text.Json fills from the Baden-Württemberg parcel response. BorisBW
 * deserializes with default options, so the property names must match the JSON keys exactly,
 * including case. Flurstuecksdaten carries the parcel and its municipality, and each Teilflaeche
 * carries one sub-area with its value and coded attributes.
 */
using System;
using System.Collections.Generic;

namespace IXRITRA.Funktionen.Boris.BW
{
    public class Teilflaeche
    {
        public string NUTA { get; set; }
        /// <summary>
        /// Must hold a date that System.Text.Json can read as DateTime. Otherwise deserialization
        /// throws and BorisBW treats the whole request as failed.
        /// </summary>
        public DateTime STAG { get; set; }
        public double BRW { get; set; }
        public string GEZ { get; set; }
        public string ENTW { get; set; }
        public string GABE { get; set; }
        public string WNUM { get; set; }
        public string BRZNAME { get; set; }
        public string BAUW { get; set; }
        public string ERGNUTA { get; set; }
        public int TEILFLAECHE { get; set; }
        public string GASL { get; set; }
    }

    public class Flurstuecksdaten
    {
        public string flurstueckskennzeichen { get; set; }
        public int gemarkung_id { get; set; }
        public string gemarkung_name { get; set; }
        public int gemeinde_id { get; set; }
        public string gemeinde_name { get; set; }
        public int amtliche_flaeche { get; set; }
        public List<Teilflaeche> teilflaechen { get; set; }
    }
}
