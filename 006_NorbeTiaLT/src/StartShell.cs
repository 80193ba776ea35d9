/*
 * Root Shell of the app. The constructor sets platform paddings, a flyout header whose logo and
 * settings icon both open the settings page, and a footer button that releases the license and
 * then closes the app. It also adds a single flyout item hosting the project selection. The shell
 * stores itself in the static Instanz, which the tap handler navigates through, and a
 * PropertyChanged handler keeps the flyout backdrop gradient in step with the background colour.
 * The map route is registered through a partial method.
 */
using NorbeTiaLT.Controls;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.KartenZeichnen;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.Funktionen;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.ComponentModel;
using IXRITRA.XF.Controls;
using NorbeTiaLT.Einstellungen;
using Xamarin.Essentials;

namespace NorbeTiaLT
{
    public partial class StartShell : GsStandardShell
    {
        /// <summary>
        /// Set near the end of the constructor, so the most recently constructed shell is the one
        /// T_Tapped navigates on.
        /// </summary>
        public static StartShell Instanz;

        public StartShell()
        {
            // Extra space for the flyout header's top and the footer's bottom. On Android, for
            // example, the header becomes 200 + 30 = 230 high with 30 top padding; platforms other
            // than Android and iOS keep 0.
            double topPadding = 0;
            double bottomPadding = 0;

            if (Device.RuntimePlatform == Device.Android)
            {
                topPadding = 30;
                bottomPadding = 48;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                topPadding = 20;
                bottomPadding = 20;
            }

            Visual = VisualMarker.Material;
            Title = "NorbeTia";
            FlyoutBehavior = FlyoutBehavior.Flyout;

            On<iOS>().SetUseSafeArea(true);

            // One recognizer is shared by both header images, so tapping the logo or the settings
            // icon does the same thing.
            TapGestureRecognizer t = new TapGestureRecognizer();
            t.Tapped += T_Tapped;

            FlyoutBackdrop = Klassen.Konstanten.Farben.Verläufe.GetHellDunkelVerlauf(Klassen.Konstanten.Farben.Rot);
            // The template is a factory, so each header instance gets its own grid, but all of
            // them share the recognizer t.
            FlyoutHeaderTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection{
                    new ColumnDefinition{ Width = new GridLength(4, GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                },
                    BackgroundColor = Klassen.Konstanten.Farben.ControlHintergrundfarbe,

                    HeightRequest = 200 + topPadding,
                    Padding = new Thickness(0, topPadding, 0, 0),

                    Children =
                        {
                            new Image
                            {
                                Aspect = Aspect.AspectFill,
                                Source = "gm_lite_splash_logo",
                                Opacity = 1,
                                GestureRecognizers = { t }
                            },
                            new Image()
                            {
                                Source = Klassen.Konstanten.Icons.Einstellungen.Hell,
                                VerticalOptions = LayoutOptions.Start,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                Margin = new Thickness(0, 10, 10, 0),
                                GestureRecognizers = { t }
                            }
                        }
                };
                // Columns are 4* and 1*. The logo spans both columns, and the icon sits in the
                // right fifth over the logo because it is the later child.
                Grid.SetColumn(grid.Children[0], 0);
                Grid.SetColumnSpan(grid.Children[0], 2);
                Grid.SetColumn(grid.Children[1], 1);
                grid.BindingContext = this;
                return grid;
            });

            FlyoutFooterTemplate = new DataTemplate(() =>
            {
                StackLayout sl = new StackLayout
                {
                    Padding = new Thickness(0, 0, 0, bottomPadding),
                    Orientation = StackOrientation.Vertical,
                };
                GsMobileButton b = new GsMobileButton(Klassen.Konstanten.Farben.ControlHintergrundfarbe2, NamedSize.Medium)
                {
                    Text =  "abmelden",
                    HeightRequest = Klassen.Konstanten.Größen.GroßerButton,
                    Margin = Klassen.Konstanten.Größen.MarginLinksRechtsUnten,
                };
                // The progress form is closed before the app closes or the failure alert appears.
                b.Clicked += async (object e, System.EventArgs evt) =>
                {
                    using (frmProgress frmp = new frmProgress())
                    {
                        frmp.Titel = "Bitte warten, Lizenz wird freigegeben";
                        bool erg = await Klassen.Konstanten.Lizenzprüfung.AbmeldenAsync();
                        if (erg == true)
                        {
                            frmp.Close();
                            Anwendung.Close();
                        }
                        else
                        {
                            frmp.Close();
                            await DisplayAlert("", "Ihre Lizenz konnte nicht freigegeben werden", Einstellungen.Konstanten.OK);
                        }
                    }
                };
                sl.Children.Add(b);
                return sl;
            });

            Items.Add(new FlyoutItem
            {
                Title = "Projekte laden / öffnen",
                Route = "laden",
                Items =
                {
                    new Tab
                    {
                        Items =
                        {
                            new ShellContent{
                                Content = new FormularProjektauswahl()
                            }
                        }
                    }
                }
            });

            // Assigned after the flyout item is added, but before the map route registration and
            // the PropertyChanged hookup.
            Instanz = this;

            // The backdrop was built from the same red above, so it already matches before the
            // change handler is attached.
            SetBackgroundColor(Klassen.Konstanten.Farben.Rot);

            KartenRouteRegistrieren();

            PropertyChanged += FrmStart_PropertyChanged;
        }

        /// <summary>
        /// Closes the flyout first, then pushes the settings page without animation onto the
        /// navigation of the shell stored in Instanz.
        /// </summary>
        private async void T_Tapped(object sender, System.EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = false;
            await Instanz.Navigation.PushAsync(new FormularEinstellungen(), false);
        }

        /// <summary>
        /// Rebuilds the backdrop gradient whenever the shell's BackgroundColor changes, for example
        /// after SetBackgroundColor is called with another colour.
        /// </summary>
        private void FrmStart_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(BackgroundColor):
                    FlyoutBackdrop = Klassen.Konstanten.Farben.Verläufe.GetHellDunkelVerlauf((Color)GetValue(BackgroundColorProperty));
                    break;
            }
        }

        /// <summary>
        /// Closes the flyout after every navigation, so choosing an item does not leave it open.
        /// </summary>
        protected override void OnNavigated(ShellNavigatedEventArgs args)
        {
            FlyoutIsPresented = false;
            base.OnNavigated(args);
        }

        /// <summary>
        /// Routes the change through MainThread, so callers on background threads can use it as
        /// well.
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
            MainThread.BeginInvokeOnMainThread(() => Shell.SetBackgroundColor(this, color));
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
    
        /// <summary>Registers the map page as route "karte" (StartShell.Karte.cs).</summary>
        partial void KartenRouteRegistrieren();
    }
}
