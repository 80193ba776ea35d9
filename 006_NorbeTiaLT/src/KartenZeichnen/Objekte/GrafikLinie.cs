/*
 * Represents a line drawn on the map. The constructor takes the owning GrafikObjekt, builds the
 * line's point path once from master.lstKoordinaten and prepares a round-capped, anti-aliased
 * stroke paint. Style values such as line type, stroke width and the PELNOMEX fields are read
 * through GetGrafikeigenschaftswert on first access and cached in backing fields. Each field has
 * its own "not read yet" marker: undefiniert, -1, null, NaN or a separate flag. Zeichnen reuses
 * the prepared path and paint on every call and only rescales the stroke width.
 * IstZeicheneigenschaft says which property names belong to this kind of object.
 */
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Formeln;
using NorbeTiaLT.Klassen;
using Microsoft.VisualStudio.Threading;
using SkiaSharp;
using System;
using System.Globalization;
using System.Linq;

namespace NorbeTiaLT.KartenZeichnen.Objekte
{    
    public class GrafikLinie : GrafikBasis
    {
        #region Konstruktor

        /// <summary>
        /// The stroke width set in the initializer comes from the first, cached read of
        /// Linienstärke. Zeichnen replaces it with a scaled width before every draw, so this value
        /// is only a starting point.
        /// </summary>
        public GrafikLinie(GrafikObjekt master)
        {
            _Geometrie = GeometrieOption.Linie;

            this.master = master;

            Stift = new SKPaint()
            {
                IsAntialias = true,
                Color = Farbe.ToSKColor(),
                StrokeWidth = Linienstärke,
                Style = SKPaintStyle.Stroke,
                StrokeCap = SKStrokeCap.Round
            };
            Pen_konfigurieren(ref Stift);

            // The path is built once and kept in Linienzug. Zeichnen draws this stored path and
            // does not rebuild it from master.lstKoordinaten on each call.
            Linienzug = master.lstKoordinaten.GetGrafikLinienzug(false);
        }

        #endregion Konstruktor

        #region Stift

        /// <summary>
        /// This paint is shared by every Zeichnen call. Only its StrokeWidth changes between draws.
        /// </summary>
        private SKPaint Stift;
        private SKPath Linienzug;
        public void Pen_konfigurieren(ref SKPaint penLinie)
        {

        }

        #endregion

        #region Eigenschaften

        #region Zeicheneigenschaften

        /// <summary>
        /// The getters below pass these keys to GetGrafikeigenschaftswert, and
        /// IstZeicheneigenschaft matches against them. Changing a value changes which stored
        /// property is read.
        /// </summary>
        public const String
            Zeicheneigenschaft_Linienart = "Linienart",                   // Linienart
            Zeicheneigenschaft_Linienstärke = "Linienstärke",               // Linienstärke
            Zeicheneigenschaft_G8L_LinieJaNein = "G8L_LINIE",               // JaNein, ob PELNOMEX-Linie
            Zeicheneigenschaft_G8L_Linienart = "G8L_ART",                   // Linienart
            Zeicheneigenschaft_G8L_PNR1 = "G8L_PNR1",                       // PNR1
            Zeicheneigenschaft_G8L_PNR2 = "G8L_PNR2",                       // PNR2
            Zeicheneigenschaft_G8L_Radius = "G8L_RADIUS";                   // Radius

        #endregion Zeicheneigenschaften

        #region Grafikeigenschaften

        // Linienart
        public eLinienart Linienart
        {
            get
            {
                // undefiniert doubles as the "not yet read" marker. The stored text is parsed as
                // the enum's integer value. A failed parse leaves j at 0, so the result is
                // undefiniert again and the next get reads the property anew. A number outside 1
                // to 17 is kept as it is, because the cast does not check the range.
                if (_Linienart == eLinienart.undefiniert)
                {
                    _Linienart = eLinienart.durchgezogen;
                    String sLinienart = GetGrafikeigenschaftswert(Zeicheneigenschaft_Linienart);
                    int j;
                    int.TryParse(sLinienart, out j);
                    _Linienart = (eLinienart)j;
                }
                return _Linienart;
            }
        }
        private eLinienart _Linienart = eLinienart.undefiniert;
        public enum eLinienart
        {
            undefiniert = 0,
            durchgezogen = 1,
            punktiert_eng = 2,
            punktiert_weit = 3,
            gestrichelt_kurz = 4,
            gestrichelt_lang = 5,
            gestrichelt_sehr_lang = 6,
            gestrichelt_lang_kurz = 7,
            Polygonseite = 8,
            Landesgrenze = 9,
            Grenze_Bundesland = 10,
            Regierungsbezirk = 11,
            Gemeinde = 12,
            Landkreis_bzw_Region = 13,
            Gemarkung = 14,
            Flur = 15,
            Mauer = 16,
            Hecke = 17
        }

        // Linienstärke
        public float Linienstärke
        {
            get
            {
                // -1 marks a width not read yet, because the first read replaces it with a parsed
                // width or 0.25. The text is parsed with Konstanten.Kultur, so the decimal
                // separator follows that culture. For example, a stored "0.5" in a dot-decimal
                // culture yields 0.5.
                if (_Linienstärke == -1)
                {                    
                    _Linienstärke = 0.25F;
                    String sLinienstärke = GetGrafikeigenschaftswert(Zeicheneigenschaft_Linienstärke);
                    // A missing or bad value keeps the 0.25 default.
                    if (!Single.TryParse(sLinienstärke, NumberStyles.Float, Konstanten.Kultur, out _Linienstärke))
                        _Linienstärke = 0.25F;
                }
                return _Linienstärke;
            }
        }
        private float _Linienstärke = -1;

        #endregion Grafikeigenschaften

        #region PELNOMEX-Linie

        // PELNOMEX-Linie
        public bool G8L_Linie
        {
            get
            {
                // A separate flag is needed because false is both the field's default and a valid
                // cached answer.
                if (!_G8L_Linie_geprüft)
                {
                    String sG8L_Linie = GetGrafikeigenschaftswert(Zeicheneigenschaft_G8L_LinieJaNein);
                    // Only the exact string "1" counts as a PELNOMEX line; "true" or " 1" do not.
                    _G8L_Linie = (sG8L_Linie != null && sG8L_Linie == "1");
                    _G8L_Linie_geprüft = true;
                }
                return _G8L_Linie;
            }
        }
        private Boolean _G8L_Linie = false;
        bool _G8L_Linie_geprüft = false;

        // PELNOMEX-Linienart
        public String G8L_Linienartname
        {
            get
            {
                // null means not read yet. The empty string is stored first, so a missing value is
                // cached as empty and is not looked up again.
                if (_G8L_Linienartname == null)
                {
                    _G8L_Linienartname = String.Empty;
                    // The line type name is read only for PELNOMEX lines; otherwise it stays empty.
                    if (G8L_Linie)
                    {
                        String sLinienart = GetGrafikeigenschaftswert(Zeicheneigenschaft_G8L_Linienart);
                        if (sLinienart != null)
                            _G8L_Linienartname = sLinienart;
                    }
                }
                return _G8L_Linienartname;
            }
        }
        private String _G8L_Linienartname = null;

        // PELNOMEX-PNR1
        public String G8L_PNR1
        {
            get
            {
                // Uses the same null-then-empty caching as G8L_Linienartname, but the value is
                // read whether or not G8L_Linie is set.
                if (_G8L_PNR1 == null)
                {
                    _G8L_PNR1 = String.Empty;
                    String sG8L_PNR1 = GetGrafikeigenschaftswert(Zeicheneigenschaft_G8L_PNR1);
                    if (sG8L_PNR1 != null)
                        _G8L_PNR1 = sG8L_PNR1;
                }
                return _G8L_PNR1;
            }
        }
        private String _G8L_PNR1 = null;

        // PELNOMEX-PNR2
        public String G8L_PNR2
        {
            get
            {
                // Mirrors G8L_PNR1 for the second point number.
                if (_G8L_PNR2 == null)
                {
                    _G8L_PNR2 = String.Empty;
                    String sG8L_PNR2 = GetGrafikeigenschaftswert(Zeicheneigenschaft_G8L_PNR2);
                    if (sG8L_PNR2 != null)
                        _G8L_PNR2 = sG8L_PNR2;
                }
                return _G8L_PNR2;
            }
        }
        private String _G8L_PNR2 = null;

        // PELNOMEX-Radius
        public Double G8L_Radius
        {
            get
            {
                // NaN marks a radius not read yet. The "0" default is passed to
                // GetGrafikeigenschaftswert, and Double.TryParse writes 0 into the field when the
                // text cannot be parsed, so a failed parse caches 0.
                if (Double.IsNaN(_G8L_Radius))
                {
                    _G8L_Radius = 0;
                    String sG8L_Radius = GetGrafikeigenschaftswert(Zeicheneigenschaft_G8L_Radius, "0");
                    Double.TryParse(sG8L_Radius, NumberStyles.Float, Konstanten.Kultur, out _G8L_Radius);
                }
                return _G8L_Radius;
            }
        }
        private Double _G8L_Radius = Double.NaN;

        #endregion

        #region Tab-Zeicheneigenschaften

        /// <summary>
        /// Properties of the base class are checked first. This class adds the seven names declared
        /// under Zeicheneigenschaften, and the switch compares them by exact, case-sensitive string
        /// match.
        /// </summary>
        public override bool IstZeicheneigenschaft(GrafikEigenschaft Eigenschaft)
        {
            if (base.IstZeicheneigenschaft(Eigenschaft))
                return true;
            else
            {
                switch (Eigenschaft.Name)
                {
                    case GrafikLinie.Zeicheneigenschaft_Linienart:                      // Linienart
                        return true;
                    case GrafikLinie.Zeicheneigenschaft_Linienstärke:                   // Linienstärke
                        return true;
                    case GrafikLinie.Zeicheneigenschaft_G8L_LinieJaNein:                // JaNein, ob PELNOMEX-Linie
                        return true;
                    case GrafikLinie.Zeicheneigenschaft_G8L_Linienart:                  // Linienart
                        return true;
                    case GrafikLinie.Zeicheneigenschaft_G8L_PNR1:                       // PNR1
                        return true;
                    case GrafikLinie.Zeicheneigenschaft_G8L_PNR2:                       // PNR2
                        return true;
                    case GrafikLinie.Zeicheneigenschaft_G8L_Radius:                     // Radius
                        return true;
                }
                return false;
            }
        }

        #endregion Tab-Zeicheneigenschaften

        #endregion Eigenschaften

        #region Methoden

        public override void Zeichnen(SKCanvas Zeichenfläche)
        {
            // An empty path has nothing to draw. Returning here also skips the visibility test.
            if (!Linienzug.Points.Any())
                return;

            // Lines the canvas reports as not visible are skipped before the paint is touched.
            if (!Zeichenfläche.IstSichtbar(Linienzug))
                return;

            // The stored width is multiplied by GetMaßstabFaktor on every draw, so the stroke
            // follows the current scale. For example, a width of 0.25 with a factor of 4 gives a
            // stroke of 1.
            Stift.StrokeWidth = Linienstärke * GetMaßstabFaktor();
            Zeichenfläche.DrawPath(Linienzug, Stift);
        }

        /// <summary>
        /// For example, PNR1 "12", PNR2 "13" and type name "Mauer" give: Linie '12' - '13' (Mauer).
        /// </summary>
        public override string ToString()
        {
            // Only PELNOMEX lines carry point numbers and a type name worth showing; other lines get a
            // fixed label.
            if (G8L_Linie)
                return "Linie '" + G8L_PNR1 + "' - '" + G8L_PNR2 + "' (" + G8L_Linienartname + ")";
            else
                return "Linie ";
        }

        #endregion Methoden
    }
}
