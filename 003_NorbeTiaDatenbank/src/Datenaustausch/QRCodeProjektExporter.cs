using System;

namespace NorbeTia.Datenbank.Datenaustausch
{
    /// <summary>
    /// Parses a scanned code in the form "GMProjektExport;version;id".
    /// </summary>
    public class QrCodeProjektExporter
    {
        /// <summary>
        /// Die Verwendung von $ als Trennhilfe bereitet Probleme im SQL String -> als Trenner wird ";" verwendet
        /// </summary>
        /// <param name="QrCode"></param>
        public QrCodeProjektExporter(string QrCode)
        {
            string[] items = QrCode.Split(';');

            // Any other field count leaves all three properties at their defaults. Version and
            // ExportID are set even when the marker text does not match.
            if (items.Length == 3)
            {
                if ((items[0] ?? "") == "GMProjektExport")
                {
                    IstGültig = true;
                }
                this.Version = items[1];
                this.ExportID = items[2];
            }
        }

        public bool IstGültig { get; private set; }
        public string ExportID { get; private set; }
        public string Version { get; private set; }
    }
}
