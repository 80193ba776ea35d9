/*
 * Holds the state of one NMEA GSA sentence: fix mode, the satellites used in the solution, and
 * PDOP, HDOP and VDOP. ParseGSA writes these fields in place and appends satellites to the
 * BenutztePrn list without clearing it, so earlier entries stay unless Clear runs first. DeepCopy
 * gives an independent snapshot, and BenutztePrn.InVerwendung checks GSV satellites against the
 * solution set using the system enum nested in GSV.Satellite.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorbeTia.Treiber.NMEA {
    public class GSA {

        #region constructor

        public GSA() {
            // Created up front so that ParseGSA, Clear, SatsInUse and DeepCopy can reach the list
            // without a null check; only the public setter can replace it.
            _pRNInSolution = new BenutztePrn();
        }

        #endregion

        #region methods

        public GSA DeepCopy() {
            GSA copy = new GSA();
            copy.FixMode = FixMode;
            copy.HDOP = this.HDOP;
            copy.VDOP = this.VDOP;
            copy.Mode = this.Mode;
            copy.PDOP = this.PDOP;
            // Reads a snapshot of the source list and builds new PRNSatellite objects, so the copy
            // shares neither the list nor its entries; the copy's list starts empty because its
            // constructor just created it.
            foreach (PRNSatellite prn in new List<PRNSatellite>(this.PRNInSolution.PrnInSolution)) {
                copy.PRNInSolution.PrnInSolution.Add(new PRNSatellite { PRN = prn.PRN, System = prn.System });
            }
            return copy;
        }

        /// <summary>
        /// Fields are written in order: mode, fix type, PRNs, then DOPs. Any exception is
        /// swallowed, so a failure part way leaves the earlier fields updated and the later ones at
        /// their previous values.
        /// </summary>
        public void ParseGSA(string NMEAsentence) {
            try {
                if (string.IsNullOrEmpty(NMEAsentence)) {
                    return;
                }

                // Sicherstellen, dass keine Prüfsumme angehängt ist
                int starIndex = NMEAsentence.IndexOf('*');
                if (starIndex > 0) {
                    NMEAsentence = NMEAsentence.Substring(0, starIndex);
                }

                string[] NMEAarr = NMEAsentence.Split(',');
                if (NMEAarr.Length < 3) {
                    return;
                }

                // Exactly 19 fields mark the layout with a system ID in field 18. Example:
                // $GNGSA,A,3,05,12,,,,,,,,,,,1.8,1.0,1.5,1 splits into 19 fields, so 05 and 12 are
                // stored as GPS.
                bool isNmeaV41 = (NMEAarr.Length == 19);
                string talker = NMEAarr[0].Length >= 3 ? NMEAarr[0].Substring(1, 2) : "GN";

                // Modus (M = Manuell, A = Automatisch)
                _mode = NMEAarr[1].Length > 0 ? NMEAarr[1][0] : ' ';

                // Fix-Typ
                string fixMode = NMEAarr[2];
                // Only "2" and "3" give a fix; "1", an empty field or any other text becomes
                // FixNotAvailable.
                switch (fixMode) {
                    case "2":
                        _fixMode = GSAFixModeEnum._2D;
                        break;
                    case "3":
                        _fixMode = GSAFixModeEnum._3D;
                        break;
                    default:
                        _fixMode = GSAFixModeEnum.FixNotAvailable;
                        break;
                }

                // PRNs im Solution-Set extrahieren (Felder 3 bis 14)

                List<string> prns = new List<string>();
                // Slots 3 to 14 hold up to twelve PRNs; empty slots are skipped, and a shorter
                // sentence ends the loop instead of throwing.
                for (int i = 3; i <= 14; i++) {
                    if (i >= NMEAarr.Length) break;
                    string prn = NMEAarr[i];
                    if (string.IsNullOrEmpty(prn)) continue;

                    // Bei NMEA 4.1 ist das letzte Element (18) der System ID. Der Talker "GN" muss ignoriert werden.

                    GSV.Satellite.SatelliteSystem satSystem = GSV.Satellite.SatelliteSystem.UNKNOWN;
                    if (isNmeaV41) {
                        // Reached only for a non-empty PRN. An empty or non-numeric system ID
                        // throws here and aborts the parse before any DOP is read; an unlisted
                        // number such as 5 leaves the system UNKNOWN.
                        switch (int.Parse(NMEAarr[18])) {
                            case 1: satSystem = GSV.Satellite.SatelliteSystem.GPS; break;
                            case 2: satSystem = GSV.Satellite.SatelliteSystem.GLONASS; break;
                            case 3: satSystem = GSV.Satellite.SatelliteSystem.GALILEO; break;
                            case 4: satSystem = GSV.Satellite.SatelliteSystem.BEIDOU; break;
                        }
                    }
                    else {
                        // Fallback für NMEA < 4.1: Satellitensystem anhand PRN-Nummer ermitteln.
                        satSystem = Funktionen.GetSatellitenSystemVonDatensatz("GN", prn);
                    }

                    // Only PRNs with a known system are stored, and there is no duplicate check,
                    // so parsing the same sentence twice without Clear stores each PRN twice and
                    // doubles SatsInUse.
                    if (satSystem != GSV.Satellite.SatelliteSystem.UNKNOWN) {
                        _pRNInSolution.PrnInSolution.Add(new PRNSatellite { PRN = prn, System = satSystem });
                    }
                }

                // Dilution of Precision (PDOP, HDOP, VDOP folgen nach den SV PRN)
                double val;
                // Each DOP is replaced only when its field exists and parses; otherwise the
                // previous value stays.
                if (NMEAarr.Length > 15 && GPSHandler.dblTryParse(NMEAarr[15], out val)) {
                    _pdop = val;
                }
                if (NMEAarr.Length > 16 && GPSHandler.dblTryParse(NMEAarr[16], out val)) {
                    _hdop = val;
                }
                if (NMEAarr.Length > 17 && GPSHandler.dblTryParse(NMEAarr[17], out val)) {
                    _vdop = val;
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Keeps the existing BenutztePrn object and empties its list in place, so anyone holding
        /// that list sees it empty too.
        /// </summary>
        public void Clear() {
            _mode = ' ';
            _fixMode = GSAFixModeEnum.FixNotAvailable;
            _pdop = 0;
            _hdop = 0;
            _vdop = 0;
            _pRNInSolution.PrnInSolution.Clear();
        }

        #endregion

        #region properties

        public int SatsInUse
        {
            get => PRNInSolution.PrnInSolution.Count();
        }

        public char Mode
        {
            get => _mode;
            set => _mode = value;
        }

        public GSAFixModeEnum FixMode
        {
            get => _fixMode;
            set => _fixMode = value;
        }

        public BenutztePrn PRNInSolution
        {
            get => _pRNInSolution;
            set => _pRNInSolution = value;
        }

        public double PDOP
        {
            get => _pdop;
            set => _pdop = value;
        }

        public double HDOP
        {
            get => _hdop;
            set => _hdop = value;
        }

        public double VDOP
        {
            get => _vdop;
            set => _vdop = value;
        }

        #endregion

        #region inner classes

        public class BenutztePrn {

            #region properties

            /// <summary>
            /// Liste aller SV's im Solution Set
            /// </summary>
            public List<PRNSatellite> PrnInSolution { get; set; } = new List<PRNSatellite>();
            #endregion

            /// <summary>
            /// If no entry has a known system, only the PRN is compared; once any entry has one,
            /// PRN and system must both match. PRNs are compared as strings, so "5" and "05" do not
            /// match.
            /// </summary>
            public bool InVerwendung(GSV.Satellite Sat) {
                if (this.PrnInSolution.Where(x => x.System != GSV.Satellite.SatelliteSystem.UNKNOWN).Count() == 0) {
                    // Keine Satelliten mit bekannten System-ID! Also nur PRN's prüfen.
                    return this.PrnInSolution.Where(x => x.PRN == Sat.PRN).Any();
                } else {
                    return this.PrnInSolution.Where(x => x.System == Sat.System && x.PRN == Sat.PRN).Any();
                }
            }

        }

        public class PRNSatellite {

            #region properties

            public override string ToString() {
                switch (System) {
                    case GSV.Satellite.SatelliteSystem.GPS:
                        return PRN + " - GPS";
                    case GSV.Satellite.SatelliteSystem.BEIDOU:
                        return PRN + " - BEIDOU";
                    case GSV.Satellite.SatelliteSystem.GLONASS:
                        return PRN + " - GLONASS";
                    case GSV.Satellite.SatelliteSystem.GALILEO:
                        return PRN + " - GALILEO";
                    case GSV.Satellite.SatelliteSystem.QZSS:
                        return PRN + " - QZSS";
                    case GSV.Satellite.SatelliteSystem.IRNSS:
                        return  PRN + " - IRNSS";
                    default:
                        return PRN + " - Unbekannt";
                }
            }

            public string PRN { get; set; }

            /// <summary>
            /// Set to UNKNOWN explicitly because the enum's default value, its first member, is
            /// GPS.
            /// </summary>
            public GSV.Satellite.SatelliteSystem System { get; set; } = GSV.Satellite.SatelliteSystem.UNKNOWN;
            #endregion
        }

        #endregion

        #region enums

        public enum GSAFixModeEnum {
            FixNotAvailable = 0,
            _2D = 2,
            _3D = 3
        }

        /// <summary>
        /// A space stands for no mode, the same value ParseGSA uses for an empty mode field.
        /// </summary>
        private char _mode = ' ';
        private GSAFixModeEnum _fixMode = GSAFixModeEnum.FixNotAvailable;
        private BenutztePrn _pRNInSolution;
        /// <summary>
        /// Dilution of Precision (Horizontal+Vertikal)
        /// </summary>
        private double _pdop = 0;
        /// <summary>
        /// Dilution of Precision (Horizontal)
        /// </summary>
        private double _hdop = 0;
        /// <summary>
        /// Dilution of Precision (Vertikal)
        /// </summary>
        private double _vdop = 0;
        #endregion
    }
}
