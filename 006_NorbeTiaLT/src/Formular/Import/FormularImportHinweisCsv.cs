/*
 * Builds a static help page that explains the CSV layout expected for import. The rules allow
 * three or four semicolon-separated columns with comma decimals. A shaded block shows a sample,
 * and a note says the header row is optional. The only action is a button that sets DialogResult
 * to true; the page opens no file itself.
 */
using NorbeTiaLT.Controls;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.XF.Controls;
using System.Text;
using Xamarin.Forms;
using Konstanten = NorbeTiaLT.Klassen.Konstanten;
using Texte = NorbeTiaLT.Klassen.Konstanten.Texte;

namespace NorbeTiaLT.Formular.Import
{
    public class FormularImportHinweisCsv : GsMobileLitePage
    {
        public FormularImportHinweisCsv()
        {
            Title = "CSV-Datei importieren";
            StackLayout Layout = new StackLayout();

            GsLabel me = new GsLabel
            {
                TextColor = Farben.TextFarbeHell,
                Text = "Anforderung",
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(left: Größen.Spacing, top: 0, right: Größen.Spacing, bottom: 0)
            };
            me.SetFont(eFont.Bold, NamedSize.Medium);
            me.FontAttributes = FontAttributes.Bold;
            Layout.Children.Add(me);

            // The trailing blank lines leave space between the rules and the sample block below.
            me = new GsLabel
            {
                TextColor = Farben.TextFarbeHell,
                Text = "Eine CSV Datei besteht aus 3 oder 4 Spalten.\nAls Spaltentrenner wird ein Semikolon benötigt (;).\nDas Dezimaltrennzeichen ist ein Komma (,)\n\n\n",
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                Margin = new Thickness(left: Größen.Spacing, top: 0, right: Größen.Spacing, bottom: 0)
            };
            Layout.Children.Add(me);

            // Shaded container that groups the sample heading and rows, set off from the rules by
            // a 10-unit top margin.
            StackLayout Beispiel = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 0),
                BackgroundColor = Farben.ControlHintergrundfarbe2
            };

            me = new GsLabel
            {
                TextColor = Farben.TextFarbeHell,
                Text = "Beispiel",
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Margin = new Thickness(left: Größen.Spacing, top: 0, right: Größen.Spacing, bottom: 0)
            };
            me.SetFont(eFont.Bold, NamedSize.Medium);
            me.FontAttributes = FontAttributes.Bold;

            Beispiel.Children.Add(me);

            StringBuilder strb = new StringBuilder();
            // Sample with the header line and two points. In row 101 the value 32310359,080 uses a
            // comma as decimal separator and ';' between columns, matching the rules stated above.
            strb.Append("Punktnummer;Rechtswert;Hochwert;Höhe\n");
            strb.Append("101;32310359,080;5702741,556;40,342\n");
            strb.Append("102;32310364,367;5702739,109;40,237\n");

            // A monospaced font keeps the sample rows readable as the literal CSV text the user
            // has to produce.
            me = new GsLabel
            {
                TextColor = Farben.TextFarbeHell,
                Text = strb.ToString(),
                FontFamily = "CascadiaCode",
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                Margin = new Thickness(left: Größen.Spacing, top: 0, right: Größen.Spacing, bottom: 0)
            };
            Beispiel.Children.Add(me);

            Layout.Children.Add(Beispiel);

            // Tells the user that the first line of the sample may be left out of their file.
            me = new GsLabel
            {
                TextColor = Farben.TextFarbeHell,
                Text = "Ein Zeilenkopf ist optional",
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                Margin = new Thickness(left: Größen.Spacing, top: 0, right: Größen.Spacing, bottom: 0)
            };
            Layout.Children.Add(me);

            #region Datei Importieren
            GsFloatingActionButtonExtended btnImportStarten = new GsFloatingActionButtonExtended(Icons.Plus.Hell, Texte.ProjektauswahlDateiAuswählen, Farben.TextFarbeHell, Farben.Grün, Farben.Schwarz)
            {
                Padding = new Thickness(8)
            };
            btnImportStarten.Margin = new Thickness(0, 20, 0, 0);
            btnImportStarten.Clicked += BtnImportStarten_Clicked;
            Layout.Children.Add(btnImportStarten);
            #endregion

            Content = Layout;
        }

        private void BtnImportStarten_Clicked(object sender, System.EventArgs e)
        {
            // Setting DialogResult is the page's only result: it reports that the user chose to
            // continue, and the page does nothing further.
            DialogResult = true;
        }
    }
}
