/*
 * Builds a list row for a project. An icon spans both rows in the left column. The bound project
 * name sits in the top right cell, and a fixed "last edited" caption with the bound edit timestamp
 * sits in the bottom right cell. The labels bind by property name to whatever binding context the
 * row receives, so that context must expose Bezeichnung and BearbeitetAm. Enable switches all
 * three label colours between the dark and the light text colour.
 */
using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using static NorbeTiaLT.Klassen.Konstanten.Icons;
using Xamarin.Forms;
using GsControls=IXRITRA.XF.Controls;

namespace NorbeTiaLT.Formular.ViewCells
{
    class ctrlProjektauswahlItem : Grid
    {
        private GsControls.GsLabel lblBezeichnung;
        /// <summary>
        /// Static caption label; it is kept as a field so that Enable can recolour it together with
        /// the two bound labels.
        /// </summary>
        private GsControls.GsLabel zulBearbeitet;
        private GsControls.GsLabel lblDatum;

        public ctrlProjektauswahlItem()
        {
            Margin = new Thickness(5, 5, 5, 0);

            // The first column uses the shared fixed width that the other list rows also use, so
            // the icons line up. The second column takes the remaining width.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = Größen.FirstColumenWidth} );
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star} );

            // Default row definitions are star-sized, so the two rows split the row height
            // equally.
            RowDefinitions.Add(new RowDefinition());
            RowDefinitions.Add(new RowDefinition());


            lblBezeichnung = new GsControls.GsLabel(GsControls.eFont.Small, NamedSize.Medium);
            // The binding goes by string path, so renaming the property on the context breaks it
            // without a compile error.
            lblBezeichnung.SetBinding(Xamarin.Forms.Label.TextProperty, "Bezeichnung");
            
            lblBezeichnung.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblBezeichnung.TextColor= Farben.TextFarbeHell;
            Children.Add(lblBezeichnung);
            // Column 1 with the default row 0 puts the name in the top right cell.
            SetColumn(lblBezeichnung, 1);

            StackLayout pnlDatum = new StackLayout() { Orientation = StackOrientation.Horizontal};

            zulBearbeitet=new GsControls.GsLabel(GsControls.eFont.Small, NamedSize.Body) { TextColor=Farben.TextFarbeHell2, Text=Texte.AllgemeinZuletztBearbeitet, Margin=new Thickness(0,0,10,0) };
            pnlDatum.Children.Add(zulBearbeitet);
            
            lblDatum = new GsControls.GsLabel(GsControls.eFont.Small, NamedSize.Body);
            // The format prints day and month without leading zeros and a two-digit year, then
            // several spaces and the 24-hour time with padded hours and minutes.
            lblDatum.SetBinding(Xamarin.Forms.Label.TextProperty, "BearbeitetAm", stringFormat: "{0:d/M/yy   HH:mm}" );
            lblDatum.TextColor = Farben.TextFarbeHell;
            pnlDatum.Children.Add(lblDatum);
            Children.Add(pnlDatum);
            SetColumn(pnlDatum, 1);
            // Column 1, row 1 puts caption and date in the bottom right cell.
            SetRow(pnlDatum,1);

            
            Children.Add(lblBezeichnung);
            SetColumn(lblBezeichnung, 1);

            var imgGebäude = new Image() { Margin = new Thickness(10), Source=Icons.NorbeTia.Farbig};
            Children.Add(imgGebäude); 
            // The image keeps the default column 0 and spans both rows, so it sits beside both the
            // name and the date.
            SetRowSpan(imgGebäude,2);


            
        }

        /// <summary>
        /// With true, all three labels get the dark text colour. With false, they get the light
        /// colour set at construction. No other state changes.
        /// </summary>
        public void Enable(bool Enable)
        {
            if (Enable)
            {
                lblBezeichnung.TextColor = Farben.TextFarbeDunkel;
                zulBearbeitet.TextColor = Farben.TextFarbeDunkel;
                lblDatum.TextColor = Farben.TextFarbeDunkel;
            
            }
            else
            {
                lblBezeichnung.TextColor = Farben.TextFarbeHell;
                zulBearbeitet.TextColor = Farben.TextFarbeHell;
                lblDatum.TextColor = Farben.TextFarbeHell;
            }
        }
    }
}
