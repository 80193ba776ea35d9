/*
 * Pairs a Lage with a Punkt for a point list and shows that pair as a fixed-height row. An icon
 * spans both rows on the left, the point's PNR sits top right, and its OA value is right-aligned
 * underneath. Both labels bind through nested paths into the Punkt. The icon is chosen in code
 * from the Lage's ALT value each time the binding context changes.
 */
using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using static NorbeTiaLT.Klassen.Konstanten.Icons;
using GsControls=IXRITRA.XF.Controls;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using NorbeTia.Datenbank.Projekt;

namespace NorbeTiaLT.Formular.ViewCells
{
    /// <summary>
    /// Row model. The row reads Punkt.PNR and Punkt.OA through bindings and Lage.ALT in code, so
    /// Lage must be set before an item becomes a row's context.
    /// </summary>
    public class PunktAuswahlItem 
    {
        public NorbeTia.Datenbank.Projekt.Lage Lage { get; set; }
        // PNR ist die Punktbezeichnung
        public NorbeTia.Datenbank.Projekt.Punkt Punkt { get; set; } 
    }


    
    class ctrlPunktAuswahlItem : Grid
    {
        private Image img;
        private GsControls.GsLabel lblBezeichnung;
        
        public ctrlPunktAuswahlItem()
        {
            // A fixed height of 65 keeps every point row the same size, whatever the label
            // content.
            HeightRequest = 65;
            Margin = new Thickness(5, 5, 5, 0);

            ColumnDefinitions.Add(new ColumnDefinition() { Width = Größen.FirstColumenWidth});
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star});

            RowDefinitions.Add(new RowDefinition());
            RowDefinitions.Add(new RowDefinition());

            lblBezeichnung = new GsControls.GsLabel(GsControls.eFont.SmallBold, NamedSize.Medium);
            // Nested path: the binding resolves Punkt first, then reads its PNR.
            lblBezeichnung.SetBinding(Xamarin.Forms.Label.TextProperty, "Punkt.PNR");
            
            lblBezeichnung.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblBezeichnung.TextColor= Farben.TextFarbeHell;
            Children.Add(lblBezeichnung);
            SetColumn(lblBezeichnung, 1);

            StackLayout pnlOrdnungsAbstand = new StackLayout() { Orientation = StackOrientation.Horizontal};

            GsControls.GsLabel lblOA = new GsControls.GsLabel(GsControls.eFont.Small, NamedSize.Caption);
            lblOA.SetBinding(Xamarin.Forms.Label.TextProperty, "Punkt.OA");
            lblOA.TextColor = Farben.TextFarbeHell;
            // EndAndExpand inside the horizontal stack pushes the OA value to the right edge of
            // the cell.
            lblOA.HorizontalOptions = LayoutOptions.EndAndExpand;
            pnlOrdnungsAbstand.Children.Add(lblOA);

            Children.Add(pnlOrdnungsAbstand);
            SetColumn(pnlOrdnungsAbstand, 1);
            SetRow(pnlOrdnungsAbstand, 1);
            
            Children.Add(lblBezeichnung);
            SetColumn(lblBezeichnung, 1);

            // The margins are 7 at the top and 13 at the bottom, so the icon sits slightly above
            // the vertical centre of the two rows.
            img = new Image() { Margin = new Thickness(10,7,10,13)};

            // Default icon until a context arrives; OnBindingContextChanged replaces it.
            img.Source=Icons.AltPunkt.Farbig;

            Children.Add(img);
            SetRowSpan(img,2);

        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Only a PunktAuswahlItem context changes the icon. Any other context, including null,
            // keeps whatever source is already set.
            if (BindingContext is PunktAuswahlItem item)
            {
                // An ALT of exactly 1 selects the AltPunkt icon. Any other value, such as 0 or 2,
                // selects RoterPunkt.
                if (item.Lage.ALT == 1)
                {
                    img.Source=Icons.AltPunkt.Farbig; 
                }
                else
                {
                    img.Source= Icons.RoterPunkt.Farbig;
                }
            }

        }


    }
}
