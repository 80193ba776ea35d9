/*
 * Settings read by GPSEpochenMessung: the start countdown in seconds, the number of epochs, and
 * the re-measurement passes with their distance limit, half of which is the outlier radius.
 */
#nullable enable

namespace NorbeTia.Treiber.Messverfahren
{
    /// <summary>
    /// Einstellungen für eine GPS Messung
    /// </summary>
    public class GPSEpochenMessungEinstellung
    {
        private int _AnzahlEpochen = 10;

        public GPSEpochenMessungEinstellung()
        {
        }

        /// <summary>
        /// Gibt die Verzögerungszeit zum Start einer Epochenmessung an
        /// </summary>
        public int Messungsverzögerung { get; set; }

        public int AnzahlEpochen
        {
            get
            {
                // Zero or below becomes int.MaxValue and stays stored, so the count is never
                // reached and the run ends only by Stopp or Abbruch.
                if (_AnzahlEpochen <= 0)
                {
                    _AnzahlEpochen = int.MaxValue;
                }
                return _AnzahlEpochen;
            }
            set
            {
                _AnzahlEpochen = value;
            }
        }

        public int NachmessungsDurchläufe { get; set; } = 3;
        public double NachmessungGrenzwert { get; set; } = 0.03;
    }
}
