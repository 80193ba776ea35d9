/*
 * Holds one edge of a sketch as two project points, P1 and P2, with P2 null while the sketch has
 * only its start point. Its length comes from the Lage of each point whose LST matches the
 * configured Standard_LST, with the first Lage asked for the line to the second. A missing point
 * or Lage yields null or 0. Points may arrive as ID-only stubs, and AusDbLadenAsync replaces them
 * with full records from the active project.
 */
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Mathe;
using Punkt = NorbeTia.Datenbank.Projekt.Punkt;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Linienerfassung
{
    public class SkizzenLinienSegment
    {
        public Punkt P1 { get; set; }
        public Punkt P2 { get; set; }
        public SkizzenLinienSegment() { }
        public SkizzenLinienSegment(Punkt P1)
        {
            this.P1 = P1;
        }
        public SkizzenLinienSegment(Punkt P1, Punkt P2) : this(P1)
        {
            this.P2 = P2;
        }
        /// <summary>
        /// Replaces the placeholder points with the full records from the active project; P1 must
        /// be non-null beforehand, P2 is missing in a one-point sketch.
        /// </summary>
        public async Task AusDbLadenAsync()
        {
            P1 = await Projektmanager.Instanz.AktivesProjekt.Punkte.GetAsync(P1.ID);
            if (P2 != null)
            P2 = await Projektmanager.Instanz.AktivesProjekt.Punkte.GetAsync(P2.ID);
        }
        /// <summary>
        /// Returns null when P1 has no Lage with the configured Standard_LST. If several match,
        /// FirstOrDefault takes the first.
        /// </summary>
        public Lage GetLage1()
        {
            return P1.Lagen.Where(x => x.LST == Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_LST).FirstOrDefault();
        }
        public Lage GetLage2()
        {
            return P2.Lagen.Where(x => x.LST == Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_LST).FirstOrDefault();
        }
        /// <summary>
        /// Both points must exist and carry a positive ID. An ID of 0 or below counts as
        /// incomplete, so such a segment gets no line and no length.
        /// </summary>
        public bool IstVollständig
        {
            get => (P1 != null && P1.ID > 0 && P2 != null && P2.ID > 0);
        }
        /// <summary>
        /// Yields 0 both for incomplete segments and for points lacking a matching Lage, so a 0
        /// does not tell these cases apart.
        /// </summary>
        public double Strecke()
        {
            var Linie = GetLinie();
            if (Linie == null) return 0;
            return Linie.Stecke;
        }
        public Linie GetLinie()
        {
            if (!IstVollständig) return null;

            Lage L1 = GetLage1();
            Lage L2 = GetLage2();
            if (L1 == null || L2 == null) return null;

            return L1.LinieZu(L2);
        }

        /// <summary>
        /// Reverses the direction of the segment. On a one-point segment this leaves P1 null and P2
        /// set, and IstVollständig stays false.
        /// </summary>
        public void PunkteTauschen()
        {
            var tmp = P1;
            P1 = P2;
            P2 = tmp;
        }
    }


}
