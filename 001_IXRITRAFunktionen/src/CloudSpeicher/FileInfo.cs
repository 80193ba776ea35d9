using System;

namespace IXRITRA.Funktionen.CloudSpeicher
{
    /// <summary>
    /// Repräsentiert Dateiinformationen.
    /// </summary>
    public class FileInfo
    {
        /// <summary>
        /// Ruft das Datum und die Uhrzeit der Erstellung der Datei ab oder legt diese fest.
        /// </summary>
        public DateTime? CreatedDateTime { get; set; }

        /// <summary>
        /// Ruft das Datum und die Uhrzeit des letzten Zugriffs auf die Datei ab oder legt diese fest.
        /// </summary>
        public DateTime? LastAccessedDateTime { get; set; }

        /// <summary>
        /// Ruft das Datum und die Uhrzeit der letzten Änderung der Datei ab oder legt diese fest.
        /// </summary>
        public DateTime? LastModifiedDateTime { get; set; }

    }


}
