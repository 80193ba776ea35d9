/*
 * Keeps a line sketch as an ordered list of segments between project points. It is loaded from,
 * and saved back to, a graphic object's name/value properties, with one JSON property per segment.
 * AddLinienPunkt chains segments so that each new one starts where the previous one ended. Once
 * the first start point and the last end point share an ID, the sketch counts as closed: hit
 * testing switches to path containment, drawing fills the area, and GetArea returns a value.
 * SpeichernAsync rewrites all stored rows and puts the sketch on the display list. LöschenAsync
 * removes the rows and the display entry and resets ID to 0.
 */
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.KartenZeichnen.Objekte;
using NorbeTiaLT.Mathe;
using IXRITRA.Logging;
using Serilog;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Linienerfassung
{
    public class GrafikBasisLinienSkizze : GrafikBasis
    {
        public string Bezeichnung { get; set; }

        private ILogger log = App.Log.ForContext<GrafikBasisLinienSkizze>();

        [JsonIgnore]
        public List<SkizzenLinienSegment> Segemente { get; } = new List<SkizzenLinienSegment>();
        /// <summary>
        /// Updated only by Absteckung_Zeichen, so it holds the foot point from the latest staking
        /// draw.
        /// </summary>
        public NorbeTiaLT.Mathe.Punkt Lotfußpunkt { get; private set; } = new NorbeTiaLT.Mathe.Punkt();

        /// <summary>
        /// 0 means the sketch has no stored graphic object yet. SpeichernAsync then creates one,
        /// and LöschenAsync sets the value back to 0.
        /// </summary>
        public int ID { get; set; } = 0;
        /// <summary>
        /// When true, Zeichnen_Intern leaves out the dashed line from the current position to the
        /// last point.
        /// </summary>
        public bool Absteckung { get; set; } = false;

        public GrafikBasisLinienSkizze()
        {
            _Geometrie = GeometrieOption.GmLiteLinienSkizzen;
        }
        public override int Zeichenreihenfolge => 0;

        public delegate void LotfußpunktChangedHandler(object sender, NorbeTiaLT.Mathe.Punkt Lotfußpunkt);
        public event LotfußpunktChangedHandler LotfußpunktChanged;

        /// <summary>
        /// Property names are trimmed before matching, and unknown names are ignored. Segments are
        /// added in the order the properties appear in lstGrafikEigenschaften, which SpeichernAsync
        /// fills in list order.
        /// </summary>
        public static async Task<GrafikBasisLinienSkizze> LadenAsync(GrafikObjekt Master)
        {
            GrafikBasisLinienSkizze Rückgabe = new GrafikBasisLinienSkizze();
            var opt = new JsonSerializerOptions();
            opt.Converters.Add(new SkizzenLinienSegmentJsonConverter());
            Rückgabe.ID = Master.ID;
            foreach (var itm in Master.lstGrafikEigenschaften)
            {
                switch (itm.Name.Trim())
                {

                    case "Bezeichnung":
                        Rückgabe.Bezeichnung = itm.Wert;
                        break;

                    case "segment":
                        // A segment whose JSON fails to parse is skipped without notice. If
                        // AusDbLadenAsync throws, the segment has already been added and stays in
                        // the list.
                        try
                        {
                            using var ms = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(itm.Wert));
                            Rückgabe.Segemente.Add(await JsonSerializer.DeserializeAsync<SkizzenLinienSegment>(ms, opt));
                            await Rückgabe.Segemente.Last().AusDbLadenAsync();
                        }
                        catch (Exception)
                        {
                        }
                        break;
                }
            }
            return Rückgabe;
        }

        /// <summary>
        /// Closed sketches test whether the point lies inside the path in graphic coordinates. Open
        /// sketches convert the point to ETRS coordinates and return true if it is within 2 of any
        /// complete segment's line.
        /// </summary>
        public bool InDerNäheVon(SKPoint point)
        {
            if (IstSkizzeGeschlossen())
            {
                return GetPfad().Contains(point.X, point.Y);
            }
            else
            {
                NorbeTiaLT.Mathe.Punkt temp = GrafikAnzeige.GetEtrsKoordinate(point);
                foreach (var seg in Segemente)
                {
                    if (seg.IstVollständig)
                    {
                        if (seg.GetLinie().GetDistanceTo(temp) <= 2)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Adds up Strecke of complete segments only, then rounds to two decimals; for example,
        /// 3.456 + 4.001 = 7.457 gives 7.46.
        /// </summary>
        public double GetUmfang()
        {
            log.TraceStart("GetUmfang");
            double umfang = 0;
            foreach (var seg in Segemente)
            {
                if (seg.IstVollständig)
                {
                    umfang += seg.Strecke();
                }
            }
            umfang = Math.Round(umfang, 2);
            log.Debug("Umfang-> {0}", umfang);
            return umfang;
        }
        public SKPath GetPfad()
        {
            SKPath path = new SKPath();
            foreach (var seg in Segemente)
            {
                if (seg.IstVollständig)
                {
                    // A new subpath starts at the first segment, or whenever the previous
                    // segment's end point ID differs from this start point ID, so gaps are not
                    // bridged. The first check short-circuits, which avoids reading index -1.
                    if (seg == Segemente[0] || Segemente[Segemente.IndexOf(seg) - 1].P2.ID != seg.P1.ID)
                        path.MoveTo(seg.P1.GetGrafikKoordinate());
                    path.LineTo(seg.P2.GetGrafikKoordinate());
                }
            }
            // Close adds the line back to the start of the last subpath, so the fill in
            // Zeichnen_Intern covers the whole area.
            if (IstSkizzeGeschlossen())
            {
                path.Close();
            }
            return path;
        }
        /// <summary>
        /// Counts only segments marked complete, so a trailing segment still waiting for P2 is not
        /// counted.
        /// </summary>
        public double GetAnzahlSegmente()
        {
            log.TraceStart("GetAnzahlSegmente");
            return Segemente.Where(x => x.IstVollständig).Count();
        }

        public double GetArea()
        {
            log.TraceStart("GetArea");
            // Error-Handling : Grundbegingung erfüllt?
            if (!IstSkizzeGeschlossen())
            {
                log.Debug("Skizze nicht geschlossen. Rückgabe = 0m²");
                return 0;
            }
            // Alle Punkte aller Segmente in eine Liste sammeln
            var Punkte = new List<Lage>();
            // Collects the first start point and then every end point. For a closed chain A→B,
            // B→C, C→A this yields A, B, C, A, so the closing term after the loop pairs A with A
            // and adds zero.
            Punkte.Add(Segemente[0].GetLage1());
            foreach (var seg in Segemente) Punkte.Add(seg.GetLage2());

            // Area über die Schuhbandformel (Surveyor's Formula) berechnen
            var einzelParameter = Punkte.GetEnumerator();
            if (!einzelParameter.MoveNext()) return 0;

            var first = einzelParameter.Current;
            var old = first;
            decimal sum = 0;

            while (einzelParameter.MoveNext())
            {
                var neu = einzelParameter.Current;

                // Shoelace term. For A(0,0), B(4,0), C(4,3) the terms are 0, -12 and 0, giving a
                // sum of -12. Half of that in absolute value is 6; Math.Abs removes the sign that
                // comes from the orientation.
                sum += (neu.X * old.Y) - (old.X * neu.Y);
                old = neu;
            }
            sum += (first.X * old.Y) - (old.X * first.Y);
            var flaeche = Math.Abs(Convert.ToDouble(sum / 2));
            flaeche = Math.Round(flaeche, 2);
            return flaeche;
        }

        public async Task SpeichernAsync()
        {
            log.TraceStart("SpeichernAsync");
            // The new object is inserted with fixed field values, and its ID is read back from tmp
            // after the insert.
            if (ID == 0)
            {
                log.Information("Skizze hat keine ID und wird als neues GrafikObjekt gespeichert");
                var tmp = new GrafikObjekt()
                {
                    GEOMETRIE = 99,
                    HERKUNFT = 0,
                    LST = "489"
                };
                await NorbeTiaLT.Klassen.Projektmanager.Instanz.AktivesProjekt.Grafikobjekte.InsertAsync(tmp);
                ID = tmp.ID;
            }
            log.Verbose("Lade Original Grafik-Objekt aus Datenbank");
            // If the stored object is not found, nothing is written, but the sketch is still added
            // to the display below.
            var o = (await NorbeTiaLT.Klassen.Projektmanager.Instanz.AktivesProjekt.Grafikobjekte.GetAllAsync(new List<int>() { ID })).FirstOrDefault();
            if (o != null)
            {
                // All existing coordinates and properties are deleted before rewriting, so the
                // stored state matches the current in-memory sketch.
                if (o.lstKoordinaten.Any())
                {
                    log.Verbose("Lösche Grafik-Koordinaten");
                    foreach (var k in o.lstKoordinaten)
                    {
                        await NorbeTiaLT.Klassen.Projektmanager.Instanz.AktivesProjekt.GrafikKoordinaten.DeleteAsync(k);
                    }
                }
                if (o.lstGrafikEigenschaften.Any())
                {
                    log.Verbose("Lösche Grafik-Eigenschaft");
                    foreach (var k in o.lstGrafikEigenschaften)
                    {
                        await NorbeTiaLT.Klassen.Projektmanager.Instanz.AktivesProjekt.GrafikEingenschaften.DeleteAsync(k);
                    }
                }
                log.Verbose("Speicher Grafik-Eigenschaft Bezeichnung");
                await NorbeTiaLT.Klassen.Projektmanager.Instanz.AktivesProjekt.GrafikEingenschaften.InsertAsync(new GrafikEigenschaft() { OBJEKT_ID = ID, Name = "Bezeichnung", Wert = Bezeichnung });
                log.Verbose("Speicher Linien-Segemente");
                var opt = new JsonSerializerOptions();
                opt.Converters.Add(new SkizzenLinienSegmentJsonConverter());
                // Every segment is written, including an incomplete last one, in list order so
                // that LadenAsync restores the same sequence.
                foreach (var itm in Segemente)
                {
                    await NorbeTiaLT.Klassen.Projektmanager.Instanz.AktivesProjekt.GrafikEingenschaften.InsertAsync(new GrafikEigenschaft() { OBJEKT_ID = ID, Name = "segment", Wert = Encoding.UTF8.GetString(JsonSerializer.SerializeToUtf8Bytes<SkizzenLinienSegment>(itm, opt)) });
                }
            }
            log.Verbose("Füge Skizze der Grafik-Anzeige zu");
            // Placed at the front of the display list, then the canvas is invalidated so the
            // sketch gets redrawn.
            Klassen.Projektmanager.Instanz.GrafikAnzeige.GrafikObjekte.Insert(0, this);
            log.Verbose("Aktualisiere Zeichensurface");
            GsTouchCanvasView.Current.InvalidateSurface();
        }

        public async Task LöschenAsync()
        {
            log.TraceStart("LöschenAsync");
            // Child coordinates and properties are deleted before the graphic object itself.
            // Resetting ID afterwards makes a later SpeichernAsync create a fresh object.
            var o = (await NorbeTiaLT.Klassen.Projektmanager.Instanz.AktivesProjekt.Grafikobjekte.GetAllAsync(new List<int>() { ID })).FirstOrDefault();
            if (o != null)
            {
                foreach (var k in o.lstKoordinaten)
                {
                    await NorbeTiaLT.Klassen.Projektmanager.Instanz.AktivesProjekt.GrafikKoordinaten.DeleteAsync(k);
                }
                foreach (var k in o.lstGrafikEigenschaften)
                {
                    await NorbeTiaLT.Klassen.Projektmanager.Instanz.AktivesProjekt.GrafikEingenschaften.DeleteAsync(k);
                }

                await NorbeTiaLT.Klassen.Projektmanager.Instanz.AktivesProjekt.Grafikobjekte.DeleteAsync(o);
            }
            Klassen.Projektmanager.Instanz.GrafikAnzeige.GrafikObjekte.Remove(this);
            GsTouchCanvasView.Current.InvalidateSurface();
            ID = 0;
        }

        /// <summary>
        /// Example with points A, B, C: A creates a segment with only P1, B fills its P2, and C
        /// adds a new segment B→C.
        /// </summary>
        public void AddLinienPunkt(NorbeTia.Datenbank.Projekt.Punkt P)
        {
            log.TraceStart("AddLinienPunkt");
            log.Debug("Anzahl vorhandener Segmente {0}", Segemente.Count());
            if (Segemente.Any())
            {
                var tmp = Segemente.Last();
                if (tmp.P2 == null)
                {
                    log.Information("Vollende Liniensegment P2");
                    tmp.P2 = P;
                }
                else
                {
                    log.Information("Erzeuge Nächstes Linien-Segment (2)");
                    Segemente.Add(new SkizzenLinienSegment(Segemente[Segemente.Count - 1].P2, P));
                }
            }
            else
            {
                log.Information("Erzeuge erstes Linien-Segment");
                Segemente.Add(new SkizzenLinienSegment(P));
            }
        }
        /// <summary>
        /// The normal draw never adds the dashed line to the current position.
        /// </summary>
        public override void Zeichnen(SKCanvas Zeichenfläche)
        {
            Zeichnen_Intern(Zeichenfläche, false);
        }

        /// <summary>
        /// Needs at least two segments. Only point IDs are compared, not coordinates.
        /// </summary>
        public bool IstSkizzeGeschlossen()
        {
            if (Segemente.Count > 1 && Segemente.First().P1.ID == Segemente.Last().P2.ID)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Uses only the first segment as the staking target line.
        /// </summary>
        public void Absteckung_Zeichen(SKCanvas Zeichenfläche)
        {
            var seg = Segemente[0];
            var Ziel = seg.GetLinie();

            // 1. Zeichne die Ziellinie
            Zeichenfläche.DrawLine(Ziel.P1.GetGrafikPunkt(), Ziel.P2.GetGrafikPunkt(), ZeichenStifte.LinieGrün);

            // 2. Zeichne die Linienverlängerung
            SKPoint temp;
            // Extends the line past each end using BerechnePunkt(5000), the second time on the
            // line with its points swapped.
            temp = Ziel.BerechnePunkt(5000).GetGrafikPunkt();
            Zeichenfläche.DrawLine(Ziel.P1.GetGrafikPunkt(), temp, ZeichenStifte.LinienVerlängerungAbsteckung);
            temp = Ziel.PunkteTauschen().BerechnePunkt(5000).GetGrafikPunkt();
            Zeichenfläche.DrawLine(Ziel.P2.GetGrafikPunkt(), temp, ZeichenStifte.LinienVerlängerungAbsteckung);

            // Drops a perpendicular from the current position's centroid onto the target line.
            // LotfußpunktChanged is raised on every draw, not only when the foot point moves.
            Lotfußpunkt = Ziel.Lotfußpunkt(GrafikAnzeige.GetEtrsKoordinate(Klassen.Projektmanager.Instanz.GrafikAnzeige.AktuellePosition.Schwerpunkt));
            LotfußpunktChanged?.Invoke(this, Lotfußpunkt);
            temp = Lotfußpunkt.GetGrafikPunkt();
            Zeichenfläche.DrawLine(Klassen.Projektmanager.Instanz.GrafikAnzeige.AktuellePosition.Schwerpunkt, temp, ZeichenStifte.LinieGestricheltEigenePositionZumZiel);
        }

        public void Zeichnen_Intern(SKCanvas Zeichenfläche, bool AbschlußMitEigenerPosition)
        {
            var p = GetPfad();
            if (IstSkizzeGeschlossen())
            {
                Zeichenfläche.DrawPath(p, ZeichenStifte.FlächeGrau);
            }
            Zeichenfläche.DrawPath(p, ZeichenStifte.LinieGrün);

            // Draws a dashed line from the current position to the last segment's P2, or to its P1
            // while P2 is still unset.
            if (AbschlußMitEigenerPosition && !Absteckung)
            {
                var tmpSeg = Segemente.LastOrDefault();
                if (tmpSeg != null)
                {
                    NorbeTia.Datenbank.Projekt.Punkt tmp = tmpSeg.P1;
                    if (tmpSeg.P2 != null) tmp = tmpSeg.P2;
                    p = new SKPath();
                    p.MoveTo(Klassen.Projektmanager.Instanz.GrafikAnzeige.AktuellePosition.Schwerpunkt);
                    p.LineTo(tmp.GetGrafikKoordinate());
                    Zeichenfläche.DrawPath(p, ZeichenStifte.LinieGestricheltEigenePositionZumZiel);
                }
            }
        }

        /// <summary>
        /// Closes the sketch by appending a segment from the last end point back to the first start
        /// point; for example, A→B, B→C gets C→A. Nothing is added if fewer than two segments exist
        /// or the ring is already closed by ID.
        /// </summary>
        public void FlächeBilden()
        {
            if (Segemente.Count < 2) return;
            if (Segemente[0].P1.ID != Segemente[Segemente.Count - 1].P2.ID)
            {
                Segemente.Add(new SkizzenLinienSegment(Segemente[Segemente.Count - 1].P2, Segemente[0].P1));
            }
        }
    }
}
