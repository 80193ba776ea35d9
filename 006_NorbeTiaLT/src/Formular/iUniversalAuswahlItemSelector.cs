/*
 * A contract for objects that take a UniversalAuswahlItem through SelectItem.
 */
namespace NorbeTiaLT.Formular
{
    public interface iUniversalAuswahlItemSelector
    {
        void SelectItem(UniversalAuswahlItem itm);
    }
}
