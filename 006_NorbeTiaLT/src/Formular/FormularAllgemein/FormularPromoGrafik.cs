using Xamarin.Essentials;
using Xamarin.Forms;
using static NorbeTiaLT.Klassen.Konstanten;

namespace NorbeTiaLT.Formular.FormularAllgemein
{
    /// <summary>
    /// The hidden page behind five taps on the settings page's version cell: the app's splash
    /// logo with name and version, closed by its button.
    /// </summary>
    internal class FormularPromoGrafik : ContentPage
    {
        public FormularPromoGrafik()
        {
            this.BackgroundColor = Farben.FensterHintergrundfarbe;
            this.Title = AppInfo.Name;

            Button btnSchließen = new Button() { Text = Texte.AllgemeinOK };
            btnSchließen.Clicked += async (s, e) => await Navigation.PopModalAsync();

            this.Content = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Image() { Source = "gm_lite_splash_logo", Aspect = Aspect.AspectFit },
                    new Label() { Text = AppInfo.Name + " " + AppInfo.VersionString, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center },
                    btnSchließen
                }
            };
        }
    }
}
