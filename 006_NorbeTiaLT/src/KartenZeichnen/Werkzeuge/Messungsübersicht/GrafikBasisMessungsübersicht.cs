/*
 * Provides a map tool that switches the point display to the measurement overview and lets the
 * user pick a scaling factor for it. One lazily created instance exists. Its private constructor
 * adds it to the map's tool drawing list, and Dispose removes it again. The bottom grid holds a
 * button whose text is bound both ways to MessungsübersichtSkalierungsFaktor. A click opens an
 * action sheet, parses the chosen value, stores it and redraws the canvas. Setting Sichtbar shows
 * or hides both controls and sets PunktAnzeigeArt to Messungsübersicht or Standard.
 */
using System;
using IXRITRA.Skia;

using SkiaSharp;

using NorbeTiaLT.KartenZeichnen.Objekte;
using NorbeTiaLT.Controls;
using Xamarin.Forms;


using jnsFarben = NorbeTiaLT.Klassen.Konstanten.Farben;
using jnsGröße = NorbeTiaLT.Klassen.Konstanten.Größen;
using System.Threading.Tasks;
using dxe = DevExpress.XamarinForms.Editors;
using IXRITRA.XF;
using NorbeTiaLT.Klassen.Converter;
using static NorbeTiaLT.Klassen.Konstanten;
using NorbeTiaLT.Klassen;
using Serilog;
using IXRITRA.Logging;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Messungsübersicht
{
    /// <summary>
    /// Über diese Option wird die Ansicht der Messungsübersicht aktiviert. 
    /// </summary>
    public class GrafikBasisMessungsübersicht : GrafikBasis,IDisposable, IAktivKartenWerkzeug, IWerkzeugImButtonAnzeigen
    {
        static GrafikBasisMessungsübersicht _current;
        private readonly GsMobileButton btnSkalierunsfaktor;
        
        public static GrafikBasisMessungsübersicht Current
        {
            get
            {
                // The private constructor makes this getter the only way to create an instance,
                // and creating it also registers the instance in WerkzeugZeichnungen.
                if (_current == null)
                    _current = new GrafikBasisMessungsübersicht();
                return _current;
            }
        }
        public string Bezeichnung => "Messungsübersicht";
        /// <summary>
        /// Forwards to the bottom grid, so a context set here reaches the label and the button,
        /// except where the button's own BindingContext is set.
        /// </summary>
        public object BindingContext { get => BottomControl.BindingContext; set => BottomControl.BindingContext = value; }

        public View TopControl { get; set; }
        Serilog.ILogger _log = App.Log.ForContext<GrafikBasisMessungsübersicht>();

        /// <summary>
        /// The constructor casts this to Grid several times, so the initializer must create a Grid
        /// before the constructor body runs.
        /// </summary>
        public new View BottomControl { get; set; } = new Grid();

        private bool _Sichtbar = false;
        private GrafikBasisMessungsübersicht()
        {
            Projektmanager.Instanz.GrafikAnzeige.WerkzeugZeichnungen.Add(this);

            var grd = new Grid()
            {
                Margin = new Thickness(10, 5, 10, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition()
                },
                RowDefinitions =
                {
                    new RowDefinition()

                }
            };
            // The top grid has two columns but no children; Sichtbar only toggles its visibility.
            TopControl = grd;


            #region Ansicht unten
            //unten in der Karte wird der Skalierungsfaktor eingestellt
            ((Grid)BottomControl).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            ((Grid)BottomControl).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            ((Grid)BottomControl).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            ((Grid)BottomControl).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            ((Grid)BottomControl).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            ((Grid)BottomControl).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            // The text "1" is only a start value; the binding set below replaces it with the
            // converted factor.
            btnSkalierunsfaktor = new GsMobileButton()
            {
                HeightRequest = jnsGröße.KleinerButton,
                Padding = 0,
                Text = 1.ToString(),
                TextColor = jnsFarben.TextFarbeHell
            };
            // Binds to the display options rather than the tool's own BindingContext. Through
            // this, a factor written in the click handler also refreshes the button text.
            btnSkalierunsfaktor.BindingContext = Projektmanager.Instanz.GrafikAnzeige.PunktAnzeigeOptionen;
            btnSkalierunsfaktor.SetBinding(dxe.SimpleButton.TextProperty,
                                  new Binding("MessungsübersichtSkalierungsFaktor", BindingMode.TwoWay,
                                  new TextTextKonverterKartenMessung(), "" ));
            btnSkalierunsfaktor.Clicked += BtnSkalierunsfaktor_Clicked;
            ((Grid)BottomControl).Children.Add(new GsMobileLiteLabel("Skalierungsfaktor"), 0, 0);
            ((Grid)BottomControl).Children.Add(btnSkalierunsfaktor, 1, 0);
            Xamarin.Forms.Grid.SetColumnSpan(btnSkalierunsfaktor, 2);
            BottomControl.Margin=new Thickness(10,5,10,0);
            #endregion

            // _Sichtbar is already false here, so this hides both grids and sets the display mode
            // to Standard. It skips the title change and the redraw.
            Sichtbar= false;
        }

        /// <summary>
        /// Anzeige des Skalierungsfaktors, hier kann der Skalierungsfaktor eingestellt werden
        /// </summary>
        private async void BtnSkalierunsfaktor_Clicked(object sender, System.EventArgs e)
        {
            // The entries use decimal commas; with a comma-decimal culture, "2,5" parses to 2.5f
            // and "2" to 2f.
            var sk = new[] {"0,5","1,0","1,5","2","2,5" };
            var Abbrechen = "Abbruch";
            var erg = await GsActionSheet.DisplayActionSheetAsync(FormularKarte.Current,
                    "Skalierungsfaktor", Abbrechen, null, sk);
            // Cancel or an empty result leaves the stored factor unchanged.
            if (!string.IsNullOrWhiteSpace(erg)
                && erg != Abbrechen)
            {
                float f = 0;
                if (float.TryParse(erg, out f))
                {
                    Projektmanager.Instanz.GrafikAnzeige.PunktAnzeigeOptionen.MessungsübersichtSkalierungsFaktor= f;
                    // Forces a repaint so the map is redrawn at once with the new factor.
                    GsTouchCanvasView.Current.InvalidateSurface();
                }
            }
        }

        public async Task<bool> StartAsync()
        {
            // Only asks the map form to show this tool type, and always reports success.
            FormularKarte.Current.WerkzeugZeigen(this.GetType());
            return await Task.FromResult(true);
        }

        public bool Sichtbar
        {
            get
            {
                return _Sichtbar;
            }
            set
            {
                // The order is: visibility of both grids first, then the display mode, then the
                // title and a redraw only on a change from hidden to shown. Setting true twice
                // renames and redraws once; setting false only switches to Standard without
                // redrawing here.
                _log.TraceStart();
                ((VisualElement)BottomControl).IsVisible = ((VisualElement)TopControl).IsVisible = value;
                if (value)
                {
                    Projektmanager.Instanz.GrafikAnzeige.
                     PunktAnzeigeOptionen.PunktAnzeigeArt = PunktAnzeigeOptionen.ePunktAnzeigeArt.Messungsübersicht;
                }
                else
                {
                    Projektmanager.Instanz.GrafikAnzeige.
                                 PunktAnzeigeOptionen.PunktAnzeigeArt = PunktAnzeigeOptionen.ePunktAnzeigeArt.Standard;
                }

                if (value && value != _Sichtbar)
                {
                    FormularKarte.Current.Title=Bezeichnung;
                    GsTouchCanvasView.Current.InvalidateSurface();
                }
                _Sichtbar = value;
            }
        }

       
        /// <summary>
        /// Draws nothing on the canvas, even though the instance sits in the drawing list.
        /// </summary>
        public override void Zeichnen(SKCanvas Zeichenfläche)
        {
          
        }    
        public void Dispose()
        {
            // Undoes the registration made in the constructor.
            Projektmanager.Instanz.GrafikAnzeige.WerkzeugZeichnungen.Remove(this);
        }
    }
}
