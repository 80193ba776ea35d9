using SQLite;

namespace NorbeTia.Datenbank.Datenaustausch.G8A {
    /// <summary>
    /// A point of the section's point store (PS.db) with the tables of its positions and heights, as
    /// GEO8PunktspeicherDB reads them; Lage and Hoehe are joined there, not stored.
    /// </summary>
    public class GEO8PKT {
        public int ID { get; set; }
        public int Neu { get; set; }
        public string Punktnummer { get; set; }

        [Ignore]
        public GEO8Lage Lage { get; set; }
        [Ignore]
        public GEO8Hoehe Hoehe { get; set; }

        public class GEO8Lage {
            public int PKTID { get; set; }
            public int LST { get; set; }
            public int LSTSystem { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
        }

        public class GEO8Hoehe {
            public int PKTID { get; set; }
            public int HST { get; set; }
            public int HSTSystem { get; set; }
            public double hoehe { get; set; }
        }
    }
}
