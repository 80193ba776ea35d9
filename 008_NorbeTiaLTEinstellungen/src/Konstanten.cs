/*
 * Holds application-wide fixed strings for the configurator title, dialog texts and button labels,
 * plus one fixed byte sequence, all as static read-only properties.
 */
namespace NorbeTiaLT.Einstellungen
{
    /// <summary>
    /// Globale nicht sprachliche Konstanten
    /// </summary>
    public static class Konstanten
    {
        public static string KonfiguratorBezeichnung { get; } = "Konfigurator";
        /// <summary>
        /// Static initializers run in textual order, so KonfiguratorBezeichnung must stay declared
        /// above this line. Moved below it, this would concatenate null and yield only "NorbeTia
        /// LITE ".
        /// </summary>
        public static string KonfiguratorBezeichnungKomplett { get; } = "NorbeTia LITE " + KonfiguratorBezeichnung;
        public static string EinstellungenBearbeiten { get; } = "Einstellungen bearbeiten";

        public static byte[] KonfiguratorExitCode { get; } = new byte[] { 101, 120, 105, 116 };

        /// <summary>
        /// The "\n\n" puts a blank line between the message and the question in the dialog text.
        /// </summary>
        public static string grenzwertÜberschreitung { get; } = "Grenzwerte für KQ/DOP wurden überschritten.\n\nMessung speichern?";

        public static string KatasterGenauigkeit { get; } = "Ihre Antenne liefert keine CM-Genauigkeit.\n\nMessung speichern?";
        public static string JA { get; } = "Ja";
        public static string NEIN { get; } = "Nein";
        public static string ABBRUCH { get; } = "Abbruch";
        public static string OK { get; } = "OK";
    }
}
