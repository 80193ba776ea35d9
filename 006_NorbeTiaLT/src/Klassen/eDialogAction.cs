/*
 * Four dialog outcomes: Ergebnis, Leeren, Abbruch and Manuell, with Ergebnis as the default value.
 */
namespace NorbeTiaLT.Klassen
{
    public enum eDialogAction
    {
        Ergebnis,
        Leeren,
        Abbruch,
        Manuell
    }
}
