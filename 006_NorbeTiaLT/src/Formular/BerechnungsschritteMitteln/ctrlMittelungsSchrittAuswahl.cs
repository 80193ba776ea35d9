/*
 * Builds one row of the averaging list. The cell hosts a five-column grid with a checkbox bound to
 * Mitteln, the step label, and the residual texts v1, v2 and v3 under the column titles dY, dX and
 * dZ. Whenever the row receives a new binding context, it shows the column titles only if its item
 * is the first entry in the list held by FormularPunkteMitteln.Current. For every other item, the
 * titles are hidden and the residuals fill the rows on their own.
 */
using IXRITRA.XF.Controls;
using System;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular.BerechnungsschritteMitteln
{
    class ctrlMittelungsSchrittAuswahl : ViewCell
    {
        public ctrlMittelungsSchrittAuswahl() : base()
        {
            View = new ctrlMittelungsSchrittAuswahlItem();
        }

    }

    /// <summary>
    /// Column 0 holds the checkbox and column 1 takes the label, each spanning both rows. Columns
    /// 2–4 hold a title in row 0 above the matching value in row 1. The three value columns share
    /// the width equally as stars.
    /// </summary>
    class ctrlMittelungsSchrittAuswahlItem: Grid
    {
        
        GsLabel lblBezeichnung;

        GsLabel dX, dY, dZ;
        CheckBox checkMitteln;
        GsLabel lbldYInfo, lbldXInfo, lbldZInfo;

        public ctrlMittelungsSchrittAuswahlItem() : base()
        {

            Margin = new Thickness(5, 5, 5, 0);
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition());
            
            lblBezeichnung = new GsLabel(eFont.Fett, NamedSize.Subtitle) {  HorizontalTextAlignment = TextAlignment.Start };
            
            dY = new GsLabel(eFont.Fett, NamedSize.Subtitle);
            dX = new GsLabel(eFont.Fett, NamedSize.Subtitle);
            dZ = new GsLabel(eFont.Fett, NamedSize.Subtitle);

            dY.VerticalOptions = LayoutOptions.Center;
            dX.VerticalOptions = LayoutOptions.Center;
            dZ.VerticalOptions = LayoutOptions.Center;

            dY.TextColor = NorbeTiaLT.Klassen.Konstanten.Farben.TextFarbeHell;
            dX.TextColor = NorbeTiaLT.Klassen.Konstanten.Farben.TextFarbeHell;
            dZ.TextColor = NorbeTiaLT.Klassen.Konstanten.Farben.TextFarbeHell;

            checkMitteln = new CheckBox();
            // Bound to the item's Mitteln, so ticking the box changes Mitteln and leads the owning
            // averaging object to recalculate every row.
            checkMitteln.SetBinding(CheckBox.IsCheckedProperty, "Mitteln", BindingMode.Default);
            checkMitteln.Color = NorbeTiaLT.Klassen.Konstanten.Farben.TextFarbeHell;
            checkMitteln.VerticalOptions = LayoutOptions.End;
            Children.Add(checkMitteln, 0, 0);
            SetRowSpan(checkMitteln, 2);

            lblBezeichnung.SetBinding(Label.TextProperty, "Bezeichnung", BindingMode.Default);
            lblBezeichnung.TextColor = NorbeTiaLT.Klassen.Konstanten.Farben.TextFarbeHell;
            lblBezeichnung.VerticalOptions = LayoutOptions.End;
            lblBezeichnung.HorizontalOptions = LayoutOptions.Start;
            Children.Add(lblBezeichnung, 1, 0);
            lblBezeichnung.RowSpan = 2;

            lbldYInfo = new GsLabel() { Text = "dY", TextColor = NorbeTiaLT.Klassen.Konstanten.Farben.TextFarbeHell, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)) };
            lbldXInfo = new GsLabel() { Text = "dX", TextColor = NorbeTiaLT.Klassen.Konstanten.Farben.TextFarbeHell, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)) };
            lbldZInfo = new GsLabel() { Text = "dZ", TextColor = NorbeTiaLT.Klassen.Konstanten.Farben.TextFarbeHell, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)) };

            Children.Add(lbldYInfo, 2, 0);
            Children.Add(lbldXInfo, 3, 0);
            Children.Add(lbldZInfo, 4, 0);

            // v1 holds the Y residual and v2 the X residual, matching the dY/dX order in columns 2
            // and 3.
            dY.SetBinding(Label.TextProperty, "v1", BindingMode.Default);
            dX.SetBinding(Label.TextProperty, "v2", BindingMode.Default);
            dZ.SetBinding(Label.TextProperty, "v3", BindingMode.Default);

            dY.HorizontalTextAlignment = TextAlignment.End;
            dX.HorizontalTextAlignment = TextAlignment.End;
            dZ.HorizontalTextAlignment = TextAlignment.End;
            
            Children.Add(dY, 2, 1);
            Children.Add(dX, 3, 1);
            Children.Add(dZ, 4, 1);
        }

        /// <summary>
        /// Both branches set visibility, row span and, for hidden titles, the row again. This way a
        /// row bound first to the first item and later to another item does not keep the title
        /// layout. The first-item check uses the same static list that Position relies on.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            BerechnungsschrittMittelungItem itm = this.BindingContext as BerechnungsschrittMittelungItem;
            if (itm != null && FormularPunkteMitteln.Current._Mittelung.lstItems.IndexOf(itm) == 0)
            {
                this.lbldYInfo.IsVisible = true;
                this.lbldXInfo.IsVisible = true;
                this.lbldZInfo.IsVisible = true;

                this.lbldYInfo.RowSpan = 1;
                this.lbldXInfo.RowSpan = 1;
                this.lbldZInfo.RowSpan = 1;
            }
            else
            {
                this.lbldYInfo.IsVisible = false;
                this.lbldXInfo.IsVisible = false;
                this.lbldZInfo.IsVisible = false;

                SetRow(this.lbldYInfo, 0);
                SetRow(this.lbldXInfo, 0);
                SetRow(this.lbldZInfo, 0);

                this.lbldYInfo.RowSpan = 2;
                this.lbldXInfo.RowSpan = 2;
                this.lbldZInfo.RowSpan = 2;
            }
            
        }

    }
}
