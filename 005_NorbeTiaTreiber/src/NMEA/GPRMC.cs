/*
 * Parses an RMC sentence for its time of fix, data status and field 12 recommendation, in that
 * order; an exception part way leaves the later values as they were.
 */
using System;
using static NorbeTia.Treiber.NMEA.GPSHandler;

namespace NorbeTia.Treiber.NMEA
{
    public class GPRMC
    {
        public void ParseRMC(string NMEAsentence)
        {
            try
            {
                if (NMEAsentence.IndexOf('*') > 0)
                {
                    NMEAsentence = NMEAsentence.Substring(0, NMEAsentence.IndexOf('*'));
                }

                var NMEAParts = NMEAsentence.Split(',');

                // The date is today's UTC date at parse time, and the sentence's hhmmss is added
                // to it; for example, "123519" gives 12:35:19 today.
                if (NMEAParts[1].Length >= 6)
                {
                    var t = new TimeSpan(
                        int.Parse(NMEAParts[1].Substring(0, 2)),
                        int.Parse(NMEAParts[1].Substring(2, 2)),
                        int.Parse(NMEAParts[1].Substring(4, 2)));
                    DateTime d = DateTime.UtcNow;
                    d = d.Add(-d.TimeOfDay);
                    TimeOfFix = d.Add(t);
                }

                // Anything but "A" is taken as V. A sentence with fewer than 13 fields throws on
                // field 12 after this line, leaving Rec unchanged.
                Dataresult = (NMEAParts[2] == "A" ? DatenlageEnum.A : DatenlageEnum.V);
                Rec = (NMEAParts[12] == "S" ? Recommendation.S : NMEAParts[12] == "D" ? Recommendation.D : Recommendation.E);
            }
            catch
            {
            }
        }

        public DateTime TimeOfFix
        {
            get;
            private set;
        }

        public DatenlageEnum Dataresult
        {
            get;
            private set;
        }

        public enum DatenlageEnum
        {
            A,
            V,
        }
        public Recommendation Rec
        {
            get;
            private set;
        }
    }
}
