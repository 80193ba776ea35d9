/*
 * Three preset swipe actions for DevExpress collection view rows: edit in green, duplicate in
 * orange, delete in red. Each one sets only its caption, icon and background colour from the
 * shared constants and carries no command of its own.
 */
using DevExpress.XamarinForms.CollectionView;
using static NorbeTiaLT.Klassen.Konstanten;

namespace NorbeTiaLT.Formular
{
    internal class UniversalSwipeItemBearbeiten : SwipeItem
    {
        public UniversalSwipeItemBearbeiten() : base()
        {
            Caption = Klassen.Konstanten.Texte.AllgemeinBearbeitenKurz;
            Image = Icons.Bearbeiten.Hell;
            BackgroundColor = Farben.Grün;
        }
    }

    internal class UniversalSwipeItemDuplizieren : SwipeItem
    {
        public UniversalSwipeItemDuplizieren() : base()
        {
            Caption = Klassen.Konstanten.Texte.AllgemeinDuplizierenKurz;
            Image = Icons.Duplizieren.Hell;
            BackgroundColor = Farben.Orange;
        }
    }

    internal class UniversalSwipeItemLöschen : SwipeItem
    {
        public UniversalSwipeItemLöschen() : base()
        {
            Caption = Texte.AllgemeinLöschen;
            Image = Icons.Löschen_Mülleimer.Hell;
            BackgroundColor = Farben.Rot;
        }
    }
}
