namespace NorbeTia.Datenbank.Projekt
{
    /// <summary>
    /// Type of a calculation (Berechnung.TYP); the number goes into the database and the GM XML.
    /// </summary>
    public enum Typdefinitionen
    {
        BERECHNUNG = 0,
        Dateibeginn = 1,
        Antennenwechsel = 2,
        Bild = 3
    }

    /// <summary>
    /// Type of a calculation step (Berechnungsschritt.TYP).
    /// </summary>
    public enum Typdefinitionen_BS
    {
        BERECHNUNG = 0,
        Messung = 1,
        BSA_NMEA_ST = 2,
        EP_EP = 3
    }

    /// <summary>
    /// Point code of a step (Werte.PCODE). The three LFP codes are the ones offered for GNSS
    /// points, by index. A step without a code (0) is a new point: PUNKT_NEU steps make the
    /// point's position; the averaging dialog gives the steps it leaves out 2 (MITTELUNG), so
    /// they are offered again but not used. e_UmsMessung steps (a plain measurement: code 0, the ones
    /// the dialog keeps) are preselected for averaging.
    /// </summary>
    public enum ePunktcode
    {
        LFP_DC = 0,
        LFP_Control = 1,
        LFP_Ignorieren = 2,
        e_UmsMessung = 0,
        PUNKT_NEU = 0,
        MITTELUNG = 2
    }
}
