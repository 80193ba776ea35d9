using NorbeTia.Datenbank.Projekt;
using static NorbeTia.Treiber.NMEA.EpochenAbschluss;

namespace NorbeTiaLT.Mathe
{
    public static class ExtensionMathe
    {
        /// <summary>
        /// Position einer GNSS-Epoche als Rechenpunkt
        /// </summary>
        public static Punkt GetPunkt(this EpochenUtmKoordinate3D k)
        {
            return new Punkt { X = k.X, Y = k.Y, Z = k.Z };
        }

        /// <summary>
        /// Linie von einer Lage zu einer anderen
        /// </summary>
        public static Linie LinieZu(this Lage von, Lage nach)
        {
            return new Linie(new Punkt(von.X, von.Y), new Punkt(nach.X, nach.Y));
        }
    }
}
