/*
 * Holds the map's drawing list and draws it, together with an optional WMS map, the current GPS
 * position and tool overlays, onto a SkiaSharp canvas. The parameterless GrafikAufbauenAsync
 * rebuilds the list from the active project, and the Berechnungsschritt overload refreshes or adds
 * one point after a calculation. The static shift values are shared by every instance and link
 * project coordinates to canvas coordinates in both directions. The hit-test methods search the
 * list that building produced, so they find nothing until it has been built.
 */
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.KartenZeichnen.Objekte;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Linienerfassung;
using NorbeTiaLT.Klassen;
using Serilog;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorbeTiaLT.KartenZeichnen
{
    public class GrafikAnzeige
    {
        private Serilog.ILogger Log = App.Log.ForContext<GrafikAnzeige>();

        /// <summary>
        /// Matches by PNR through IstPunkt and returns the first hit, so DeletePoint removes only
        /// one point when PNRs repeat.
        /// </summary>
        public GrafikPunkt GetGrafikPunkt(Punkt p)
        {
            foreach (var zeichenp in GrafikObjekte)
            {
                if (zeichenp.IstPunkt())
                {
                    if (((GrafikPunkt)zeichenp).DatenbankPunkt.PNR == p.PNR) return (GrafikPunkt)zeichenp;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike GetGrafikPunkt, this matches by database ID and only objects whose exact type is
        /// GrafikPunkt, so subclasses are skipped.
        /// </summary>
        public GrafikPunkt GetPunkt(Punkt p)
        {
            foreach (var zeichenp in GrafikObjekte)
            {
                if (zeichenp.GetType() == typeof(GrafikPunkt))
                {
                    if (((GrafikPunkt)zeichenp).DatenbankPunkt.ID == p.ID) return zeichenp as GrafikPunkt;
                }
            }
            return null;
        }

        /// <summary>
        /// Reloads the point named by Schritt.Werte.P1 from the project. An existing point with
        /// that PNR is replaced at its own index, which keeps its place in the drawing order.
        /// Otherwise the loaded point is appended, if the project returns one.
        /// </summary>
        public async Task GrafikAufbauenAsync(Berechnungsschritt Schritt)
        {
            bool NotFound = true;
            for (int i = 0; i <= GrafikObjekte.Count - 1; i++)
            {
                var p = GrafikObjekte[i];
                if (p.Geometrie == GeometrieOption.Punkt)
                {
                    var gp = p as GrafikPunkt;
                    if (gp.DatenbankPunkt != null)
                    {
                        if (gp.DatenbankPunkt.PNR == Schritt.Werte.P1)
                        {
                            var tmp = await Projektmanager.Instanz.AktivesProjekt.Punkte.GetAsync(Schritt.Werte.P1);
                            GrafikObjekte[i] = TryGetGrafikPunktMitSymbol(tmp);
                            NotFound = false;
                            // Stops at the first point with a matching PNR, so later duplicates
                            // are left unchanged.
                            return;
                        }
                    }
                }
            }
            if (NotFound)
            {
                var tmp = await Projektmanager.Instanz.AktivesProjekt.Punkte.GetAsync(Schritt.Werte.P1);
                if (tmp != null)
                {
                    GrafikObjekte.Add(TryGetGrafikPunktMitSymbol(tmp));
                }
            }
        }

        /// <summary>
        /// The option load comes first, before any point object is built.
        /// </summary>
        public async Task GrafikAufbauenAsync()
        {
            await PunktAnzeigeOptionen.LadenAsync();

            GrafikObjekte = new List<GrafikBasis>();
            if (GrafikObjekte == null || !GrafikObjekte.Any())
            {
                var itms = await Projektmanager.Instanz.AktivesProjekt.Grafikobjekte.GetAllAsync();

                List<GrafikBasis> lstItems = new List<GrafikBasis>();

                // The first object whose first coordinate has X > 0 becomes the shift origin. This
                // happens before the objects below are created, and every later call to
                // GetGrafikKoordinate uses the new shift.
                var f = itms.Where(x => x.lstKoordinaten.Any() && x.lstKoordinaten.FirstOrDefault().X > 0).FirstOrDefault();
                if (f != null && f.lstKoordinaten[0].X > 0)
                SetShiftValue(f.lstKoordinaten[0].X, f.lstKoordinaten[0].Y);
                foreach (var o in itms)
                {
                    if (o != null)
                    {
                        if (o.lstKoordinaten.Any())
                        {
                            // Objects whose first X is not positive are only logged and left out.
                            // Objects of type GmLiteLinienSkizzen that have coordinates are also
                            // dropped, because their case is empty.
                            if (o.lstKoordinaten[0].X > 0)
                                switch ((GeometrieOption)o.GEOMETRIE)
                                {
                                    case GeometrieOption.Text:
                                        lstItems.Add(new GrafikText(o));
                                        break;

                                    case GeometrieOption.Linie:
                                        lstItems.Add(new GrafikLinie(o));
                                        break;

                                    case GeometrieOption.Flaeche:
                                        lstItems.Add(new GrafikFläche(o));
                                        break;

                                    case GeometrieOption.GmLiteLinienSkizzen:
                                        break;
                                }
                            else
                            {
                                this.Log.Warning($"GrafikobjektID:{o.ID} X-Koordinaten kleiner 0");
                            }
                        }
                        else if (o.GEOMETRIE == 99) lstItems.Add(await GrafikBasisLinienSkizze.LadenAsync(o));
                        else
                        {
                            Log.Warning($"GrafikobjektID:{o.ID} keine Koordinaten");
                        }
                    }
                }
                // The order of the groups sets the drawing order, because Zeichnen draws in list
                // order: areas first, then lines, texts and sketches, and within a group by
                // Zeichenreihenfolge. Points are appended afterwards, so they are drawn on top.
                GrafikObjekte.AddRange(lstItems.Where(x => x.Geometrie == GeometrieOption.Flaeche).OrderBy(x => x.Zeichenreihenfolge));
                GrafikObjekte.AddRange(lstItems.Where(x => x.Geometrie == GeometrieOption.Linie).OrderBy(x => x.Zeichenreihenfolge));
                GrafikObjekte.AddRange(lstItems.Where(x => x.Geometrie == GeometrieOption.Text).OrderBy(x => x.Zeichenreihenfolge));
                GrafikObjekte.AddRange(lstItems.Where(x => x.Geometrie == GeometrieOption.GmLiteLinienSkizzen).OrderBy(x => x.Zeichenreihenfolge));
                lstItems.Clear();

                var tmppunkte = await Projektmanager.Instanz.AktivesProjekt.Punkte.GetAllAsync();
                // A point is shown only if its first position has X > 0.
                foreach (var p in tmppunkte)
                    if (p.Lagen.Any())
                        if (p.Lagen[0].X > 0)
                            GrafikObjekte.Add(TryGetGrafikPunktMitSymbol(p));
            }
        }

        /// <summary>
        /// Always returns a point object. A symbol is attached only when SY is not blank and has a
        /// non-null entry in SymbolcodeGrafiken, and it is then placed at the point's own canvas
        /// coordinate.
        /// </summary>
        private GrafikPunkt TryGetGrafikPunktMitSymbol(Punkt p)
        {
            var gp = new GrafikPunkt(p);
            if (!string.IsNullOrWhiteSpace(p.SY))
            {
                if (Klassen.Konstanten.SymbolcodeGrafiken.TryGetValue(p.SY, out GrafikSymbol gs))
                    if (gs != null)
                    {
                        var startpunkt = p.GetGrafikKoordinate();
                        gp.SY = gs.GetGrafikSymbolTransformed(startpunkt);
                    }
            }
            return gp;
        }

        public void DeletePoint(Punkt p)
        {
            GrafikPunkt gp = GetGrafikPunkt(p);
            if (gp != null) GrafikObjekte.Remove(gp);
        }

        /// <summary>
        /// Liste der Zeichenobjekte
        /// </summary>
        /// <remarks>Hier werden die zu zeichnenden Objekte hinterlegt. In der Zeichenmethode wird an der Stelle Sortiert zeichnen eingefügt</remarks>
        public List<GrafikBasis> GrafikObjekte { get; set; } = new List<GrafikBasis>();

        private List<GrafikBasis> _WerkzeugZeichnungen = new List<GrafikBasis>();

        public PunktAnzeigeOptionen PunktAnzeigeOptionen { get; } = new PunktAnzeigeOptionen();

        /// <summary>
        /// These are drawn after everything else, so tool previews appear above the map content.
        /// </summary>
        public List<GrafikBasis> WerkzeugZeichnungen
        {
            get
            {
                return _WerkzeugZeichnungen;
            }

            set
            {
                _WerkzeugZeichnungen = value;
            }
        }

        public GrafikAktuelleGPSPosition AktuellePosition { get; set; } = new GrafikAktuelleGPSPosition();

        public GrafikSymbol TestSVG
        {
            get;
            set;
        }

        public GrafikAnzeige()
        {
        }

        /// <summary>
        /// Changes the shift for every instance, and objects converted earlier keep their old
        /// canvas positions.
        /// </summary>
        public static void SetShiftValue(decimal X, decimal Y)
        {
            ShiftX = X;
            ShiftY = Y;
        }

        private static decimal ShiftX = 5710726.899m;
        private static decimal ShiftY = 32314037.0966667m;

        private object Blocker = new object();
        /// <summary>
        /// Ermittelt eine SKCoordinate aus den ETRS89-Koordinaten
        /// </summary>
        /// <param name="X">ETRS89-Koordinate X</param>
        /// <param name="Y">ETRS89-Koordinate Y</param>
        /// <returns>SKCoordinate</returns>
        public static SKPoint GetGrafikKoordinate(decimal X, decimal Y)
        {
            float px = (float)(Y - ShiftY);
            float py = (float)(ShiftX - X);
            SKPoint point = new SKPoint(px, py);
            return point;
        }

        /// <summary>
        /// Ermittelt ETRS89-Koordinate mit Streifenkennung aus einem SKPoint
        /// </summary>
        /// <param name="point">Grafikpunkt</param>
        /// <returns>ETRS89-Koordinaten</returns>
        public static Mathe.Punkt GetEtrsKoordinate(SKPoint point)
        {
            decimal div1 = Math.Round(ShiftX - (decimal)point.Y, 3);
            decimal div2 = Math.Round(ShiftY + (decimal)point.X, 3);
            Mathe.Punkt p = new Mathe.Punkt(div1, div2);
            return p;
        }

        public static Mathe.Punkt GetEtrsKoordinate(SKPoint point, bool OhneStreifenkennung)
        {
            decimal div1 = Math.Round(ShiftX - (decimal)point.Y, 3);
            decimal div2 = Math.Round(ShiftY + (decimal)point.X, 3);
            if (OhneStreifenkennung)
            {
                // Drops the first two characters of the text form of Y. Example: 32500000.000
                // becomes 500000.000.
                div2 = decimal.Parse(div2.ToString().Remove(0, 2));
            }
            Mathe.Punkt p = new Mathe.Punkt(div1, div2);
            return p;
        }

        public static Mathe.Punkt GetEtrsKoordinate(SKPoint point, bool OhneStreifenkennung, ref int Streifen)
        {
            decimal div1 = Math.Round(ShiftX - (decimal)point.Y, 3);
            decimal div2 = Math.Round(ShiftY + (decimal)point.X, 3);
            // Reads the first two characters of Y as the strip number before they may be removed.
            // Example: 32500000.000 sets Streifen to 32.
            Streifen = int.Parse(div2.ToString().Substring(0, 2));
            if (OhneStreifenkennung)
            {
                div2 = decimal.Parse(div2.ToString().Remove(0, 2));
            }
            Mathe.Punkt p = new Mathe.Punkt(div1, div2);
            return p;
        }

        /// <summary>
        /// Zeicht das Grafikobjekt auf die übergebene Zeichenoberfläche
        /// </summary>
        /// <param name="Zeichenfläche">Die Zeichenoberfläche</param>
        /// <param name="map">Optionale Kartengrafik</param>
        public void Zeichnen(SKCanvas Zeichenfläche, WmsKarte map = null)
        {
            // Any exception is logged and ends the rest of this frame rather than reaching the
            // caller.
            try
            {
                if (map != null)
                {
                    map.Zeichnen(Zeichenfläche);
                }
                foreach (var zeichenf in GrafikObjekte)
                {
                    zeichenf.Zeichnen(Zeichenfläche);
                }
                if (AktuellePosition != null)
                {
                    AktuellePosition.Zeichnen(Zeichenfläche);
                }
                if (WerkzeugZeichnungen != null && WerkzeugZeichnungen.Any())
                {
                    foreach (var wz in WerkzeugZeichnungen) wz.Zeichnen(Zeichenfläche);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Zeichnen");
            }
        }

        /// <summary>
        /// Searches the GrafikAnzeige held by Projektmanager, not any other instance. One hit is
        /// returned directly. With several hits the user picks one by PNR, and cancelling returns
        /// null.
        /// </summary>
        public static async Task<GrafikPunkt> FindePunktInDerNähevonKartenPunktAsync(SKPoint l, [CallerMemberName] string memberName = "")
        {
            App.Log.Information("FindePunktInDerNähevonKartenPunktAsync");
            App.Log.Debug("Membername {0}", memberName);
            var erg = Projektmanager.Instanz.GrafikAnzeige.FindePunkteInDerNähevon(l);
            if (erg != null && erg.Any())
            {
                GrafikPunkt pt = null;

                if (erg.Count > 1)
                {
                    var len = erg.Select(x => x.DatenbankPunkt.PNR.Length).Max();
                    // Left-padding with zeros makes numeric PNRs sort by value. Example: "9" and
                    // "10" become "09" and "10", so 9 comes first.
                    erg = erg.OrderBy(x => x.DatenbankPunkt.PNR.PadLeft(len, '0')).ToList();
                    var Auswahl = await FormularKarte.Current.DisplayActionSheet("Auswahl", Einstellungen.Konstanten.ABBRUCH, null, erg.Select(x => x.DatenbankPunkt.PNR).ToArray());
                    
                    if (Auswahl != null)
                    {
                        // The cancel text matches no PNR, so cancelling leaves pt null. With
                        // duplicate PNRs, the first one in the sorted list is taken.
                        pt = erg.Where(x => x.DatenbankPunkt.PNR == Auswahl).FirstOrDefault();
                    }

                    if (pt == null) return null;
                }
                else
                {
                    pt = erg.First();
                }
                return pt;
            }
            return null;
        }

        /// <summary>
        /// Returns the sketches whose own InDerNäheVon test accepts l, in list order and without
        /// sorting.
        /// </summary>
        public List<GrafikBasisLinienSkizze> FindeSkizzeInDerNähevon(SKPoint l)
        {
            List<GrafikBasisLinienSkizze> lstReturn = new List<GrafikBasisLinienSkizze>();
            lstReturn.AddRange(GrafikObjekte.Where(g =>
            {
                if (g.Geometrie == GeometrieOption.GmLiteLinienSkizzen)
                {
                    GrafikBasisLinienSkizze t = (GrafikBasisLinienSkizze)g;
                    var c = t.InDerNäheVon(l);

                    return c;
                }
                else
                {
                    return false;
                }
            }).Select(x => (GrafikBasisLinienSkizze)x).ToList());

            return lstReturn;
        }

        /// <summary>
        /// Findet eine Punkt in der unmittelbaren Nähe der übergebenen KOordinate
        /// </summary>
        /// <param name="l">Kartenkoordinate</param>
        /// <returns>Gefundener Grafikpunkt</returns>
        public List<GrafikPunkt> FindePunkteInDerNähevon(SKPoint l)
        {
            List<GrafikPunkt> lstReturn = new List<GrafikPunkt>();
            lstReturn.AddRange(GrafikObjekte.Where(g =>
            {
                if (g.IstPunkt())
                {
                    double d = l.GetDistanceTo(((GrafikPunkt)g).Schwerpunkt);
                    return d <= MaxUmkreisssucheDistanz;
                }
                else
                {
                    return false;
                }
            }).OrderBy(x => l.GetDistanceTo(((GrafikPunkt)x).Schwerpunkt)).Select(x => (GrafikPunkt)x).ToList());

            return lstReturn;
        }

        /// <summary>
        /// Measured in canvas units, which equal coordinate units because the conversion only
        /// shifts.
        /// </summary>
        private static double MaxUmkreisssucheDistanz = 2.5;
    }
}
