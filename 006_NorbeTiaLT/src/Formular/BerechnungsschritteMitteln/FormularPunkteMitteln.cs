using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Controls;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.XF.Controls;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular.BerechnungsschritteMitteln
{
    /// <summary>
    /// Averaging page that Projektmanager opens when several measurements share one point number:
    /// lists the steps (tick = take into the mean), shows the mean, the largest spread and the
    /// offsets to the old position. "Punkt speichern" sets Speichern and leaves; the caller saves on
    /// Disappearing.
    /// </summary>
    public class FormularPunkteMitteln : GsMobileLitePage
    {
        public static FormularPunkteMitteln Current { get; private set; }

        public BerechnungsschrittMittelung _Mittelung { get; }

        public bool Speichern { get; private set; }

        public FormularPunkteMitteln(List<Berechnungsschritt> lstSchritte, Lage altLage, Hoehe altHoehe)
        {
            Current = this;
            Title = "Punkt mitteln";
            _Mittelung = new BerechnungsschrittMittelung(lstSchritte, altLage, altHoehe);
            BindingContext = _Mittelung;

            var lst = new ListView { ItemTemplate = new DataTemplate(typeof(ctrlMittelungsSchrittAuswahl)), HasUnevenRows = true, BackgroundColor = Farben.ControlHintergrundfarbe };

            var grid = new Grid { Margin = new Thickness(Größen.Spacing), ColumnSpacing = Größen.Spacing };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            int zeile = 0;
            void Zeile(string text, string pfad, string format = null)
            {
                grid.Children.Add(new GsLabel { Text = text, TextColor = Farben.TextFarbeHell }, 0, zeile);
                var wert = new GsLabel { TextColor = Farben.TextFarbeHell, HorizontalTextAlignment = TextAlignment.End };
                wert.SetBinding(Label.TextProperty, pfad, stringFormat: format);
                grid.Children.Add(wert, 1, zeile++);
            }
            Zeile("Mittel Y", nameof(BerechnungsschrittMittelung.MittelY), "{0:N3}");
            Zeile("Mittel X", nameof(BerechnungsschrittMittelung.MittelX), "{0:N3}");
            Zeile("Mittel Z", nameof(BerechnungsschrittMittelung.MittelZ), "{0:N3}");
            Zeile("max. Abweichung", nameof(BerechnungsschrittMittelung.AbweichungsText));
            Zeile("dY (alt)", nameof(BerechnungsschrittMittelung.DY));
            Zeile("dX (alt)", nameof(BerechnungsschrittMittelung.DX));
            Zeile("dS (alt)", nameof(BerechnungsschrittMittelung.DS));
            Zeile("dZ (alt)", nameof(BerechnungsschrittMittelung.DZ));

            var btnSpeichern = new Button { Text = Texte.PunktPunktSpeichern, Margin = new Thickness(Größen.Spacing) };
            btnSpeichern.Clicked += async (s, e) =>
            {
                Speichern = true;
                await Navigation.PopAsync(false);
            };

            var stack = new StackLayout();
            stack.Children.Add(grid);
            stack.Children.Add(lst);
            stack.Children.Add(btnSpeichern);
            Content = stack;

            // The list is bound after Current is set: each cell's Position and heading look this
            // page up.
            lst.ItemsSource = _Mittelung.lstItems;
            _Mittelung.NeuMitteln();
        }
    }
}
