namespace NorbeTiaLT.Klassen.Converter
{
    /// <summary>
    /// Text der Knöpfe der Kartenwerkzeuge: Wert mit der Überschrift (Parameter) darüber, wie ValueToTextKonverter.
    /// </summary>
    internal class TextTextKonverterKartenMessung : ValueToTextKonverter
    {
    }
}
