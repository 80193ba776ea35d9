/*
 * Represents a database area graphic as a closed Skia path with a paint whose colour, stroke width
 * and style come from master's properties. The constructor builds the path first. It then reads
 * Farbe, LinienstärkeFläche and Flächenfüllung, each parsed once and cached, and uses them to set
 * up the paint. Zeichnen later draws only areas whose paint ended up in Fill style, and only when
 * the path is visible on the canvas.
 */
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.KartenZeichnen.Werkzeuge;
using Serilog;
using SkiaSharp;
using System;
using System.Linq;

namespace NorbeTiaLT.KartenZeichnen.Objekte
{
    public class GrafikFläche : GrafikBasis
    {
        #region Eigenschaften
        /// <summary>
        /// The enum values are 0 to 4 in declaration order, so a stored property value of 2 selects
        /// solid and 4 selects kreuz.
        /// </summary>
        public enum eFlächenfüllung { undefiniert, ohne, solid, diagonal, kreuz }
        /// <summary>
        /// undefiniert marks "not yet read" for the lazy Flächenfüllung getter.
        /// </summary>
        private eFlächenfüllung _Flächenfüllung = eFlächenfüllung.undefiniert;
        /// <summary>
        /// -1 marks "not yet read" for the lazy LinienstärkeFläche getter.
        /// </summary>
        private float _LinienstärkeFläche = -1;
        #endregion
        #region Zeicheneigenschaften
        /// <summary>
        /// Zeicheneigenschaft name der eigenschaft bzw. keyWert
        /// </summary>
        const string Zeicheneigenschaft_Flächenfüllung = "Flächenfüllung";
        #endregion


        /// <summary>
        /// master must be assigned before the path and paint are built, because Farbe,
        /// LinienstärkeFläche and Flächenfüllung all read master's properties on first access.
        /// </summary>
        public GrafikFläche(GrafikObjekt Master)
        {
            _Geometrie = GeometrieOption.Flaeche;
            master = Master;
            Linienzug = master.lstKoordinaten.GetGrafikLinienzug(true);

            // When no path is produced, Stift stays unset.
            if (Linienzug != null)
            {
                Stift = new SKPaint()
                {
                    IsAntialias = true,
                    Color = Farbe.ToSKColor(),
                    StrokeWidth = LinienstärkeFläche,
                };

                // Only solid gives a filled paint. ohne, diagonal, kreuz and unlisted numbers get
                // Stroke, which Zeichnen then skips.
                if (Flächenfüllung == eFlächenfüllung.solid)
                {
                    Stift.Style = SKPaintStyle.Fill;
                }
                else
                {
                    Stift.Style = SKPaintStyle.Stroke;

                }
            }

        }

        private SKPath Linienzug;
        private SKPaint Stift;
        /// <summary>
        /// Flächenfüllung
        /// </summary>
        public eFlächenfüllung Flächenfüllung
        {
            get
            {
                if (_Flächenfüllung == eFlächenfüllung.undefiniert)
                {
                    // Defaults to ohne, which stays when the property is missing or not an
                    // integer.
                    _Flächenfüllung = eFlächenfüllung.ohne;
                    var Wert = GetGrafikeigenschaftswert(Zeicheneigenschaft_Flächenfüllung, null);
                    if (Wert != null)
                    {
                        int AuswahlWert;
                        if (int.TryParse(Wert, out AuswahlWert))
                        {
                            try
                            {

                                // An int-to-enum cast does not check the range: "7" is stored as
                                // value 7, which is not solid. "0" maps back to undefiniert, so
                                // the property is read again on the next access.
                                _Flächenfüllung = (eFlächenfüllung)AuswahlWert;
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
                return _Flächenfüllung;
            }
        }

        /// <summary>
        /// const Linienstärke Flächenfüllung [m]
        /// Zeicheneigenschaft_LinienstärkeFläche Kann in Grafik gesetzt werden
        /// </summary>
        const string Zeicheneigenschaft_LinienstärkeFläche = "LinienstärkeFläche";
        /// <summary>
        /// Linienstärke Flächenfüllung
        /// </summary>
        public float LinienstärkeFläche
        {
            get
            {
                if (_LinienstärkeFläche == -1)
                {
                    // Defaults to 0.25 when the property is missing or unparsable. float.TryParse
                    // uses the current culture, so whether "0.5" or "0,5" parses depends on the
                    // device settings.
                    _LinienstärkeFläche = 0.25f;
                    var Wert = GetGrafikeigenschaftswert(Zeicheneigenschaft_LinienstärkeFläche, null);
                    if (Wert != null)
                    {
                        float Zahl;
                        if (float.TryParse(Wert, out Zahl))
                        {
                            try
                            {
                                _LinienstärkeFläche = Zahl;
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
                return _LinienstärkeFläche;
            }
        }

        #region Zeicheneigenschaften
        /// <summary>
        /// Zeicheneigenschaft name der eigenschaft bzw. keyWert
        /// </summary>
        const string Zeicheneigenschaft_Ausrichtung = "Ausrichtung";
        #endregion
        /// <summary>
        /// Zeichen- bzw. Anzeigeeigenschaft
        /// </summary>
        /// <param name="Eigenschaft"></param>
        /// <returns></returns>
        public override bool IstZeicheneigenschaft(GrafikEigenschaft Eigenschaft)
        {
            // The base names (drawing order, colour, Bezugspfeil prefix) are checked first; this
            // method adds the three area-specific keys.
            if (base.IstZeicheneigenschaft(Eigenschaft))
                return true;

            switch (Eigenschaft.Name)
            {
                case var @case when @case == GrafikFläche.Zeicheneigenschaft_Flächenfüllung:
                    {
                        return true;
                    }

                case var case1 when case1 == GrafikFläche.Zeicheneigenschaft_LinienstärkeFläche:
                    {
                        return true;
                    }

                case Zeicheneigenschaft_Ausrichtung:
                    {
                        return true;
                    }
            }

            return false;
        }
        public override void Zeichnen(SKCanvas Zeichenfläche)
        {
            // An empty path has nothing to draw.
            if (!Linienzug.Points.Any()) return;
            // Areas whose paint is in Stroke style are not drawn at all.
            if (Stift.Style == SKPaintStyle.Stroke) return; // nur gefüllte Flächen zeichnen

            if (!Zeichenfläche.IstSichtbar(Linienzug)) return; // Polygon liegt nicht im Sichtbaren Bereich
            Zeichenfläche.DrawPath(Linienzug, Stift);
        }

        public override string ToString()
        {
            // Shows the Objekttyp property, or "sonstige Fläche" when it is missing.
            return "Fläche (" + GetGrafikeigenschaftswert("Objekttyp", "sonstige Fläche") + ")";
        }
    }



}
