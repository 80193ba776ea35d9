namespace NorbeTiaLT.Mathe
{
    /// <summary>
    /// Auflistung der Winkelarten
    /// </summary>
    public enum eWinkelArt
    {
        /// <summary>
        /// Gradmaß (0°...360°)
        /// </summary>
        Gradmaß,
        /// <summary>
        /// Bogenmaß (0...2PI)
        /// </summary>
        Bogenmaß
    };
}
