/*
 * Renders one project as a row with icon, name and last-edited date, plus a hidden bar with open,
 * export and delete buttons that appears when the row is tapped. The expand state follows the
 * bound Projekt: OnBindingContextChanged subscribes to its AufklappenEvent and ZuklappenEvent. A
 * tap calls Zuklappen on every other project in the parent CollectionView's ItemsSource and then
 * opens this row directly. Each button runs its work through the joinable task factory and acts on
 * the bound Projekt through the project manager, the project-selection form or the project's own
 * export.
 */
using NorbeTiaLT.Controls;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular.Views
{
    public class ctrlProjekteItem : ContentView
    {
        #region declarations

        //Grids
        private Grid gridButtonRaster = new Grid();

        //Buttons
        private GsMobileButton btnÖffnen;
        private GsMobileButton btnTeilen;
        private GsMobileButton btnLöschen;

        #endregion
        #region ctor
        public ctrlProjekteItem() : base()
        {
            // Two columns (a 48-unit icon column, with the rest for text) and three Auto rows:
            // name, date line, and the button bar spanning both columns.
            Grid grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = 
                    {
                         new ColumnDefinition()
                             {
                                Width = new GridLength(48)
                             },

                         new ColumnDefinition()
                         {
                            Width = GridLength.Star
                         },

                     },
                RowDefinitions =
                    {
                         new RowDefinition { Height =  GridLength.Auto},
                         new RowDefinition() { Height = GridLength.Auto},
                         new RowDefinition() { Height = GridLength.Auto}
                    },
            };

            Image img = new Image
            {
                Source = Klassen.Konstanten.Icons.NorbeTia.Farbig,
                WidthRequest = 48,
                HeightRequest = 48,
                Margin = new Thickness(10)
            };

            GsMobileLiteLabel lblBezeichnung = new GsMobileLiteLabel(NamedSize.Medium)
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 5, 5, 0)
            };

            lblBezeichnung.SetBinding(Label.TextProperty, "Bezeichnung");

            StackLayout stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            GsMobileLiteLabel lblZuletztBearbeitetText = new GsMobileLiteLabel(NamedSize.Medium)
            {
                Text = Klassen.Konstanten.Texte.AllgemeinZuletztBearbeitet,
                FontSize = 13,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            stackLayout.Children.Add(lblZuletztBearbeitetText);

            GsMobileLiteLabel lblZuletztBearbeitetDatum = new GsMobileLiteLabel(NamedSize.Medium)
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // Formats BearbeitetAm with the shared date format string. The caption label in front
            // of it is fixed text and is not bound.
            lblZuletztBearbeitetDatum.SetBinding(Label.TextProperty, "BearbeitetAm", stringFormat: Klassen.Konstanten.StringFormate.DatumStringFormat);
            stackLayout.Children.Add(lblZuletztBearbeitetDatum);


            // Three equal star columns in one 48-unit row, one for each button. The bar is hidden
            // until the row is expanded.
            gridButtonRaster = new Grid()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = 
                 {
                    new ColumnDefinition()
                    {
                        Width = new GridLength(1,GridUnitType.Star)
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(1,GridUnitType.Star)
                    },
                     new ColumnDefinition()
                    {
                        Width = new GridLength(1,GridUnitType.Star)
                    }
                 },
                RowDefinitions =
                 {
                    new RowDefinition
                    {
                        Height = new GridLength(48)
                    }
                 }
            };

            btnÖffnen = new GsMobileButton(Klassen.Konstanten.Farben.Orange)
            {
                Padding = new Thickness(0),
                Text = Klassen.Konstanten.Texte.Öffnen,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 4
            };
            btnÖffnen.Clicked += BtnÖffnen_Clicked;
            gridButtonRaster.Children.Add(btnÖffnen, 0, 0);

            btnTeilen = new GsMobileButton(Klassen.Konstanten.Farben.Grün)
            {
                Padding = new Thickness(0),
                Text=Klassen.Konstanten.Texte.Exportieren,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 4
            };
            btnTeilen.Clicked += BtnTeilen_Clicked;
            gridButtonRaster.Children.Add(btnTeilen, 1, 0);

            btnLöschen = new GsMobileButton(Klassen.Konstanten.Farben.Rot)
            {
                Padding = new Thickness(0),
                Text=Klassen.Konstanten.Texte.Löschen,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 4
            };
            btnLöschen.Clicked += BtnLöschen_Clicked;
            gridButtonRaster.Children.Add(btnLöschen, 2, 0);


            grid.Children.Add(img,0,0);
            Grid.SetRowSpan(img, 2);
            grid.Children.Add(lblBezeichnung, 1,0);
            grid.Children.Add(stackLayout, 1, 1);
            // Row 2 spanning both columns places the button bar under both the icon and the text.
            grid.Children.Add(gridButtonRaster, 0, 2);
            Grid.SetColumnSpan(gridButtonRaster, 2);

            var TabGestureRecognizer = new TapGestureRecognizer();
            TabGestureRecognizer.Tapped += Tab_Tapped;
            GestureRecognizers.Add(TabGestureRecognizer);
            
            Content = grid;
        }

        #endregion
        #region events

        /// <summary>
        /// Requires Parent to be a Xamarin.Forms CollectionView and every item in its ItemsSource
        /// to be a Projekt, otherwise the casts throw. Each other project, compared by reference
        /// with the bound one, gets Zuklappen, and this row opens through its own Aufklappen rather
        /// than through the model. Example: with items A, B and C and a tap on B, A and C get
        /// Zuklappen and B's button bar becomes visible.
        /// </summary>
        private void Tab_Tapped(object sender, System.EventArgs e)
        {
            var itemsSource = ((Xamarin.Forms.CollectionView)Parent).ItemsSource;
            foreach (NorbeTia.Datenbank.Projekt.Projekt p in itemsSource)
            {
                if (p != BindingContext)
                {
                    p.Zuklappen();
                }
            }
            Aufklappen();
        }
        /// <summary>
        /// The ProjektLöschen text is filled with the project name. Only a yes answer leads to
        /// ProjektLöschenAsync; a no leaves everything unchanged.
        /// </summary>
        private void BtnLöschen_Clicked(object sender, System.EventArgs e)
        {
            var t = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                var erg = await App.Instance.MainPage.DisplayAlert(Klassen.Konstanten.Texte.EmtyString, string.Format(Klassen.Konstanten.Texte.ProjektLöschen, Projekt.Bezeichnung), Klassen.Konstanten.Texte.AllgemeinJaUnwiderruflich, NorbeTiaLT.Einstellungen.Konstanten.NEIN);
                if (erg)
                    await Klassen.Projektmanager.Instanz.ProjektLöschenAsync(Projekt);
            });
        }
        private void BtnTeilen_Clicked(object sender, System.EventArgs e)
        {
            // Export runs only while a project is bound.
            if (Projekt != null)
            {
                var t = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
                {
                    await Projekt.ExportBenutzerabfrageAsync();
                });
            }
        }
        private void BtnÖffnen_Clicked(object sender, System.EventArgs e)
        {
            var t = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                // Loads the project by its name, not by the object, through the current
                // project-selection form.
                await Formular.FormularProjektauswahl.Current.ProjektLadenAsync(Projekt.Bezeichnung);
            });
        }

        #endregion
        #region helpers

        /// <summary>
        /// Casts BindingContext directly: null gives null, and any other type throws
        /// InvalidCastException.
        /// </summary>
        private NorbeTia.Datenbank.Projekt.Projekt Projekt => (NorbeTia.Datenbank.Projekt.Projekt)BindingContext;

        /// <summary>
        /// These handlers link the model's events to the bar's visibility. They ignore their
        /// EventArgs, so Zuklappen and Aufklappen pass null.
        /// </summary>
        private void Projekt_ZuklappenEvent(object sender, System.EventArgs e) => gridButtonRaster.IsVisible = false;

        private void Projekt_AufklappenEvent(object sender, System.EventArgs e) => gridButtonRaster.IsVisible = true;

        private void Zuklappen() => Projekt_ZuklappenEvent(this, null);

        private void Aufklappen () => Projekt_AufklappenEvent(this, null);

        /// <summary>
        /// Subscribes this row to the new project's expand and collapse events. With a null context
        /// nothing is subscribed.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                Projekt.AufklappenEvent += Projekt_AufklappenEvent;
                Projekt.ZuklappenEvent += Projekt_ZuklappenEvent;
            }
        }
        #endregion
    }
}
