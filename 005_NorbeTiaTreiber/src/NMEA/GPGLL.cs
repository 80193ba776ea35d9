/*
 * Parses a GLL sentence into a position, a time of day and a validity flag, each read on its own.
 * A bad position or time becomes null, while a sentence cut short before field 6 leaves the
 * previous validity flag in place.
 */
using System;

namespace NorbeTia.Treiber.NMEA
{
    public class GPGLL
    {
        private Coordinate _position;
        private TimeSpan? _timeOfSolution;
        private bool _dataValid;

        public GPGLL()
        {
        }

        public void ParseGLL(string NMEAsentence)
        {
            try
            {
                // The '*' checksum suffix is cut off so it cannot stick to the last field.
                if (NMEAsentence.IndexOf('*') > 0)
                {
                    NMEAsentence = NMEAsentence.Substring(0, NMEAsentence.IndexOf('*'));
                }

                var nmeaParts = NMEAsentence.Split(',');


                try
                {
                    // Fields 3 and 4 form the first Coordinate argument and fields 1 and 2 the
                    // second; GPSToDecimalDegrees returns 0 rather than throwing on bad text.
                    _position = new Coordinate(
                        GPSHandler.GPSToDecimalDegrees(nmeaParts[3], nmeaParts[4]),
                        GPSHandler.GPSToDecimalDegrees(nmeaParts[1], nmeaParts[2]));
                }
                catch
                {
                    _position = null;
                }

                try
                {
                    // Field 5 is hhmmss. The seconds run from character 4 to the end and must
                    // parse as a whole int, or the time becomes null.
                    _timeOfSolution = new TimeSpan(
                        int.Parse(nmeaParts[5].Substring(0, 2)),
                        int.Parse(nmeaParts[5].Substring(2, 2)),
                        int.Parse(nmeaParts[5].Substring(4)));
                }
                catch
                {
                    _timeOfSolution = null;
                }

                // Only an exact "A" counts as valid.
                _dataValid = (nmeaParts[6] == "A");

            }
            catch
            {
            }
        }

        public Coordinate Position
        {
            get
            {
                return _position;
            }
        }

        public TimeSpan? TimeOfSolution
        {
            get
            {
                return _timeOfSolution;
            }
        }

        public bool DataValid
        {
            get
            {
                return _dataValid;
            }
        }
    }
}
