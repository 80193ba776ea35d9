/*
 * A tab page holding the NEU-Punkte list as its first tab and the Absteckung list as its second,
 * with the latest instance published in Current.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorbeTiaLT.Formular.Punktlisten
{
    public class FormularNeuUndAltPunktliste : TabbedPage
    {
        public static FormularNeuUndAltPunktliste Current { get; set; }
        public FormularNeuUndAltPunktliste()
        {
            Current = this;

            Title = "Punktliste";

            Children.Add(new FormularNeuPunktListe());
            Children.Add(new FormularAltPunktListe());
        }
    }
}
