/*
 * Collects the satellites reported by a series of NMEA GSV sentences. AddSentence is called once
 * per sentence; it records the message numbers and adds or updates satellites keyed by PRN and
 * system, so the list builds up across messages until Clear empties it. IsCompleted compares the
 * last message number with the announced total, and the nested Satellite types are shared with
 * GSA.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorbeTia.Treiber.NMEA {
    public class GSV {
        private bool firstMessageParsed;

        #region constructor

        public GSV() {
            _satellites = new List<Satellite>();
        }

        #endregion

        #region methods

        /// <summary>
        /// Setzt das Objekt zurück um für eine neue Konstellation empfangsbereit zu werden
        /// </summary>
        public void Clear() {
            // Empties the existing list in place; the message counters are not reset, so
            // IsCompleted still reflects the last sentence.
            Satellites.Clear();
            firstMessageParsed = false;
        }

        /// <summary>
        /// Create a copy of the object with its own satellite list
        /// </summary>
        /// <returns></returns>
        public GSV DeepCopy() {
            // The new list holds the same Satellite objects, so an AddSentence on the original
            // that updates an existing satellite changes it in the copy too, while additions and
            // Clear do not.
            GSV copy = (GSV)MemberwiseClone();
            copy.Satellites = new List<Satellite>(this.Satellites);
            return copy;
        }

        public bool AddSentence(string NMEAsentence) {
            try {
                if (NMEAsentence.IndexOf('*') > 0) {
                    NMEAsentence = NMEAsentence.Substring(0, NMEAsentence.IndexOf('*'));
                }
                string[] NMEAarr = NMEAsentence.Split(new char[] { ',' });
                firstMessageParsed = true;
                // A sentence with fewer than three fields throws here, and AddSentence returns
                // false.
                CurrentMessageNumber = GPSHandler.intTryParse(NMEAarr[2]);
                TotalNumberOfMessages = GPSHandler.intTryParse(NMEAarr[1]);
                // Each satellite takes four fields after four header fields. Example:
                // $GPGSV,3,1,11 plus four satellites is 20 fields, (20 - 4) / 4 = 4; an extra
                // trailing field gives 21 and still 4.
                int SatCount = Convert.ToInt32((NMEAarr.Length - 4) / 4);
                for (int i = 0; i < SatCount; i++) {
                    // A bad satellite block is skipped and the remaining ones are still read.
                    try {
                        string prn = NMEAarr[i * 4 + 4];
                        if (prn == "") continue; // Überspringen, falls die PRN nicht vorhanden ist

                        // The two characters after '$' are the talker; with the PRN they choose
                        // the system and so the match key.
                        Satellite.SatelliteSystem system = Funktionen.GetSatellitenSystemVonDatensatz(NMEAarr[0].Substring(1, 2), prn);
                        Satellite sat = _satellites.FirstOrDefault(x => x.PRN == prn && x.System == system);
                        if (sat == null) {
                            Satellite satellite = new Satellite();
                            satellite.PRN = prn;
                            satellite.System = system;
                            // int.TryParse writes 0 on failure, so an empty elevation or azimuth
                            // becomes 0.
                            int.TryParse(NMEAarr[i * 4 + 5], out satellite.Elevation);
                            int.TryParse(NMEAarr[i * 4 + 6], out satellite.Azimuth);
                            string snrVal = NMEAarr[i * 4 + 7];
                            if (snrVal == string.Empty) { snrVal = "0"; }
                            // Convert.ToByte throws above 255 or on non-numeric text, and the new
                            // satellite is then dropped because Add has not run.
                            satellite.SNR = Convert.ToByte(snrVal);
                            _satellites.Add(satellite);
                        }
                        else {
                            // For a known satellite, elevation and azimuth are already overwritten
                            // when a failing SNR conversion leaves the old SNR.
                            int.TryParse(NMEAarr[i * 4 + 5], out sat.Elevation);
                            int.TryParse(NMEAarr[i * 4 + 6], out sat.Azimuth);
                            string snrVal = NMEAarr[i * 4 + 7];
                            if (snrVal == string.Empty) { snrVal = "0"; }
                            sat.SNR = Convert.ToByte(snrVal);
                        }
                    }
                    catch (Exception) {
                    }
                }
            }
            catch (Exception) {
                // Only a failure of the whole sentence gives false; skipped satellites still
                // return true.
                return false;
            }
            return true;
        }

        #endregion

        #region properties

        private int TotalNumberOfMessages
        {
            get;
            set;
        }

        private int CurrentMessageNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Gibt an, ob die aktuell gerade eingelesene Konstellation vollständig aufgenommen wurde
        /// </summary>
        public bool IsCompleted
        {
            // Also true before any sentence, when both counters are 0.
            get => TotalNumberOfMessages == CurrentMessageNumber;
        }

        /// <summary>
        /// Returns a List that holds the actual informations of the satellits
        /// </summary>
        public List<Satellite> Satellites
        {
            get => _satellites;
            set => _satellites = value;
        }

        /// <summary>
        /// Class that holds all informations about each satellit
        /// </summary>
        public class Satellite {

            #region public fields

            /// <summary>
            /// Compared as text in AddSentence, so "5" and "05" are separate satellites.
            /// </summary>
            public string PRN;
            public int Elevation;
            public int Azimuth;
            public int SNR;
            #endregion

            #region properties

            /// <summary>
            /// QZSS, IRNSS and UNKNOWN all print as Unbekannt.
            /// </summary>
            public override string ToString() {
                switch (System) {
                    case SatelliteSystem.GPS:
                        return PRN + " - GPS";
                    case SatelliteSystem.BEIDOU:
                        return PRN + " - BEIDOU";
                    case SatelliteSystem.GLONASS:
                        return PRN + " - GLONASS";
                    case SatelliteSystem.GALILEO:
                        return PRN + " - GALILEO";
                    default:
                        return PRN + " - Unbekannt";
                }
            }

            /// <summary>
            /// Explicit because the enum default, 0, is GPS.
            /// </summary>
            public SatelliteSystem System = SatelliteSystem.UNKNOWN;
            #endregion

            #region inner classes
            public enum SatelliteSystem {
                GPS,
                GLONASS,
                GALILEO,
                BEIDOU,
                QZSS,
                IRNSS,
                UNKNOWN
            }
            #endregion
        }
        #endregion

        #region private fields
        private List<Satellite> _satellites;
        #endregion
    }
}
