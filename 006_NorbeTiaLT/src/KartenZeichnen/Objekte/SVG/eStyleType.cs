namespace NorbeTiaLT.KartenZeichnen.Objekte.SVG
{
    /// <summary>
    /// How an SVG object's style is given: inline, in a style element, by element ID or by class.
    /// </summary>
    public enum eStyleType
    {
        /// <summary>
        /// Stil wird als InLine Style verwendet.<br/>
        /// z.B. fill="orange" stroke="red" stroke-width="3") />
        /// </summary>
        Inline,
        /// <summary>
        /// Stil ist im Style-Element definiert. Zusätzlich muss in den Attributen <see cref="SkiaObjektKlasseSvg.StyleType"/>,
        /// <see cref="SkiaObjektKlasseSvg.Style"/> und <see cref="SkiaObjektKlasseSvg.ElementID"/> angegeben werden.<br/>
        /// z.B. .rot { fill: orange; stroke: red; stroke-width: 3; }
        /// </summary>
        Element,
        /// <summary>
        /// Die ID ist angegeben. Zusätzlich muss in die Attribut <see cref="SkiaObjektKlasseSvg.ElementID"/> ein gültiger Wert eingetragen sein.<br/>
        /// z.B. &lt;circle id="xxx" cx="150" cy="50" r="40"/&gt; <br/>
        /// ElementId=xxx
        /// </summary>
        ID,
        Class,
    }
}
