/*
 * Extension helpers for map drawing: they turn project coordinates (positions, calculation steps,
 * points and coordinate lists) into canvas points through GrafikAnzeige, measure distances and
 * angles between canvas points, and test whether something is visible on a canvas.
 * GetGrafikLinienzug builds an SKPath from a coordinate list, drawing straight pairs as lines and
 * arc points as circular arcs. Erweitern keeps one cached rectangle in static fields, shared by
 * every caller, and IstSichtbar(SKPoint) depends on it. The file also has colour conversions
 * between System.Drawing and SkiaSharp, and a numeric test for strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Treiber.NMEA;
using static NorbeTia.Treiber.NMEA.EpochenAbschluss;
using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.Klassen;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace NorbeTiaLT
{
    public static class CompilerErweiterung
    {
        /// <summary>
        /// Cache for Erweitern: the last canvas seen and the enlarged rectangle computed for it.
        /// </summary>
        static SKCanvas cacheCanvas;
        static SKRect cacheRect;
        public static Location GetXamarinLocation(this EpochenUtmKoordinate3D k)
        {
            return new Location(k.GeografischeKoordinate.Y, k.GeografischeKoordinate.X, k.Z);
        }
        /// <summary>
        /// Euclidean distance, e.g. (0,0) to (3,4) gives sqrt(9+16) = 5.
        /// </summary>
        public static double GetDistanceTo(this SKPoint p1, SKPoint p2)
        {
            float dx = p1.X - p2.X;
            float dy = p1.Y - p2.Y;
            double Schnittabstand = Math.Sqrt(dx * dx + dy * dy);

            return Schnittabstand;
        }
        /// <summary>
        /// Reverses only the matrix's scale and translation; skew and perspective are not used.
        /// Example: TransX 10, ScaleX 2, screen X 30 gives (30-10)/2 = 10.
        /// </summary>
        public static SKPoint GetGrafikKoordinate(this SKMatrix matrix, Point pt)
        {
            float r_x = (float)pt.X;
            float r_y = (float)pt.Y;
            return new SKPoint((r_x - matrix.TransX) / matrix.ScaleX, (r_y - matrix.TransY) / matrix.ScaleY);
        }
        public static SKPoint GetGrafikKoordinate(this SKMatrix matrix, SKPoint pt)
        {
            float r_x = pt.X;
            float r_y = pt.Y;
            return new SKPoint((r_x - matrix.TransX) / matrix.ScaleX, (r_y - matrix.TransY) / matrix.ScaleY);
        }
        /// <summary>
        /// Grows the clip bounds by Faktor times their width and height on every side, e.g. a
        /// 100x50 rect at (0,0) with Faktor 0.5 becomes (-50,-25) with size 200x100. The result is
        /// computed only when the canvas instance changes; later calls on the same canvas return
        /// the cached rectangle, whatever Faktor or clip they have.
        /// </summary>
        public static SKRect Erweitern(this SKCanvas canvas, float Faktor = 1.0f)
        {
            if (cacheCanvas == null || cacheCanvas != canvas)
            {
                cacheCanvas = canvas;
                SKRect r = canvas.LocalClipBounds;
                float dx = r.Width * Faktor;
                float dy = r.Height * Faktor;
                r.Location = new SKPoint(r.Location.X - dx, r.Location.Y - dy);
                r.Size = new SKSize(r.Width + 2 * dx, r.Height + 2 * dy);
                cacheRect = r;
            }
            return cacheRect;
        }
        /// <summary>
        /// A point counts as visible up to half a clip width or height outside the clip.
        /// </summary>
        public static bool IstSichtbar(this SKCanvas canvas, SKPoint p)
        {
            return canvas.Erweitern(0.5f).Contains(p);
        }
        public static bool IstSichtbar(this SKCanvas canvas, SKPath p)
        {
            return !canvas.QuickReject(p);
        }
        /// <summary>
        /// Angle in degrees from the +X axis, in the range -180 to 180; e.g. (0,0) to (0,1) gives
        /// 90.
        /// </summary>
        public static double WinkelZu(this SKPoint p, SKPoint p2)
        {
            return Math.Atan2(p2.Y - p.Y, p2.X - p.X) * 180 / Math.PI;

        }

        public static SKPoint GetGrafikKoordinate(this Grafikkoordinate p)
        {
            return GrafikAnzeige.GetGrafikKoordinate(p.X, p.Y);
        }
        /// <summary>
        /// Get(Berechnungsschritt) below computes the same value.
        /// </summary>
        public static SKPoint GetGrafikKoordinate(this Berechnungsschritt p)
        {
            return GrafikAnzeige.GetGrafikKoordinate(Convert.ToDecimal(p.Werte.X), Convert.ToDecimal(p.Werte.Y));
        }
        /// <summary>
        /// A null step, null Werte or null X yields a default Coordinate3D instead of throwing.
        /// </summary>
        public static Coordinate3D Get3DKoordinate(this Berechnungsschritt p)
        {
            if (p == null || p.Werte == null)
                return new Coordinate3D();

            if (p.Werte.X == null)
                return new Coordinate3D();

            return new Coordinate3D()
            {
                X = Convert.ToDouble(p.Werte.X),
                Y = Convert.ToDouble(p.Werte.Y),
                Z = Convert.ToDouble(p.Werte.Z)
            };
        }
        public static SKPoint Get(this Berechnungsschritt p)
        {
            return GrafikAnzeige.GetGrafikKoordinate(Convert.ToDecimal(p.Werte.X), Convert.ToDecimal(p.Werte.Y));
        }
        public static SKPoint GetGrafikKoordinate(this Lage Lage)
        {
            return GrafikAnzeige.GetGrafikKoordinate(Lage.X, Lage.Y);
        }
        /// <summary>
        /// Uses only the first coordinate; an empty list throws from the List indexer.
        /// </summary>
        public static SKPoint GetGrafikKoordinate(this List<Grafikkoordinate> Koordinaten)
        {
            return GrafikAnzeige.GetGrafikKoordinate(Koordinaten[0].X, Koordinaten[0].Y);
        }
        /// <summary>
        /// Arithmetic mean of all coordinates; an empty list divides decimal 0 by 0 and throws
        /// DivideByZeroException.
        /// </summary>
        public static SKPoint GetGrafikSchwerpunkt(this List<Grafikkoordinate> Koordinaten)
        {
            decimal X = Koordinaten.Sum(k => k.X) / Convert.ToDecimal(Koordinaten.Count());
            decimal Y = Koordinaten.Sum(k => k.Y) / Convert.ToDecimal(Koordinaten.Count());
            return GrafikAnzeige.GetGrafikKoordinate(X, Y);
        }
        /// <summary>
        /// First groups the coordinates: points with FLAGS 8 are appended to the last group, and
        /// the other points are collected in consecutive pairs. A group of two is then a straight
        /// segment, and a group with three or more points is an arc. A lone point left at the end
        /// is never added to a group, and a FLAGS 8 point needs a group before it.
        /// </summary>
        public static SKPath GetGrafikLinienzug(this List<Grafikkoordinate> Koordinaten, bool Fläche)
        {
            SKPath res = new SKPath();
            List<List<SKPoint>> Bogenteile = new List<List<SKPoint>>();
            List<SKPoint> Teil = new List<SKPoint>();
            // As a surface, the whole outline goes in as one closed polygon, straight pairs are
            // skipped below, and only arcs are added on top.
            if (Fläche)
                res.AddPoly(Koordinaten.Select(x => x.GetGrafikKoordinate()).ToArray(), Fläche);

            foreach (var Fest in Koordinaten)
            {
                if (Fest.FLAGS == 8)
                {
                    Bogenteile.Last().Add(Fest.GetGrafikKoordinate());
                }
                else
                {
                    Teil.Add(Fest.GetGrafikKoordinate());
                    if (Teil.Count == 2)
                    {
                        Bogenteile.Add(Teil);
                        Teil = new List<SKPoint>();
                    }
                }
            }
            List<SKPoint> Nichtverarbeitet = new List<SKPoint>();
            SKPoint LetzterPunkt = new SKPoint();
            Teil = null;
            foreach (List<SKPoint> BogenTeil in Bogenteile)
            {
                if (BogenTeil.Count == 2 && !Fläche)
                {
                    //Gerade Teile
                    if (res.LastPoint != BogenTeil.First())
                        res.MoveTo(BogenTeil.First());
                    res.LineTo(BogenTeil.Last());
                    LetzterPunkt = BogenTeil.Last();
                }
                else if (BogenTeil.Count > 2)
                {
                    //Bogenteile
                    if (Nichtverarbeitet.Any())
                    {
                        res.AddPoly(Nichtverarbeitet.ToArray(), false);
                        Nichtverarbeitet.Clear();
                    }

                    SKPoint BA = BogenTeil[0];
                    SKPoint BM = BogenTeil[1];
                    SKPoint BE = BogenTeil[2];
                    // Swaps start and end when the path already stands at BM, so the arc goes on
                    // from the current point.
                    if (LetzterPunkt == BM)
                    {
                        BA = BogenTeil[1];
                        BM = BogenTeil[0];
                    }
                    else
                    {
                        // Otherwise, if the next group starts or ends at BA, the ends are swapped
                        // so the arc finishes at the point shared with that group.
                        if (Bogenteile.Count > 1)
                        {
                            int index = Bogenteile.IndexOf(BogenTeil) + 1;
                            if (index < Bogenteile.Count)
                            {
                                try
                                {
                                    if (BA.Equals(Bogenteile[index][0]) || BA.Equals(Bogenteile[index][1]))
                                    {
                                        BA = BogenTeil[1];
                                        BM = BogenTeil[0];
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    if (res.LastPoint != BA)
                        res.MoveTo(BA);
                    LetzterPunkt = BM;
                    // Centre of the circle through BA, BM and BE, from the three points. Example:
                    // BA (1,0), BM (0,1), BE (-1,0) give a = 4 and b = c = d = e = 0, so the
                    // centre is (0,0).
                    double a = 2 * (BA.X - BM.X) * (BM.Y - BE.Y) + 2f * (BE.X - BM.X) * (BA.Y - BM.Y);
                    double b = Math.Pow(BA.X, 2) - Math.Pow(BM.X, 2) + Math.Pow(BA.Y, 2) - Math.Pow(BM.Y, 2);
                    double c = Math.Pow(BM.X, 2) - Math.Pow(BE.X, 2) + Math.Pow(BM.Y, 2) - Math.Pow(BE.Y, 2);
                    double d = b * (BM.Y - BE.Y) + c * (BM.Y - BA.Y);
                    double e = b * (BE.X - BM.X) + c * (BA.X - BM.X);

                    double radX = d / a;
                    double radY = e / a;

                    double Abstand_X = radX - BE.X;
                    double Abstand_Y = radY - BE.Y;

                    // Radius is the distance from the centre to BE, 1 in the example above.
                    float Radius = Convert.ToSingle(Math.Sqrt(Abstand_X * Abstand_X + Abstand_Y * Abstand_Y));

                    // Sign of the 2D cross product of BE-BA and BM-BA chooses the sweep direction;
                    // the example gives -2, so counter-clockwise.
                    double kreuzprodukt = ((BE.X - BA.X) * (BM.Y - BA.Y) - (BE.Y - BA.Y) * (BM.X - BA.X));

                    // Draws the small arc from BA to BM, with BE only fixing the circle and
                    // direction; MoveTo then starts a new contour at BM.
                    res.ArcTo(Radius, Radius, 0, SKPathArcSize.Small, kreuzprodukt > 0 ? SKPathDirection.Clockwise : SKPathDirection.CounterClockwise, BM.X, BM.Y);
                    res.MoveTo(BM);
                }
            }
            if (Nichtverarbeitet.Any())
            {
                res.AddPoly(Nichtverarbeitet.ToArray(), false);
                Nichtverarbeitet.Clear();
            }

            return res;
        }

        /// <summary>
        /// Centre is found as in GetGrafikLinienzug, with BM and BE in swapped roles, and the
        /// radius is taken to BA.
        /// </summary>
        public static void KurveZeichnen(SKPath Linienzug, SKPoint BA, SKPoint BM, SKPoint BE)
        {
            double a = 2 * (BA.X - BE.X) * (BE.Y - BM.Y) + 2f * (BM.X - BE.X) * (BA.Y - BE.Y);
            double b = Math.Pow(BA.X, 2) - Math.Pow(BE.X, 2) + Math.Pow(BA.Y, 2) - Math.Pow(BE.Y, 2);
            double c = Math.Pow(BE.X, 2) - Math.Pow(BM.X, 2) + Math.Pow(BE.Y, 2) - Math.Pow(BM.Y, 2);
            double d = b * (BE.Y - BM.Y) + c * (BE.Y - BA.Y);
            double e = b * (BM.X - BE.X) + c * (BA.X - BE.X);

            double radX = d / a;
            double radY = e / a;

            double Abstand_X = radX - BA.X;
            double Abstand_Y = radY - BA.Y;

            float Radius = Convert.ToSingle(Math.Sqrt(Abstand_X * Abstand_X + Abstand_Y * Abstand_Y));

            //MittelPunkt OA
            Vector OA = new Vector(BA.X - radX, BA.Y - radY);
            Vector OM = new Vector(BM.X - radX, BM.Y - radY);
            Vector OE = new Vector(BE.X - radX, BE.Y - radY);

            // Sweep is the sum of the angles from BA to BM and from BM to BE as seen from the
            // centre, so the arc passes through all three points.
            double Winkel = Vector.AngleBetween(OA, OM) + Vector.AngleBetween(OM, OE);

            float StartWinkel = (float)(Math.Atan2(BA.Y - radY, BA.X - radX) * 180 / Math.PI);
            SKRect Kreis = new SKRect((float)(radX - Radius), (float)(radY - Radius), (float)(radX + Radius), (float)(radY + Radius));
            // forceMoveTo false joins the arc to the current end of Linienzug with a line.
            Linienzug.ArcTo(Kreis, StartWinkel, (float)Winkel, false);
        }

        /// <summary>
        /// Keeps only positions in the project's standard position system and prefers the one with
        /// ALT 0, else the first; with none it returns (0,0).
        /// </summary>
        public static SKPoint GetGrafikKoordinate(this Punkt pkt)
        {
            List<Lage> Lagen = pkt.Lagen.Where(l => l.LST == Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_LST).ToList();
            if (Lagen.Any())
            {
                foreach (Lage L in Lagen)
                    if (L.ALT == 0)
                        return L.GetGrafikKoordinate();

                return Lagen[0].GetGrafikKoordinate();
            }
            else
                return new SKPoint(0, 0);
        }
        /// <summary>
        /// Parses with the current culture; null or empty text gives false.
        /// </summary>
        public static bool IsNumeric(this string Text)
        {
            int i;
            if (int.TryParse(Text, out i))
                return true;
            double d;
            if (double.TryParse(Text, out d))
                return true;
            return false;
        }
        /// <summary>
        /// Both types pack colour as 0xAARRGGBB, so the bits are reinterpreted without changing
        /// channels.
        /// </summary>
        public static SKColor ToSKColor(this System.Drawing.Color color)
        {
            return (uint)(color.ToArgb());
        }
        public static System.Drawing.Color ToDrawingColor(this SKColor color)
        {
            return System.Drawing.Color.FromArgb((int)((uint)color));
        }
    }
}
