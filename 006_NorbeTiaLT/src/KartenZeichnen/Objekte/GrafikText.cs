/*
 * Represents one text label of a map drawing. It reads its drawing properties lazily through
 * GetGrafikeigenschaftswert and paints the text at a fixed anchor point on a SkiaSharp canvas.
 * Each property getter parses its raw string once and stores the result in a backing field, whose
 * starting sentinel (null, NaN or undefiniert) marks it as not yet read; a missing or unparseable
 * value gives a default. Zeichnen combines these values: it builds and caches a paint, rotates the
 * canvas about the anchor, draws the text and an optional leader line, and then rotates back.
 * IstZeicheneigenschaft tells callers which property names this text type uses.
 */
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Klassen;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NorbeTiaLT.KartenZeichnen.Objekte
{
    /// <summary>
    /// Zeichnet ein Objekt anhand Kartenzeichenvorschrift
    /// </summary>
    public class GrafikText : GrafikBasis
    {
        /// <summary>
        /// Zeicheneigenschaft Text
        /// </summary>
        public const string Zeicheneigenschaft_InternalTextValue = "Internal~TextValue";

        /// <summary>
        /// Zeicheneigenschaft Textgröße
        /// </summary>
        public const string Zeicheneigenschaft_Textgröße = "Textgröße";

        /// <summary>
        /// Zeicheneigenschaft Textrichtung
        /// </summary>
        public const string Zeicheneigenschaft_Textrichtung = "Textrichtung";

        /// <summary>
        /// Zeicheneigenschaft Drehwinkel
        /// </summary>
        public const string Zeicheneigenschaft_Drehwinkel = "Drehwinkel";

        /// <summary>
        /// Zeicheneigenschaft Ausrichtung
        /// </summary>
        public const string Zeicheneigenschaft_Ausrichtung = "Ausrichtung";

        /// <summary>
        /// Zeicheneigenschaft Bezugslinie
        /// </summary>
        public const string Zeicheneigenschaft_Bezugslinie = "Bezugslinie";

        /// <summary>
        /// Zeicheneigenschaft Textart
        /// </summary>
        public const string Zeicheneigenschaft_Textart = "Textart";

        /// <summary>
        /// Zeicheneigenschaft DientZurDarstellungVon
        /// </summary>
        public const string Zeicheneigenschaft_DientZurDarstellungVon = "DientZurDarstellungVon";

        /// <summary>
        /// Zeicheneigenschaft Modellarten
        /// </summary>
        public const string Zeicheneigenschaft_Modellarten = "Modellarten";

        /// <summary>
        /// Text
        /// </summary>
        private string _Text = null;

        /// <summary>
        /// Gibt den Text als String zurück
        /// </summary>
        public string Text
        {
            // The value is read only once: after the first call the backing field is non-null, so
            // later calls return the cached text even if the underlying property has changed.
            get
            {
                if (_Text == null)
                {
                    // The field is set to empty before the lookup, so a missing property yields ""
                    // rather than null and the lookup is not repeated.
                    _Text = string.Empty;
                    string erg = GetGrafikeigenschaftswert(Zeicheneigenschaft_InternalTextValue);
                    if (erg != null)
                    {
                        try
                        {
                            _Text = erg;
                        }
                        catch (Exception) { }
                    }
                }
                return _Text;
            }
        }

        /// <summary>
        /// Textgröße
        /// </summary>
        private float _Textgröße_in_mm = float.NaN;

        /// <summary>
        /// Gibt die Textgröße in mm zurück.
        /// </summary>
        public float Textgröße_in_mm
        {
            // The size defaults to 1 when the property is missing or does not parse with
            // Konstanten.Kultur. float.TryParse returns false for a null string, so no separate
            // null check is needed.
            get
            {
                if (float.IsNaN(_Textgröße_in_mm))
                {
                    // Assigning before parsing replaces the NaN sentinel, so a failed parse is not
                    // retried on later calls.
                    _Textgröße_in_mm = 1;
                    string erg = GetGrafikeigenschaftswert(Zeicheneigenschaft_Textgröße);
                    float groesse;
                    if (float.TryParse(erg, System.Globalization.NumberStyles.Float, Konstanten.Kultur, out groesse))
                        _Textgröße_in_mm = groesse;
                }
                return _Textgröße_in_mm;
            }
        }

        /// <summary>
        /// Textrichtung
        /// </summary>
        private TextrichtungOption _Textrichtung = TextrichtungOption.undefiniert;

        /// <summary>
        /// Gibt die Textrichtung zurück.
        /// </summary>
        public TextrichtungOption Textrichtung{
            // The direction defaults to gerade. The stored string must be an integer, which is
            // cast directly to TextrichtungOption.
            get{
                if (_Textrichtung == TextrichtungOption.undefiniert){
                    _Textrichtung = TextrichtungOption.gerade;
                    string erg = GetGrafikeigenschaftswert(Zeicheneigenschaft_Textrichtung);
                    int erg_int;
                    if (erg != null && int.TryParse(erg,out erg_int)){
                        try{
                            // The cast accepts any integer, including values that have no named
                            // member.
                            _Textrichtung = (TextrichtungOption)erg_int;
                        }
                        catch (Exception) { }
                    }
                }
                return _Textrichtung;
            }
        }

        /// <summary>
        /// Drehwinkel
        /// </summary>
        private float _Drehwinkel = float.NaN;

        /// <summary>
        /// Gibt den Drehwinkel in Grad zurück.
        /// </summary>
        public float Drehwinkel{
            // The stored angle uses 400 units per full turn and is converted to degrees: a stored
            // 100 gives 100 / 400 * 360 = 90, and 200 gives 180. A missing or unparseable value
            // gives 0, because TryParse writes 0 into its out argument on failure.
            get{
                if (float.IsNaN(_Drehwinkel)){
                    _Drehwinkel = 0;
                    string erg = GetGrafikeigenschaftswert(Zeicheneigenschaft_Drehwinkel);
                    // The out target is the backing field itself. After this call the field holds
                    // either the raw parsed number or 0; in both cases it is no longer NaN, so the
                    // value is not read again.
                    if (float.TryParse(erg, System.Globalization.NumberStyles.Float, Konstanten.Kultur,out _Drehwinkel)){
                        try{
                            _Drehwinkel = (_Drehwinkel / 400 * 360);
                        }
                        catch (Exception) { }
                    }
                }
                return _Drehwinkel;
            }
        }

        /// <summary>
        /// Ausrichtung
        /// </summary>
        private AusrichtungsOption _Ausrichtung = AusrichtungsOption.undefiniert;

        /// <summary>
        /// Gibt die Ausrichtung zurück.
        /// </summary>
        public AusrichtungsOption Ausrichtung
        {
            // The alignment defaults to oben_zentrisch. As with Textrichtung, the integer is cast
            // straight to AusrichtungsOption.
            get {
                if (_Ausrichtung == AusrichtungsOption.undefiniert){
                    _Ausrichtung = AusrichtungsOption.oben_zentrisch;
                    string erg = GetGrafikeigenschaftswert(Zeicheneigenschaft_Ausrichtung);
                    int erg_int;
                    if (erg != null && int.TryParse(erg, out erg_int)){
                        try{
                            _Ausrichtung = (AusrichtungsOption)erg_int;
                        }
                        catch (Exception) { }
                    }
                }
                return _Ausrichtung; 
            }
        }

        /// <summary>
        /// Farbe des Textes
        /// </summary>
        public override Color Farbe {
            get{
                // Texts whose Herkunft is Manuell are always drawn black, whatever colour the base
                // class would supply.
                if (Herkunft == HerkunftOption.Manuell) return Color.Black;
                return base.Farbe;
            }
        }

        /// <summary>
        /// DientZurDarstellungVon
        /// </summary>
        private string _DientZurDarstellungVon = null;

            /// <summary>
        /// Gets the DientZurDarstellungVon property.
        /// </summary>
        public string DientZurDarstellungVon
        {
            // Empty or whitespace-only values are normalised to string.Empty. After the first call
            // the result is never null, so callers only need to check for emptiness.
            get {
                if (_DientZurDarstellungVon == null){
                    string erg = GetGrafikeigenschaftswert(Zeicheneigenschaft_DientZurDarstellungVon);
                    if (!string.IsNullOrWhiteSpace(erg)) _DientZurDarstellungVon = erg;
                    else _DientZurDarstellungVon=string.Empty;
                }
                return _DientZurDarstellungVon;
            }
        }

        /// <summary>
        /// Modellarten
        /// </summary>
        private List<string> _Modellarten=null;

        /// <summary>
        /// Gibt die Modellarten für die ein Signaturtrupp gültig ist zurück.
        /// Sofern diese Eigenschaft nicht vorhanden ist, wird der Aufruf immer als TRUE interpretiert.
        /// </summary>
        public List<string> Modellarten
        {
            // The property is a semicolon-separated list: "a;b" gives ["a","b"], and "a;;b" keeps
            // an empty entry in the middle. A missing property gives an empty list. The cached
            // list is returned by reference, so a caller's changes persist for later reads.
            get{
                if (_Modellarten == null){
                    string erg = GetGrafikeigenschaftswert(Zeicheneigenschaft_Modellarten);
                    _Modellarten = erg == null ? new List<string>() : erg.Split(";").ToList();
                }
                return _Modellarten;
            }
        }

        /// <summary>
        /// Prüft ob die übergebene Kartenzeicheneigenschaft für den Text benötigt wird.
        /// </summary>
        /// <param name="Eigenschaft">Eigenschaft</param>
        /// <returns>Wahr, wenn Zeicheneigenschaft</returns>
        public override bool IstZeicheneigenschaft(GrafikEigenschaft Eigenschaft)
        {
            // Base-class names are checked first; the switch only adds the nine text-specific
            // names. A new text property therefore needs a case here as well as a constant.
            if (base.IstZeicheneigenschaft(Eigenschaft)) return true;
            else
            {
                switch (Eigenschaft.Name)
                {
                    case Zeicheneigenschaft_InternalTextValue: return true;
                    case Zeicheneigenschaft_Textgröße: return true;
                    case Zeicheneigenschaft_Textrichtung: return true;
                    case Zeicheneigenschaft_Drehwinkel: return true;
                    case Zeicheneigenschaft_Ausrichtung: return true;
                    case Zeicheneigenschaft_Bezugslinie: return true;
                    case Zeicheneigenschaft_Textart: return true;
                    case Zeicheneigenschaft_DientZurDarstellungVon: return true;
                    case Zeicheneigenschaft_Modellarten: return true;
                    default: return false;
                }
            }
        }

        /// <summary>
        /// Gibt FontStyle je nach Textrichtung zurück
        /// </summary>
        public SKFontStyle FontStyle
        {
            // Left and right text directions render in italic; gerade and any other value render
            // upright.
            get{
                switch (Textrichtung)
                {
                    case TextrichtungOption.links:
                    case TextrichtungOption.rechts:
                        return SKFontStyle.Italic;
                    default:
                        return SKFontStyle.Normal;
                }
            }
        }

        /// <summary>
        /// Zeichenstift
        /// </summary>
        private SKPaint Stift;

        /// <summary>
        /// Schwerpunktskoordinate
        /// </summary>
        private SKPoint Schwerpunktskoordinate;

        /// <summary>
        /// Zeichnet das Objekt
        /// </summary>
        /// <param name="Zeichenfläche">Zeichenfläche</param>
        public override void Zeichnen(SKCanvas Zeichenfläche)
        {
            // All work, including creating the paint, is skipped when IstSichtbar reports that the
            // anchor point is not visible on this canvas.
            if (!Zeichenfläche.IstSichtbar(Schwerpunktskoordinate)) return;
            // The paint is built on the first visible draw and reused afterwards. Colour, size and
            // alignment are therefore fixed at that moment, and later changes to the underlying
            // properties are not picked up.
            if (Stift == null)
            {
                Stift = new SKPaint();
                Stift.IsAntialias = true;
                Stift.Color = Farbe.ToSKColor();
                // The size is used as-is in canvas units; the millimetre value is not scaled here.
                Stift.TextSize = Textgröße_in_mm;
                Stift.FakeBoldText = true;
                // Only horizontal alignment reaches SkiaSharp. The oben, mitte and unten variants
                // with the same horizontal part produce the same TextAlign, so vertical placement
                // is not applied. An integer outside these nine cases leaves the paint's default
                // alignment.
                switch (Ausrichtung)
                {
                    case AusrichtungsOption.oben_linksbündig:
                    case AusrichtungsOption.mitte_linksbündig:
                    case AusrichtungsOption.unten_linksbündig:
                        Stift.TextAlign = SKTextAlign.Left;
                        break;
                    case AusrichtungsOption.oben_zentrisch:
                    case AusrichtungsOption.mitte_zentrisch:
                    case AusrichtungsOption.unten_zentrisch:
                        Stift.TextAlign = SKTextAlign.Center;
                        break;
                    case AusrichtungsOption.oben_rechtsbündig:
                    case AusrichtungsOption.mitte_rechtsbündig:
                    case AusrichtungsOption.unten_rechtsbündig:
                        Stift.TextAlign = SKTextAlign.Right;
                        break;
                }
            }

            // The angle is read once into a local so that the rotation and the undo rotation below
            // use the same value.
            float angle = Drehwinkel;
            if (angle != 0) {
                // The canvas rotates about the anchor, so the text and the leader line turn around
                // the point where the text sits rather than around the canvas origin.
                Zeichenfläche.RotateDegrees(angle, Schwerpunktskoordinate.X, Schwerpunktskoordinate.Y);
            }

            // With the TextAlign chosen above, the anchor marks the left end, centre or right end
            // of the text's baseline.
            Zeichenfläche.DrawText(Text, Schwerpunktskoordinate, Stift);

            // A leader line is drawn only when at least one delta is non-zero. PointF.IsEmpty is
            // true for (0, 0), so an explicit "0,0" also draws nothing.
            if (!BezugslinieDeltas.IsEmpty)
            {
                // A fresh paint is created on each draw; it copies the text colour and uses a 0.4
                // stroke width.
                SKPaint Stift2 = new SKPaint();
                Stift2.Color = Stift.Color;
                float EndpunktX = Schwerpunktskoordinate.X;
                float EndpunktY = Schwerpunktskoordinate.Y;
                float Endpunkt2X = Schwerpunktskoordinate.X + BezugslinieDeltas.X;
                // The Y delta is subtracted because canvas Y grows downward. For example, deltas
                // (10, 5) from anchor (100, 200) end the line at (110, 195), which is up and to
                // the right.
                float Endpunkt2Y = Schwerpunktskoordinate.Y - BezugslinieDeltas.Y;
                Stift2.StrokeWidth = 0.4F;
                Zeichenfläche.DrawLine(EndpunktX, EndpunktY, Endpunkt2X, Endpunkt2Y, Stift2);
            }

            // This undoes the rotation so that later objects drawn on the same canvas are not
            // rotated; without it, each rotated label would tilt everything drawn after it.
            if (angle != 0){
                Zeichenfläche.RotateDegrees(angle * -1.0F, Schwerpunktskoordinate.X, Schwerpunktskoordinate.Y);
            }
        }

        /// <summary>
        /// Bezugslinie
        /// </summary>
        private float _BezugslinieDeltaX = float.NaN;
        /// <summary>
        /// Both components start as NaN to mark them as not yet read, but the getter tests only X.
        /// </summary>
        private float _BezugslinieDeltaY = float.NaN;

        /// <summary>
        ///  BezugslinieDeltas
        /// </summary>
        private PointF _BezugslinieDeltas = PointF.Empty;

        /// <summary>
        /// Gibt die Bezugslinie als delta Wert zurück. Sofern keine Bezugslinie hinterlegt ist wird PointF.Empty zurückgegeben.
        /// </summary>
        public PointF BezugslinieDeltas
        {
            // All semicolons are removed, and the rest is split on commas; it must give exactly
            // two parts, each parsed with Konstanten.Kultur2 rather than Kultur. For example,
            // "10,-5;" gives (10, -5). Any other shape leaves PointF.Empty, and because X is no
            // longer NaN, it is not parsed again.
            get{
                if (float.IsNaN(_BezugslinieDeltaX)){
                    // Zeroing both components before parsing ends the NaN state, so a missing or
                    // failed value is treated as "no line" from then on.
                    _BezugslinieDeltaX = 0;
                    _BezugslinieDeltaY = 0;
                    string erg = GetGrafikeigenschaftswert(Zeicheneigenschaft_Bezugslinie);
                    if (erg != null){
                        try{
                            string[] files = erg.Replace(";", "").Split(Convert.ToChar(","));
                            if (files.Count() == 2){
                                float aa, bb;
                                if (float.TryParse(files[0], System.Globalization.NumberStyles.Float, Konstanten.Kultur2, out aa) && float.TryParse(files[1], System.Globalization.NumberStyles.Float, Konstanten.Kultur2, out bb)){
                                    _BezugslinieDeltaX = aa;
                                    _BezugslinieDeltaY = bb;
                                    _BezugslinieDeltas = new PointF(_BezugslinieDeltaX, _BezugslinieDeltaY);
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                }
                return _BezugslinieDeltas;
            }
        }

        /// <summary>
        /// Gibt den Text zurück
        /// </summary>
        /// <returns></returns>
        public override string ToString() => "Text '" + Text + "'";

        /// <summary>
        /// Erstellt das Objekt
        /// </summary>
        /// <param name="Master">Master</param>
        public GrafikText(GrafikObjekt Master)
        {
            // The anchor is taken from the master's first coordinate at construction and is never
            // updated. The master must have at least one coordinate, or the indexing throws.
            _Geometrie = GeometrieOption.Text;
            master = Master;
            Schwerpunktskoordinate = master.lstKoordinaten[0].GetGrafikKoordinate();
        }
    }
}
