namespace NorbeTiaLT.HilfsKlassen
{
    /// <summary>
    /// Immutable pair of a point number and its object type. Both properties are set only in the
    /// constructor.
    /// </summary>
    public struct Punktnummer
    {
        /// <summary>
        /// Daten für die Punktnummer
        /// </summary>
        /// <param name="Punktnummer">Punktnummer</param>
        /// <param name="ObjektArt">Objektart</param>
        public Punktnummer(string Punktnummer, string ObjektArt)
        {
            Pnr = Punktnummer;
            this.ObjektArt = ObjektArt;
        }

        public string Pnr { get; }
        public string ObjektArt { get; }
    }
}
