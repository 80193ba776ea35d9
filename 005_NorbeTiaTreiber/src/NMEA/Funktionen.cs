/*
 * Maps an NMEA talker prefix and a satellite PRN to a satellite system, returning UNKNOWN for
 * anything it cannot place.
 */
using System;

namespace NorbeTia.Treiber.NMEA
{
    internal class Funktionen
    {


        public static GSV.Satellite.SatelliteSystem GetSatellitenSystemVonDatensatz(string talker, string prn)
        {
            var SatID = GSV.Satellite.SatelliteSystem.UNKNOWN;

            // Both inputs must be non-blank, and the PRN must parse as an int even for talkers
            // whose system follows from the prefix alone, so "GP" with PRN "x" gives UNKNOWN.
            if (string.IsNullOrWhiteSpace(talker) || string.IsNullOrWhiteSpace(prn))
                return SatID;

            // Trimming and upper-casing let " gp" match "GP".
            talker = talker.Trim().ToUpper();

             

            if (!int.TryParse(prn, out var iPRN))
                return SatID;

            switch (talker)
            {
                case "GP" : 
                    return GSV.Satellite.SatelliteSystem.GPS;
                case "GL" :
                    return GSV.Satellite.SatelliteSystem.GLONASS;
                case "GA":
                    return GSV.Satellite.SatelliteSystem.GALILEO;
                case "GB":
                case "BD":
                    return GSV.Satellite.SatelliteSystem.BEIDOU;
                case "GQ":
                    return GSV.Satellite.SatelliteSystem.QZSS;
                // The combined talker names no system, so the PRN range decides: 70 is GLONASS,
                // 210 is BEIDOU, and a PRN outside every range, such as 100, breaks out to
                // UNKNOWN.
                case "GN":
                    {
                        if (iPRN >= 1 && iPRN <= 32) //GPS
                            return GSV.Satellite.SatelliteSystem.GPS;
                        if (iPRN >= 65 && iPRN <= 96) //GLONASS
                            return GSV.Satellite.SatelliteSystem.GLONASS;
                        if (iPRN >= 301 && iPRN <= 336) //Galileo
                            return GSV.Satellite.SatelliteSystem.GALILEO;
                        if (iPRN >= 401 && iPRN <= 437 || iPRN >= 201 && iPRN <= 237) //BEIDOU
                            return GSV.Satellite.SatelliteSystem.BEIDOU;
                        if (iPRN >= 193 && iPRN <= 200) //QZSS
                            return GSV.Satellite.SatelliteSystem.QZSS;

                        break;
                    }
            }
            return SatID;
        }






    }
}
