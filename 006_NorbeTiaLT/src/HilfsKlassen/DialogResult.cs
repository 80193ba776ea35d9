/*
 * Holds a value together with the dialog action that produced it. Each set method pairs one action
 * with its value: Abbruch and Leeren reset Value to default, while Ergebnis and Manuell store the
 * given result.
 */
using NorbeTiaLT.Klassen;

namespace NorbeTiaLT.HilfsKlassen
{
    public struct DialogResult<T>
    {
        public T Value { get; set; }
        public eDialogAction Aktion { get; set; }

        public void setAbbruch()
        {
            Aktion = eDialogAction.Abbruch;
            Value = default(T);
        }
        public void setLeeren()
        {
            Aktion = eDialogAction.Leeren;
            Value = default(T);
        }
        public void setErgebnis(T ergebniss)
        {
            Aktion = eDialogAction.Ergebnis;
            Value = ergebniss;
        }
        public void setManuell(T ergebniss)
        {
            Aktion = eDialogAction.Manuell;
            Value = ergebniss;
        }
    }
}
