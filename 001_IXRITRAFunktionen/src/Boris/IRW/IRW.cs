/*
 * Data classes for a GeoJSON-style response of property reference values (Immobilienrichtwerte).
 * IrwErgebnis holds a list of features plus a geocoding block for the searched location, and each
 * Feature wraps one Properties record. Every Properties field is kept as a raw string, so numeric
 * values such as imrw are not parsed. The computed Nutzungsart and the ToString overrides turn a
 * record into a short display line.
 */
using System.Collections.Generic;

namespace IXRITRA.Funktionen.Boris.IRW
{
    public class Bbox
    {
        public string type { get; set; }
        /// <summary>
        /// The triple nesting has the shape of a GeoJSON polygon: a list of rings, each a list of
        /// points, each a list of numbers.
        /// </summary>
        public List<List<List<double>>> coordinates { get; set; }
    }

    public class Feature
    {
        public string type { get; set; }
        public Properties properties { get; set; }
        /// <summary>
        /// Delegates to Properties.ToString and throws a NullReferenceException if properties is
        /// null.
        /// </summary>
        public override string ToString() => properties.ToString();
    }

    public class Geocoding
    {
        public string rs { get; set; }
        public string strasse { get; set; }
        public Bbox bbox { get; set; }
        public string haus { get; set; }
        public string typ { get; set; }
        public string regbezirk { get; set; }
        public string ags { get; set; }
        public string verwgem { get; set; }
        public string ort { get; set; }
        public double score { get; set; }
        public string kreis { get; set; }
        public string qualitaet { get; set; }
        public string gemeinde { get; set; }
        public string ortsteil { get; set; }
        public string schluessel { get; set; }
        public string bundesland { get; set; }
        public string text { get; set; }
        public string plz { get; set; }
    }

    /// <summary>
    /// Flat record for one property value. The field names match the JSON keys, and no field is
    /// converted from its string form.
    /// </summary>
    public class Properties
    {
        public string name_irw { get; set; }
        public string beit { get; set; }
        public string gbrei { get; set; }
        public string gstand { get; set; }
        public string gasl { get; set; }
        public string akl { get; set; }
        public string denks { get; set; }
        public string gesl { get; set; }
        public string numz { get; set; }
        public string bveru { get; set; }
        public string gflae { get; set; }
        public string bem { get; set; }
        public string mgrad { get; set; }
        public string ranz { get; set; }
        public string ganu { get; set; }
        public string geant { get; set; }
        public string gebiet { get; set; }
        public string genu { get; set; }
        public string wnum { get; set; }
        public string grda { get; set; }
        public string garstp { get; set; }
        public string udok { get; set; }
        public string gena { get; set; }
        public string rnd { get; set; }
        public string gart { get; set; }
        public string gabe { get; set; }
        public string wolakl { get; set; }
        public string anzg { get; set; }
        public string miets { get; set; }
        public string alterj { get; set; }
        public string wart { get; set; }
        public string brwtyp { get; set; }
        public string aufzug { get; set; }
        public string egart { get; set; }
        public string veran { get; set; }
        public string dga { get; set; }
        public string frei { get; set; }
        public string bgf { get; set; }
        public string gema { get; set; }
        public string ortst { get; set; }
        public string flae { get; set; }
        public string jrohnf { get; set; }
        public string optik { get; set; }
        public string behing { get; set; }
        public string bj { get; set; }
        public string bk { get; set; }
        public string immis { get; set; }
        public string bowl { get; set; }
        public string brechv { get; set; }
        public string mtyp { get; set; }
        public string whnla { get; set; }
        public string gesla { get; set; }
        public string farbe { get; set; }
        public string tagbad { get; set; }
        public string hgeld { get; set; }
        public string datenmodell { get; set; }
        public string imrw { get; set; }
        public string xwert { get; set; }
        public string teilma { get; set; }
        public string nuzfl { get; set; }
        public string keller { get; set; }
        public string gela { get; set; }
        public string objgr { get; set; }
        public string ywert { get; set; }
        public string baugp { get; set; }
        public string grz { get; set; }
        public string wfnf { get; set; }
        public string stag { get; set; }
        public string irke { get; set; }
        public string whna { get; set; }
        public string anzegeb { get; set; }
        public string irwtyp { get; set; }
        public string gtie { get; set; }
        public string gfz { get; set; }
        public string bezug { get; set; }
        public string whnfl { get; set; }
        public string plz { get; set; }
        /// <summary>
        /// Maps the teilma code to a German label. Only "1" to "7" are known; any other value,
        /// including null, falls to the default and gives "unbekannt". The label for "4" contains a
        /// line break.
        /// </summary>
        public string Nutzungsart
        {
            get
            {
                switch (teilma)
                {
                    case "1": return "Eigentumswohnungen";
                    case "2": return "Ein- und Zweifamilienhäuser freistehend";
                    case "3": return "Reihen- und Doppelhäuser";
                    case "4": return "Mehrfamilienhäuser mit bis zu 20 % \ngewerblichem Anteil";
                    case "5": return "gemischt-genutzte Gebäude";
                    case "6": return "Büro-/Geschäftsgebäude";
                    case "7": return "Gewerbe/ Industrie";
                    default: return "unbekannt";
                }
            }
        }
        /// <summary>
        /// Example: stag "2023-01-01", teilma "1" and imrw "3000" give "2023-01-01
        /// Eigentumswohnungen 3000€". Null fields are concatenated as empty text.
        /// </summary>
        public override string ToString() => stag + " " + Nutzungsart + " " + imrw + "€";
    }

    /// <summary>
    /// Top-level object of the response, with the matched features and the geocoding of the query.
    /// </summary>
    public class IrwErgebnis
    {
        public string type { get; set; }
        public List<Feature> features { get; set; }
        public Geocoding geocoding { get; set; }
    }
}
