/*
 * Turns raw NMEA text into parsed receiver state and events. Text arrives either in chunks through
 * AddNmea, which cuts it at each '$', or as whole sentences through AddNmeaDirekt. Sentences with
 * a bad checksum are dropped; the rest are typed and queued in arrival order until a GGA arrives.
 * The whole batch then runs through the per-type parsers, most of which raise NewGPSFix. Each GGA
 * also raises the epoch event, clears the per-epoch GSA, GSV, ETC and INSNAVI state and restarts a
 * two-second fix-lost timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Globalization;
using IXRITRA.Logging;

namespace NorbeTia.Treiber.NMEA
{
    public class GPSHandler : IDisposable
    {
        #region declarations
        /// <summary>
        /// Sentence holds the raw text for parsed types, is empty for the GSV and GSA notices
        /// raised when per-epoch data is cleared, and is left unset for TimeOut and FixLost.
        /// </summary>
        public class GPSEventArgs : EventArgs
        {
            public GPSEventType TypeOfEvent;
            public string Sentence;
        }

        public class GPSEpocheCompletedEventArgs : EventArgs
        {
            public EpochenAbschluss Value;
            public GPSEpocheCompletedEventArgs(EpochenAbschluss Value)
            {
                this.Value = Value;
            }
        }
            


        private ThreadStart _clThreadStart;
        private Thread _clThread;



        #endregion
        private bool _disposed;


        #region Internal declarations

        /// <summary>
        /// One parser per sentence type, created in the constructor and reused for every sentence
        /// of that type; GSA, GSV, ETC and INSNAVI are emptied at each GGA, the others never are.
        /// </summary>
        internal GPRMC GPRMC;
        public GGA GGA;
        internal GSV GSV;
        internal GSA GSA;
        internal GPGLL GPGLL;
        internal GST GNGST;
        internal GPRME PGRME;
        public ETC ETC;
        internal INSNAVI INSNAVI;
        #endregion



        internal event EventHandler<GPSHandler.GPSEventArgs> NewGPSFix;
        public event EventHandler<GPSHandler.GPSEpocheCompletedEventArgs> OnEpochComplete;
        /// <summary>
        /// Restarted by every GGA. With System.Timers.Timer's default auto-reset it raises FixLost
        /// every 2000 ms on a thread-pool thread for as long as no GGA arrives.
        /// </summary>
        System.Timers.Timer tmrFixLost;
        /// <summary>
        /// Set by the constructor, so the most recently created handler is the one ETC reads
        /// antenna height and GNGST errors from.
        /// </summary>
        public static GPSHandler Current;
        /// <summary>
        /// Sentences waiting for the next GGA; see AddGPSData.
        /// </summary>
        List<GPSData> Datensammler = new();

        public EpochenAbschluss AktuellerEpochenAbschluss { get; private set; }


        public double ChipsatzOffset;
        public double Stabhöhe;
        /// <summary>
        /// ETC multiplies this by tilt sines and cosines to get position offsets; for example,
        /// Stabhöhe 2.0 and ChipsatzOffset 0.05 give 2.05.
        /// </summary>
        internal double InterneAntennenHöhe => Stabhöhe + ChipsatzOffset;


        #region Public Methods
        public GPSHandler()
        {
            Current = this;

            // Created stopped; the first GGA starts it, so no timer FixLost comes before any GGA.
            tmrFixLost = new System.Timers.Timer(2000);
            tmrFixLost.Elapsed += TmrFixLost_Elapsed;

            _disposed = false;
            GPRMC = new();
            GGA = new();
            GSA = new();
            GPGLL = new();
            PGRME = new();
            GSV = new();
            GNGST = new();
            ETC = new();
            INSNAVI = new();
        }

        private void TmrFixLost_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            FireFixLost();
        }

        /// <summary>
        /// Stops the timer first so it cannot fire again, then raises FixLost unconditionally, even
        /// if no valid fix was held.
        /// </summary>
        public void Stop()
        {
            GGA.FixQuality = GGA.FixQualityEnum.Invalid;

            if (_clThread != null)
                _clThread.Abort();
            _clThread = null;
            _clThreadStart = null;
            tmrFixLost.Stop();
            FireFixLost();
        }

        /// <summary>
        /// Empties only per-epoch data; GGA, RMC, GLL, GST and RME keep their last values.
        /// </summary>
        public void Clear()
        {
            ClearGSA();
            ClearGSV();
            ClearETC();
            ClearINSNAVI();
        }

        /// <summary>
        /// Holds the stream text after the last emitted sentence, waiting for a later '$' to
        /// complete it.
        /// </summary>
        string strData = "";

        /// <summary>
        /// Batches by GGA. Other sentences are only queued; a GGA is appended and then the whole
        /// queue is replayed in arrival order, so the GGA is handled last. For example, GSV, GST,
        /// GGA are parsed in that order when the GGA arrives, while a GST arriving after it waits
        /// for the next GGA.
        /// </summary>
        public void AddGPSData(GPSData Data)
        {
            try
            {
                if (Data.TypeOfEvent == GPSEventType.GGA)
                {
                    Datensammler.Add(Data);

                    foreach (var item in Datensammler)
                    {
                        // Each sentence has its own try in AddGPSData2, so one that throws does
                        // not stop the rest of the batch.
                        AddGPSData2(item);
                    }
                    Datensammler.Clear();
                }
                else
                {Datensammler.Add(Data); }
            }
            catch (Exception)
            {
                Console.WriteLine("Fehler bei AddGPSData");
            }
        }
        void AddGPSData2(GPSData Data)
        {
            try
            {
                // String2Eventtype yields only GGA, GSA, GSV, GST, ETC, LeicaPleirPos, INSNAVI and
                // Unknown; the other cases are reached only when callers pass those types to
                // AddGPSData themselves.
                switch (Data.TypeOfEvent)
                {
                    case GPSEventType.GPRMC:
                        ParseRMC(Data.Sentence);
                        break;
                    case GPSEventType.GGA:

                        ParseGGA(Data.Sentence);
                        break;
                    case GPSEventType.GPGLL:
                        ParseGLL(Data.Sentence);
                        break;
                    case GPSEventType.GSA:
                        ParseGPGSA(Data.Sentence);
                        break;
                    case GPSEventType.GNGSA:
                        ParseGNGSA(Data.Sentence);
                        break;
                    case GPSEventType.GSV:
                        ParseGSV(Data.Sentence);
                        break;
                    case GPSEventType.PGRME:
                        ParseRME(Data.Sentence);
                        break;
                    case GPSEventType.GST:
                        ParseGST(Data.Sentence);
                        break;
                    case GPSEventType.ETC:
                        ParseETC(Data.Sentence);
                        break;
                    case GPSEventType.INSNAVI:
                        ParseINSNAVI(Data.Sentence);
                        break;
                    case GPSEventType.LeicaPleirPos:
                        ParseLeicaLeir(Data.Sentence);
                        break;
                    case GPSEventType.TimeOut:
                        FireTimeOut();
                        break;
                    // Unknown is passed on raw without touching any parser state.
                    case GPSEventType.Unknown:
                        var e = new GPSEventArgs();
                        e.TypeOfEvent = Data.TypeOfEvent;
                        e.Sentence = Data.Sentence;
                        NewGPSFix?.Invoke(this, e);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Fehler bei AddGPSData");
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                // After disposal, sentences for the nulled parsers throw inside AddGPSData2 and
                // are swallowed by its catch.
                Stop();
                GGA = null;
                GPGLL = null;
                GPRMC = null;
                PGRME = null;
                GSV = null;
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        ~GPSHandler()
        {
            Dispose();
        }

        #endregion

        #region Private Methods

        void FireTimeOut()
        {
            GGA.FixQuality = GGA.FixQualityEnum.Invalid;
            GPSEventArgs e = new GPSEventArgs();
            e.TypeOfEvent = GPSEventType.TimeOut;
            NewGPSFix?.Invoke(this, e);
        }

        /// <summary>
        /// Also called from the timer thread. FixQuality is set Invalid before the event, so
        /// handlers see the lost state.
        /// </summary>
        public void FireFixLost()
        {
            GGA.FixQuality = GGA.FixQualityEnum.Invalid;
            GPSEventArgs e = new GPSEventArgs();
            e.TypeOfEvent = GPSEventType.FixLost;
            NewGPSFix?.Invoke(this, e);
        }

        void ParseGLL(string strGLL)
        {
            GPGLL.ParseGLL(strGLL);
            GPSEventArgs e = new GPSEventArgs();
            e.TypeOfEvent = GPSEventType.GPGLL;
            e.Sentence = strGLL;
            NewGPSFix?.Invoke(this, e);
        }

        /// <summary>
        /// GSV only accumulates here; subscribers hear of satellites through ClearGSV's notice at
        /// the next GGA.
        /// </summary>
        void ParseGSV(string strGSV)
        {
            GSV.AddSentence(strGSV);
        }

        /// <summary>
        /// The stream's GSA type lands here and raises no event; only GNGSA passed to AddGPSData
        /// does.
        /// </summary>
        void ParseGPGSA(string strGSA)
        {
            GSA.ParseGSA(strGSA);
        }

        void ParseGNGSA(string strGSA)
        {
            GSA.ParseGSA(strGSA);
            GPSEventArgs e = new GPSEventArgs();
            e.TypeOfEvent = GPSEventType.GNGSA;
            e.Sentence = strGSA;
            NewGPSFix?.Invoke(this, e);
        }

        /// <summary>
        /// The notice is raised before clearing and only when satellites were collected, so
        /// handlers can still read this epoch's list.
        /// </summary>
        void ClearGSV()
        {
            if (GSV.Satellites.Any())
            {
                GPSEventArgs e = new GPSEventArgs();
                e.TypeOfEvent = GPSEventType.GSV;
                e.Sentence = "";
                NewGPSFix?.Invoke(this, e);
            }
            this.GSV.Clear();
        }

        void ClearETC()
        {
            ETC.Clear();
        }

        void ClearINSNAVI()
        {
            INSNAVI.Clear();
        }

        /// <summary>
        /// Same pattern as ClearGSV, for the satellites used in the solution.
        /// </summary>
        void ClearGSA()
        {
            if (GSA.PRNInSolution.PrnInSolution.Any())
            {
                GPSEventArgs e = new GPSEventArgs();
                e.TypeOfEvent = GPSEventType.GSA;
                e.Sentence = "";
                NewGPSFix?.Invoke(this, e);
            }
            this.GSA.Clear();
        }

        void ParseGGA(string strGGA)
        {
            // Restarting the countdown means FixLost fires only after 2000 ms without a GGA.
            tmrFixLost.Stop();
            tmrFixLost.Start();

            // Quality before this sentence, used below to detect a change from valid to Invalid.
            GGA.FixQualityEnum current = GGA.FixQuality;



            GGA.ParseGGA(strGGA);

            GPSEventArgs e = new GPSEventArgs();
            e.TypeOfEvent = GPSEventType.GGA;
            e.Sentence = strGGA;
            NewGPSFix?.Invoke(this, e);

            // The summary is built only when someone listens; otherwise AktuellerEpochenAbschluss
            // keeps its old value.
            if (OnEpochComplete != null)
            {
                EpochenAbschluss ea = new();
                ea.Sammeln();
                FireEpochenAbschluss(ea);
            }

            // Clearing after both events lets GGA and epoch handlers still read this epoch's GSA,
            // GSV, ETC and INSNAVI data, and the next batch starts empty.
            Clear();

            // Fires only on a change from valid to Invalid, so consecutive invalid GGAs raise it
            // once.
            if (current != GGA.FixQualityEnum.Invalid && GGA.FixQuality == GGA.FixQualityEnum.Invalid) FireFixLost();
        }

        /// <summary>
        /// Löst ein neues GPSEvent für den Abschluss einer NMEA-Epoche aus
        /// </summary>
        /// <param name="epochenAbschluss"></param>
        public void FireEpochenAbschluss(EpochenAbschluss epochenAbschluss)
        {
            // Stored before the event so handlers and later readers get the same object.
            AktuellerEpochenAbschluss = epochenAbschluss;
            OnEpochComplete?.Invoke(this, new GPSEpocheCompletedEventArgs(epochenAbschluss));
        }

        void ParseRMC(string strRMC)
        {
            GPRMC.ParseRMC(strRMC);
            GPSEventArgs e = new GPSEventArgs();
            e.TypeOfEvent = GPSEventType.GPRMC;
            e.Sentence = strRMC;
            NewGPSFix?.Invoke(this, e);

            
        }

        void ParseRME(string strRME)
        {
            PGRME.ParseRME(strRME);
            GPSEventArgs e = new GPSEventArgs();
            e.TypeOfEvent = GPSEventType.PGRME;
            e.Sentence = strRME;
            NewGPSFix?.Invoke(this, e);
        }

        void ParseGST(string strGST)
        {
            GNGST.ParseGST(strGST);
            GPSEventArgs e = new GPSEventArgs();
            e.TypeOfEvent = GPSEventType.GST;
            e.Sentence = strGST;
            NewGPSFix?.Invoke(this, e);
        }

        void ParseETC(string strETC)
        {
            ETC.ParseETC(strETC);
            GPSEventArgs e = new GPSEventArgs();
            e.TypeOfEvent = GPSEventType.ETC;
            e.Sentence = strETC;
            NewGPSFix?.Invoke(this, e);
        }

        private void ParseINSNAVI(string strINSNAVI)
        {
            INSNAVI.ParseINSNAVI(strINSNAVI);
            GPSEventArgs e = new GPSEventArgs();
            e.TypeOfEvent = GPSEventType.INSNAVI;
            e.Sentence = strINSNAVI;
            NewGPSFix?.Invoke(this, e);
        }

        void ParseLeicaLeir(string strLeir)
        {
            // Leica position records go into the same GNGST object that GST sentences update and
            // ETC's tilt accuracy reads.
            GNGST.ParseLeicaPleirPosDatensatz(strLeir);

            GPSEventArgs e = new GPSEventArgs();
            e.TypeOfEvent = GPSEventType.LeicaPleirPos;
            e.Sentence = strLeir;
            NewGPSFix?.Invoke(this, e);
        }

        /// <summary>
        /// Reads NMEA ddmm.mmmm: the text from the '.' is fractional minutes, the two digits before
        /// it whole minutes, the rest degrees. For example, "4807.038" with "N" gives 48 + 7.038/60
        /// = 48.1173, and "S" or "W" negates it. Empty input or any parse failure, such as no '.'
        /// or fewer than two digits before it, returns 0, the same as a real 0°.
        /// </summary>
        internal static double GPSToDecimalDegrees(string DM, string Dir)
        {
            try
            {
                if (DM == "" || Dir == "") return 0;
                //Decimals
                string strDec = DM.Substring(DM.IndexOf("."));
                var decimals = double.Parse(strDec, NumberFormatEnUs);
                //Minutes
                string strMin = DM.Substring(DM.IndexOf(".") - 2, 2);
                var minutes = double.Parse(strMin, NumberFormatEnUs);
                //Degrees
                string strDeg = DM.Substring(0, DM.IndexOf(".") - 2);
                var degrees = double.Parse(strDeg, NumberFormatEnUs);

                if (Dir == "S" || Dir == "W")
                {
                    degrees = -(degrees + (minutes + decimals) / 60);
                }
                else
                {
                    degrees += (minutes + decimals) / 60;
                }

                return degrees;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// en-US with user overrides off, so '.' is the decimal separator whatever the machine's
        /// culture.
        /// </summary>
        internal static System.Globalization.NumberFormatInfo NumberFormatEnUs = new CultureInfo("en-US", false).NumberFormat;

        internal static bool dblTryParse(string str, out Double result)
        {
            try
            {
                result = Double.Parse(str, NumberFormatEnUs);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        internal static bool intTryParse(string str, out int result)
        {
            try
            {
                result = int.Parse(str, NumberFormatEnUs);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }
        /// <summary>
        /// Returns 0 both for "0" and for unparsable input such as "" or null.
        /// </summary>
        internal static int intTryParse(string str)
        {
            try
            {
                return int.Parse(str, NumberFormatEnUs);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Characters 3 to 5 are the sentence type after "$" and the two-letter talker. For
        /// example, "$GNGGA" and "$GPGGA" both give "GGA". Strings shorter than six characters are
        /// Unknown (a cut-off sentence must not end the caller's read loop).
        /// </summary>
        internal static GPSEventType String2Eventtype(string strData)
        {
            if (strData.Length < 6)
                return GPSEventType.Unknown;
            switch (strData.Substring(3, 3))
            {
                case "GGA":
                    return GPSEventType.GGA;
                case "GSA":
                    return GPSEventType.GSA;
                case "GSV":
                    return GPSEventType.GSV;
                case "GST":
                    return GPSEventType.GST;
                case "ETC":
                    return GPSEventType.ETC;
                default:
                    // "$PLEIR,POS" gives "EIR" at this position, so it is matched by prefix
                    // instead; "$INS.NAVI" likewise falls through to the check below.
                    if (strData.StartsWith("$PLEIR,POS"))
                        return GPSEventType.LeicaPleirPos;
                    break;
            }
            if (strData.StartsWith("$INS.NAVI"))
                return GPSEventType.INSNAVI;
            // Everything else, RMC and GLL included, is Unknown and reaches NewGPSFix unparsed.
            return GPSEventType.Unknown;
        }

        /// <summary>
        /// Appends a chunk and emits one complete sentence per pass until a pass changes nothing. A
        /// sentence counts as complete only once the next '$' arrives, so "$GPGGA,...*47\r\n$GPG"
        /// emits the GGA and keeps "$GPG" buffered.
        /// </summary>
        public void AddNmea(string strTMPData)
        {
            strData += strTMPData;

            string strLast = "";
            while (strData != strLast)
            {
                strLast = strData;
                strData = GetNmeaString(strData);
            }
        }

        /// <summary>
        /// Takes one whole sentence with no buffering or splitting: only the checksum test, then
        /// the same batching as streamed text.
        /// </summary>
        public void AddNmeaDirekt(string strTMPData)
        {
            if (CheckSentence(strTMPData))
                FireEvent(String2Eventtype(strTMPData), strTMPData);
        }

        private string GetNmeaString(string strNMEA)
        {
            // Line breaks are removed from the whole buffer, so only the next '$' ends a sentence.
            strNMEA = strNMEA.Replace("\n", "").Replace("\r", "");

            int FirstPosition = strNMEA.IndexOf("$");
            // Nothing is cut when there is no '$' or when it is second from the end; once a
            // sentence is cut out, any text before the first '$' is dropped with it.
            if ((FirstPosition >= 0) && (FirstPosition != strNMEA.Length - 2))
            {
                int SecondPosition = strNMEA.IndexOf("$", FirstPosition + 1);
                if (SecondPosition > -1)
                {
                    string str = strNMEA.Substring(FirstPosition, SecondPosition - FirstPosition).Trim();
                    if (str.StartsWith("$"))
                    {
                        if (CheckSentence(str))
                            FireEvent(String2Eventtype(str), str);
                    }
                    // The remainder starts at the next '$', so a sentence that fails the checksum
                    // is discarded without an event.
                    return strNMEA.Substring(SecondPosition);
                }
            }
            return strNMEA;
        }

        /// <summary>
        /// Prüft, ob der übertragene NMEA Datensatz die richtige Checksumme hat
        /// </summary>
        /// <param name="strSentence">NMEA Datensatz</param>
        /// <returns></returns>
        private bool CheckSentence(string strSentence)
        {
            try
            {
                // The checksum is the XOR of every character between '$' and '*', written as two
                // uppercase hex digits; "$A*41" passes since 'A' is 0x41, and a lowercase "4f"
                // never matches. A sentence with no '*' or with fewer than two characters after it
                // is accepted unchecked.
                int iStart = strSentence.IndexOf('$');
                int iEnd = strSentence.IndexOf('*');
                if (iStart >= iEnd) return true;
                if (iEnd + 3 > strSentence.Length) return true;

                byte iTmpChecksum = 0;
                for (int i = iStart + 1; i < iEnd; i++)
                {
                    iTmpChecksum ^= (byte)(strSentence[i]);
                }

                string strReceivedChecksum = iTmpChecksum.ToString("X2");
                string strGetChecksum = strSentence.Substring(iEnd + 1, 2);

                return (strReceivedChecksum == strGetChecksum);
            }
            catch
            {
                // Rethrown, so exceptions reach the caller of AddNmea or AddNmeaDirekt.
                throw;
            }
        }

        /// <summary>
        /// Both input paths end here, so streamed and direct sentences share the GGA batching in
        /// AddGPSData.
        /// </summary>
        private void FireEvent(GPSEventType type, string sentence)
        {
            GPSData tmpData = new GPSData();
            tmpData.TypeOfEvent = type;
            tmpData.Sentence = sentence;
            AddGPSData(tmpData);
        }

        #endregion
    }
}
