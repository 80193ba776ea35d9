namespace NorbeTiaLT.KartenZeichnen.Objekte
{

    /// <summary>
    /// Beschreibt wie sich der Richtungsvektor des Textes in Bezug zur 1. Teillinie 
    /// verhält.
    /// </summary>
    public enum TextrichtungOption
    {
        /// <summary>
        /// Wird kein Wert zugewiesen, werden die Eigenschaften auf <br />
        /// Richtungsoption = gerade <br />
        /// Ausrichtungsoption = oben_zentrisch <br />
        /// gesetzt. <br />
        /// </summary>
        undefiniert,

        /// <summary>
        /// Beschreibt, dass der Text nach links schreibt.
        /// </summary>
        links,
        /// <summary>
        /// Beschreibt, dass die Schreibrichtung des Textes gleich dem Richtungsvektor
        /// der Linie an der sich der Text orientiert, ist.
        /// </summary>
        gerade,
        /// <summary>
        /// Beschreibt, dass der Text nach rechts schreibt.
        /// </summary>
        rechts
    }

    /// <summary>
    /// Beschreibt wie der Text an der 1. Teillinie/Punkt ausgerichtet ist.
    /// </summary>
    public enum AusrichtungsOption
    {
        /// <summary>
        /// Entspricht <see cref="AusrichtungsOption.oben"/> bei Richtung=<see cref="TextrichtungOption.links"/>  <br />
        /// Entspricht <see cref="AusrichtungsOption.unten"/> bei Richtung=<see cref="TextrichtungOption.rechts"/> <br />
        /// Wird kein Wert zugewiesen, werden die Eigenschaften auf <br />
        /// Richtungsoption = gerade <br />
        /// Ausrichtungsoption = oben_zentrisch <br />
        /// gesetzt. <br />
        /// </summary>
        undefiniert,

        /// <summary>
        /// Entspricht der y-Koordinate des Punktes -> Unterlinge.
        /// </summary>
        oben_linksbündig,
        /// <summary>
        /// Entspricht der y-Koordinate des Punktes + 1/2 Buchstabenhöhe -> Ober-/Unterlänge.
        /// </summary>
        oben_zentrisch,
        /// <summary>
        /// Entspricht der y-Koordinate des Punktes + Buchstabenhöhe -> Oberlänge.
        /// </summary>
        oben_rechtsbündig,

        /// <summary>
        /// Entspricht der y-Koordinate des Punktes - 1/2 Buchstabenhöhe + 1/2 Textbreite -> Unterlinge.
        /// </summary>
        mitte_linksbündig,
        /// <summary>
        /// Entspricht der y-Koordinate des Punktes - 1/2 Buchstabenhöhe + 1/2 Textbreite -> Ober-/Unterlänge.
        /// </summary>
        mitte_zentrisch,
        /// <summary>
        /// Entspricht der y-Koordinate des Punktes - 1/2 Buchstabenhöhe -> Oberlänge.
        /// </summary>
        mitte_rechtsbündig,

        /// <summary>
        /// Entspricht der y-Koordinate des Punktes - 1/2 Buchstabenhöhe + Textbreite -> Unterlinge.
        /// </summary>
        unten_linksbündig,
        /// <summary>
        /// Entspricht der y-Koordinate des Punktes - 1/2 Buchstabenhöhe+ 1/2 Textbreite -> Ober-/Unterlänge.
        /// </summary>
        unten_zentrisch,
        /// <summary>
        /// Entspricht der y-Koordinate des Punktes - 1/2 Buchstabenhöhe - 1/2 Buchstabenhöhe -> Oberlänge.
        /// </summary>
        unten_rechtsbündig
    }

    /// <summary>
    /// Beschreibt ob das Objekt einzeln gezeichnet wird oder ob die folgenden Objekte zu einer Geometrie 
    /// zusammengesetzt sind.
    /// </summary>
    public enum GeometrieOption
    {
        /// <summary>
        /// Wird kein Wert zugewiesen, wird das erste Objekt als Punkt und alle Folgeobjekte als Linie
        /// angenommen.
        /// </summary>
        unbekannt,

        /// <summary>
        /// Punktobjekt direkt aus der Datenbank.
        /// </summary>
        Punkt,
        /// <summary>
        /// Text oder Textgruppe aus der Datenbank.
        /// </summary>
        Text,
        /// <summary>
        /// Linienobjekt direkt aus der  Datenbank.
        /// </summary>
        Linie,
        /// <summary>
        /// Flächenobjekt (Polygon) direkt aus der Datenbank.
        /// </summary>
        Flaeche,
        /// <summary>
        /// Ein Symbol besteht aus einem PELNOMEX-Symbol und einem Text.
        /// </summary>
        Symbol,
        /// <summary>
        /// Ein Zwei-Punkt-Symbol besteht aus zwei PELNOMEX-Symbolen.
        /// </summary>
        ZweiPunktSymbol,

        /// <summary>
        /// Ein Linien- oder Flächenobjekt enthält ein Zeichnungfähisches Objekt aus der Formelsammlung NorbeTia-Lt
        /// </summary>
        GmLiteLinienSkizzen = 99
    }

    /// <summary>
    /// Definiert die aktuelle Herkunft des Objektes.
    /// </summary>
    public enum HerkunftOption
    {
        /// <summary>
        /// Wird kein Wert zugewiesen, wird das Objekt als entweder neu oder manuell 
        /// erkannt.
        /// </summary>
        unbekannt,
        /// <summary>
        /// Das Symbol stammt aus einer Datenbankabfrage.
        /// </summary>
        Import,
        /// <summary>
        /// Das Symbol resultiert aus einer manuellen Eingabe auf der Karte.
        /// </summary>
        Manuell
    }
}
