/*
 * Hosts the point row as the item view of a DevExpress swipe container and turns off full-swipe
 * mode, so a complete swipe across the row triggers nothing by itself.
 */
using NorbeTiaLT.Klassen;
using DevExpress.XamarinForms.CollectionView;
using NorbeTia.Datenbank.Projekt;

namespace NorbeTiaLT.Formular.ViewCells
{
    class ctrlPunktAuswahlItemViewCell : SwipeContainer
    {
        public ctrlPunktAuswahlItemViewCell()
        {
			ItemView = new ctrlPunktAuswahlItem() ;
            FullSwipeMode = FullSwipeMode.Disable;

        }
    }
}
