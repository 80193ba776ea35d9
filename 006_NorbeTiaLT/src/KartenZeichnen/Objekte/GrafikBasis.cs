/*
 * Supplies the shared base for sketch graphics that wrap one database graphic object (master) and
 * read their drawing settings from its named properties. Subclasses set the geometry kind and
 * master in their constructors and implement Zeichnen. Drawing order and colour are read lazily
 * from master on first access and then cached in private fields, each of which starts at a
 * sentinel value. GetGrafikeigenschaft and GetGrafikeigenschaftswert are the single path for these
 * reads. ZoomToAsync and GetMaßstabFaktor use the shared GsTouchCanvasView.Current, so that view
 * must exist before they are called.
 */
using NorbeTia.Datenbank.Projekt;
using IXRITRA.Funktionen;
using IXRITRA.Funktionen.MVVM;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using NorbeTiaLT.KartenZeichnen.Werkzeuge;
using SkiaSharp;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;
using Serilog;
using Xamarin.Forms;

namespace NorbeTiaLT.KartenZeichnen.Objekte
{
    /// <summary>
    /// Basisklasse für Grafikobjekte/Skizze
    /// Grafik-Objekt kann gezeichnet werden
    /// Alte Datenbankgrafik wird in die aktuelle Skizze eingelesen 
    /// </summary>
    public abstract class GrafikBasis : gsBindableBase
    {
        /// <summary>
        /// Property key for the drawing order; used both by the lazy Zeichenreihenfolge read and by
        /// IstZeicheneigenschaft.
        /// </summary>
        const string _Zeicheneigenschaft_Zeichenreihenfolge = "Zeichenreihenfolge";
        public const string Zeicheneigenschaft_Farbe = "Farbe";
        /// <summary>
        /// Logger scoped to this base class; ZoomToAsync uses it.
        /// </summary>
        private Serilog.ILogger _Log = App.Log.ForContext<GrafikBasis>();

        #region Eigenschaften
        /// <summary>
        /// die zugrundeliegende Datenbankgrafik
        /// </summary>
        public GrafikObjekt master { get; set; }

        /// <summary>
        /// Subclass constructors overwrite this (GrafikFläche sets Flaeche); if a subclass never
        /// sets it, it stays unbekannt and IstPunkt returns false.
        /// </summary>
        protected GeometrieOption _Geometrie = GeometrieOption.unbekannt;

        /// <summary>
        /// ist die Grafik ein Punkt
        /// </summary>
        public bool IstPunkt() { return Geometrie == GeometrieOption.Punkt; }

        /// <summary>
        /// Enum Geometrie
        /// </summary>
        public GeometrieOption Geometrie { get { return _Geometrie; } }

        public HerkunftOption Herkunft { get; set; } = HerkunftOption.unbekannt;
        /// <summary>
        /// grafische Eigenschaft liefern
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public GrafikEigenschaft GetGrafikeigenschaft(string Name)
        {
            // The name is lowercased once here and each stored name is lowercased below, so the
            // lookup ignores case. A null Name throws NullReferenceException, and master must
            // already be assigned.
            Name = Name.ToLower();
            foreach (var Eigenschaft in master.lstGrafikEigenschaften)
            {
                // Returns the first match, so if two properties differ only in case, the earlier
                // one in lstGrafikEigenschaften wins.
                if (Eigenschaft.Name.ToLower() == Name)
                    return Eigenschaft;
            }
            // No property with that name: callers treat null as "not set".
            return null;
        }
        /// <summary>
        /// gibt den Originalwert einer grafischen Eigenschaft
        /// zurück falls sie vorhanden ist
        /// </summary>
        /// <param name="Name">Name</param>
        /// <param name="Defaultwert">Ergebenis falls nicht gefunden</param>
        /// <returns>gefundener Wert</returns>
        public string GetGrafikeigenschaftswert(string Name, string Defaultwert = "")
        {
            // A missing property yields Defaultwert. A property that exists with a null Wert still
            // returns that null.
            GrafikEigenschaft eigenschaft = GetGrafikeigenschaft(Name);
            if (eigenschaft != null)
                return eigenschaft.Wert;
            else
                return Defaultwert;
        }

        public void SetGrafikeigenschaftswert(string Name, string Wert)
        {
            throw new NotSupportedException();
        }
        #endregion Eigenschaften
        #region Funktionen

        /// <summary>
        /// Zeilenumbrüche in Grafikeigenschaften; der Text wird unverändert zurückgegeben
        /// </summary>
        /// <param name="txt">Text</param>
        /// <returns>Text</returns>
        public static string GrafikeigenschaftZeilenumbrücheErsetzen(string txt)
        {
            return txt;
        }

        /// <summary>
        /// Zeichenreihenfolge
        /// </summary>
        public virtual int Zeichenreihenfolge
        {
            get
            {
                // -1 marks "not yet read"; the first access reads master and every later access
                // returns the cached number.
                if (_Zeichenreihenfolge == -1)
                {
                    _Zeichenreihenfolge = 999;
                    var Wert = GetGrafikeigenschaftswert(_Zeicheneigenschaft_Zeichenreihenfolge, null);
                    // TryParse writes 0 into the field when it fails, so the 999 default must be
                    // restored. A missing property passes null here, which also fails. Example:
                    // "5" gives 5 and "abc" gives 999.
                    if (!Int32.TryParse(Wert, out _Zeichenreihenfolge))
                        _Zeichenreihenfolge = 999;
                }

                return _Zeichenreihenfolge;
            }
        }
        private int _Zeichenreihenfolge = -1;

        /// <summary>
        /// Maßstab des AbsteckungViews
        /// alle Elemente die für die Ansicht viel zu groß bzw viel zu klein sind müssen dynamisch skaliert werden
        /// </summary>
        internal float GetMaßstabFaktor()
        {
            // Passes the current canvas Massstab through LimitValue with 5 and 250, then through
            // Normalize with 0.0 and 250.0, and casts the result to float. The value follows
            // whatever scale the shared view currently has.
            return (float)Klassen.Funktionen.Normalize(Klassen.Funktionen.LimitValue(GsTouchCanvasView.Current.Massstab, 5, 250), 0.0, 250.0);
        }

        /// <summary>
        /// Grafikfarbe
        /// </summary>
        public virtual System.Drawing.Color Farbe
        {
            get
            {
                // Color.Empty marks "not yet read"; once a colour is assigned below, the field is
                // never Empty again, so the lookup runs only once.
                if (_Farbe == System.Drawing.Color.Empty)
                {
                    // Violet remains the result when the property is missing, is not an integer,
                    // or holds a code without a case below.
                    _Farbe = System.Drawing.Color.Violet;
                    var Wert = 0;
                    if (Int32.TryParse(GetGrafikeigenschaftswert(Zeicheneigenschaft_Farbe, null), out Wert))
                    {
                        try
                        {
                            // Codes 1 to 36 each select a fixed RGB triple; any other integer
                            // leaves the violet default.
                            switch (Convert.ToInt32(Wert))
                            {
                                case 1: { _Farbe = System.Drawing.Color.FromArgb(228, 255, 255); break; }
                                case 2: { _Farbe = System.Drawing.Color.FromArgb(180, 255, 255); break; }
                                case 3: { _Farbe = System.Drawing.Color.FromArgb(128, 255, 255); break; }
                                case 4: { _Farbe = System.Drawing.Color.FromArgb(0, 255, 255); break; }
                                case 5: { _Farbe = System.Drawing.Color.FromArgb(228, 204, 204); break; }
                                case 6: { _Farbe = System.Drawing.Color.FromArgb(242, 236, 232); break; }
                                case 7: { _Farbe = System.Drawing.Color.FromArgb(236, 240, 240); break; }
                                case 8: { _Farbe = System.Drawing.Color.FromArgb(230, 180, 180); break; }
                                case 9: { _Farbe = System.Drawing.Color.FromArgb(82, 0, 0); break; }
                                case 10: { _Farbe = System.Drawing.Color.FromArgb(255, 255, 180); break; }
                                case 11: { _Farbe = System.Drawing.Color.FromArgb(255, 230, 0); break; }
                                case 12: { _Farbe = System.Drawing.Color.FromArgb(248, 248, 240); break; }
                                case 13: { _Farbe = System.Drawing.Color.FromArgb(238, 238, 238); break; }
                                case 14: { _Farbe = System.Drawing.Color.FromArgb(204, 204, 204); break; }
                                case 15: { _Farbe = System.Drawing.Color.FromArgb(180, 180, 180); break; }
                                case 16: { _Farbe = System.Drawing.Color.FromArgb(154, 154, 154); break; }
                                case 17: { _Farbe = System.Drawing.Color.FromArgb(128, 128, 128); break; }
                                case 18: { _Farbe = System.Drawing.Color.FromArgb(102, 102, 102); break; }
                                case 19: { _Farbe = System.Drawing.Color.FromArgb(236, 255, 212); break; }
                                case 20: { _Farbe = System.Drawing.Color.FromArgb(224, 255, 218); break; }
                                case 21: { _Farbe = System.Drawing.Color.FromArgb(218, 255, 218); break; }
                                case 22: { _Farbe = System.Drawing.Color.FromArgb(180, 255, 148); break; }
                                case 23: { _Farbe = System.Drawing.Color.FromArgb(180, 255, 128); break; }
                                case 24: { _Farbe = System.Drawing.Color.FromArgb(128, 255, 128); break; }
                                case 25: { _Farbe = System.Drawing.Color.FromArgb(0, 255, 0); break; }
                                case 26: { _Farbe = System.Drawing.Color.FromArgb(255, 248, 192); break; }
                                case 27: { _Farbe = System.Drawing.Color.FromArgb(255, 180, 0); break; }
                                case 28: { _Farbe = System.Drawing.Color.FromArgb(255, 230, 128); break; }
                                case 29: { _Farbe = System.Drawing.Color.FromArgb(255, 230, 0); break; }
                                case 30: { _Farbe = System.Drawing.Color.FromArgb(255, 180, 0); break; }
                                case 31: { _Farbe = System.Drawing.Color.FromArgb(255, 236, 246); break; }
                                case 32: { _Farbe = System.Drawing.Color.FromArgb(255, 128, 128); break; }
                                case 33: { _Farbe = System.Drawing.Color.FromArgb(255, 0, 0); break; }
                                case 34: { _Farbe = System.Drawing.Color.FromArgb(0, 0, 0); break; }
                                case 35: { _Farbe = System.Drawing.Color.FromArgb(242, 128, 255); break; }
                                case 36: { _Farbe = System.Drawing.Color.FromArgb(255, 255, 255); break; }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        // Every colour except the (0,0,0) entry is rebuilt with alpha 170. This
                        // also applies to violet when a number parsed but matched no case. A
                        // missing or unparsable value skips this block, so violet stays opaque.
                        // Example: code 33 gives (255,0,0), then ARGB (170,255,0,0).
                        if (_Farbe != System.Drawing.Color.FromArgb(0, 0, 0))
                            _Farbe = System.Drawing.Color.FromArgb(170, _Farbe);
                    }
                }
                return _Farbe;
            }
        }
        private System.Drawing.Color _Farbe = System.Drawing.Color.Empty;

        /// <summary>
        /// A fixed colour for the selected state, independent of master's properties.
        /// </summary>
        public static System.Drawing.Color Farbe_Selektiert
        {
            get { return System.Drawing.Color.Red; }
        }
        /// <summary>
        /// Zeichen- bzw. Anzeigeeigenschaft
        /// </summary>
        /// <param name="Eigenschaft"></param>
        /// <returns></returns>
        public virtual bool IstZeicheneigenschaft(GrafikEigenschaft Eigenschaft)
        {
            // Compares the exact name with case, unlike GetGrafikeigenschaft. Subclasses extend
            // the set by overriding and calling this base first.
            switch (Eigenschaft.Name)
            {
                case _Zeicheneigenschaft_Zeichenreihenfolge:
                    {
                        return true;
                    }

                case Zeicheneigenschaft_Farbe:
                    {
                        return true;
                    }
                default:
                    {
                        // Any property whose name begins with "Bezugspfeil" counts, whatever
                        // follows.
                        if (Eigenschaft.Name.StartsWith("Bezugspfeil"))
                        {
                            return true;
                        }

                        break;
                    }
            }

            return false;
        }
        #endregion
        #region ZoomTo
        /// <summary>
        /// Zooms the shared canvas to the first stored coordinate with the value 200. An empty
        /// lstKoordinaten makes First throw InvalidOperationException.
        /// </summary>
        public virtual async Task ZoomToAsync()
        {
            _Log.Information("ZoomTo");
            await GsTouchCanvasView.Current.ZoomToAsync(master.lstKoordinaten.First().GetGrafikKoordinate(), 200);
        }


        #endregion

        #region abstracts
        /// <summary>
        /// Each subclass draws itself onto the canvas it is given.
        /// </summary>
        public abstract void Zeichnen(SKCanvas Zeichenfläche);
        #endregion 
    }
}
