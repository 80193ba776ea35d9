/*
 * Settings for an export over the web channel: a group leader, up to four staff members and a
 * vehicle, all defaulting to empty strings, plus two switches that both default to true.
 */
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenrücktransport.GtgWeb {
    public class GtgWeb_ExportEinstellungen {

        [DataMember]
        public string Gruppenleiter { get; set; } = string.Empty;

        [DataMember]
        public string Mitarbeiter1 { get; set; } = string.Empty;

        [DataMember]
        public string Mitarbeiter2 { get; set; } = string.Empty;

        [DataMember]
        public string Mitarbeiter3 { get; set; } = string.Empty;

        [DataMember]
        public string Mitarbeiter4 { get; set; } = string.Empty;

        [DataMember]
        public string Fahrzeug { get; set; } = string.Empty;

        [DataMember]
        public bool UebertragungAlsStundensumme { get; set; } = true;

        [DataMember]
        public bool FahrzeitenUndKmBerechnen { get; set; } = true;
    }
}
