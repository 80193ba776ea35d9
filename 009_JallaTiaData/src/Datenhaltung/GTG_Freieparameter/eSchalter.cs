/*
 * Named switches with explicit integer values, listed in an order that does not match the
 * numbering.
 */
namespace JallaTia.Data.Datenhaltung.GTG_Freieparameter
{
    public enum eSchalter
    {
        ArtDerStundeneingabe = 0,
        NachStartStopKilometerabfragen = 1,
        NächstenTachoStandVorschlagen = 2,
        AußendienstTrupp_Mitarbeiter1 = 3,
        AußendienstTrupp_Mitarbeiter2 = 4,
        AußendienstTrupp_Mitarbeiter3 = 5,
        AußendienstTrupp_Mitarbeiter4 = 6,
        /// <summary>
        /// Has value 14 though listed among 3 to 7; each member's number comes from its explicit
        /// value, not its position.
        /// </summary>
        AußendienstTrupp_Mitarbeiter5 = 14,
        AußendienstTrupp_Fahrzeug = 7,
        HöchsterEingetragenerTachoStand = 8,
        AuftragNachImportLöschen = 9,
        FahrzeitZurAuftragsZeitAddieren = 10,
        AbzugMittagspause = 11,
        GefahreneStreckenBerechnen = 12,
        ZuletztGewählterZeitkontoAnwender = 13
    }
}
