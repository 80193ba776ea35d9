/*
 * Shows one calculation step as a swipeable list row: the inner grid binds its labels and icons to
 * the step's Werte, and a swipe from the end reveals a delete item. The delete command asks for
 * confirmation, removes the step through the project manager and then drops it from the
 * point-selection list of the current FormularNeuPunktListe.
 */
using DevExpress.XamarinForms.CollectionView;
using NorbeTiaLT.Klassen.Converter;
using NorbeTiaLT.Formular.Punktlisten;
using IXRITRA.XF.Controls;
using System.Windows.Input;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular.ViewCells
{
    class ctrlBerechnungschrittAuswahlItemViewCell : SwipeContainer
    {
        #region ctrlBerechnungschrittAuswahlItem

        /// <summary>
        /// Three columns: point-code image on the left, text in the middle, photo indicator on the
        /// right. Two rows split the middle text into name and remark.
        /// </summary>
        class ctrlBerechnungschrittAuswahlItem : Grid
        {
            public ctrlBerechnungschrittAuswahlItem()
            {
                // The margin leaves 5 on the left, top and right but none below, so stacked rows
                // are separated by the top margin only.
                HeightRequest = 65;
                Margin = new Thickness(5, 5, 5, 0);

                ColumnDefinitions.Add(new ColumnDefinition() { Width = Klassen.Konstanten.Größen.FirstColumenWidth });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = Klassen.Konstanten.Größen.ListIconSize });
                RowDefinitions.Add(new RowDefinition());
                RowDefinitions.Add(new RowDefinition());

                GsLabel lblP1 = new GsLabel(eFont.GoogleSansMedium, Xamarin.Forms.NamedSize.Medium);
                lblP1.SetBinding(Label.TextProperty, "Werte.P1");
                lblP1.VerticalOptions = LayoutOptions.CenterAndExpand;
                lblP1.TextColor = Klassen.Konstanten.Farben.TextFarbeHell;

                PunktcodeKonverter pkConverter = new PunktcodeKonverter();
                BerechnungsschrittHatFotosConverter hatFotosConverter = new BerechnungsschrittHatFotosConverter();

                Children.Add(lblP1);
                SetColumn(lblP1, 1);

                StackLayout stl = new StackLayout() { Orientation = StackOrientation.Horizontal };
                GsLabel lblBemerkung = new GsLabel(eFont.GoogleSans, Xamarin.Forms.NamedSize.Body);
                lblBemerkung.SetBinding(Label.TextProperty, "Werte.BEM");
                lblBemerkung.TextColor = Klassen.Konstanten.Farben.TextFarbeHell;
                lblBemerkung.HorizontalOptions = LayoutOptions.EndAndExpand;
                stl.Children.Add(lblBemerkung);

                Children.Add(stl);
                SetColumn(stl, 1);
                SetRow(stl, 1);

                Children.Add(lblP1);
                SetColumn(lblP1, 1);

                Image img = new Image();

                img.Margin = new Thickness(10, 7, 10, 13);
                // Binds the whole Werte object rather than one field, so PunktcodeKonverter
                // chooses the image from it. With no SetColumn call the image stays in column 0
                // across both rows.
                img.SetBinding(Image.SourceProperty, "Werte", converter: pkConverter);

                Children.Add(img);

                SetRowSpan(img, 2);

                img = new Image() { Source = Klassen.Konstanten.Icons.Kamera.Hell };

                // The path "." hands the whole step to the converter, whose result decides whether
                // the camera icon in column 2 is shown.
                img.SetBinding(IsVisibleProperty, ".", converter: hatFotosConverter);

                img.WidthRequest = 35;
                img.HeightRequest = 35;

                img.Margin = new Thickness(10, 7, 10, 13);

                Children.Add(img);

                SetRowSpan(img, 2);
                SetColumn(img, 2);
            }
        }

        #endregion

        public ctrlBerechnungschrittAuswahlItemViewCell() : base()
        {
            ItemView = new ctrlBerechnungschrittAuswahlItem();
            EndSwipeItems.Add(new UniversalSwipeItemLöschen() { Command = cmdLöschen });
        }

        #region events

        /// <summary>
        /// Expression-bodied, so each read builds a new Command; the constructor reads it once for
        /// the swipe item. The step is read from BindingContext when the command runs, not when the
        /// cell is built.
        /// </summary>
        private ICommand cmdLöschen => new Command(async () =>
        {
            NorbeTia.Datenbank.Projekt.Berechnungsschritt Berechnungsschritt = BindingContext as NorbeTia.Datenbank.Projekt.Berechnungsschritt;

            bool erg = await App.Instance.MainPage.DisplayAlert("", "Berechnungsschritt '" + Berechnungsschritt.Werte.P1 + "' löschen?", "Ja, unwiderruflich", NorbeTiaLT.Einstellungen.Konstanten.NEIN);

            if (erg)
            {
                // Removes the step from storage first and only then from the on-screen list; a
                // "no" answer changes nothing.
                await Klassen.Projektmanager.Instanz.BerechnungsschrittLöschenAsync(Berechnungsschritt);
                FormularNeuPunktListe.Current.lstPunktauswahl.Remove(Berechnungsschritt);
            }
        });

        #endregion
    }
}
