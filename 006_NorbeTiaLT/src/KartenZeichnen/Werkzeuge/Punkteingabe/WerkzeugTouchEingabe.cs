/*
 * Handles a single map tap as point input. StartAsync subscribes to the canvas KarteGeklickt
 * event. The first tap unsubscribes the handler, converts the canvas point to an ETRS coordinate
 * and writes its X and Y into the map form's next calculation step. It then stores the step,
 * creates the next one and redraws. Another tap is handled only after StartAsync runs again.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using dxe = DevExpress.XamarinForms.Editors;
using dxlis = DevExpress.XamarinForms.CollectionView;

using NorbeTiaLT.Controls;
using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.KartenZeichnen.Objekte;
using NorbeTia.Datenbank;
using NorbeTia.Datenbank.Projekt;
using SkiaSharp;
using Serilog;

using Jnw = NorbeTiaLT.Klassen.Konstanten.Farben;
using Jns = NorbeTiaLT.Klassen.Konstanten.Größen;
using jnsArt = NorbeTiaLT.Klassen.Konstanten.Icons;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.HilfsKlassen;
using NorbeTiaLT.Mathe;
using IXRITRA.Logging;
using NorbeTia.Formeln;
using IXRITRA.Skia;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Punkteingabe
{
    /// <summary>
    /// Über die Option wird die Punkteingabe per Touch-Anzeige aktiviert.
    /// Mit dem Tippen auf der Karte werden die Koordinaten des nächsten Berechnungsschritts gesetzt.
    /// </summary>
    internal class WerkzeugTouchEingabe : IWerkzeugImButtonAnzeigen
    {
        static WerkzeugTouchEingabe _current = null;
        Serilog.ILogger log = App.Log.ForContext<WerkzeugTouchEingabe>();
        private WerkzeugTouchEingabe()
        {

        }

        public static WerkzeugTouchEingabe Current
        {
            get
            {
                if (_current == null)
                    _current = new WerkzeugTouchEingabe();
                return _current;
            }
        }
        public bool DebugTool => true;
        public string Bezeichnung => "Punkteingabe durch TOUCH";

        public async Task<bool> StartAsync()
        {
            GsTouchCanvasView.Current.KarteGeklickt += Current_GrafikKlick;

            return true;

        }



        private async void Current_GrafikKlick(object sender, SKPoint e)
        {
            log.TraceStart();
            log.Debug("Grafik-Position {@0}", e);
            // Unsubscribes before any awaits, so taps made while the step is being saved set no
            // coordinates.
            GsTouchCanvasView.Current.KarteGeklickt -= Current_GrafikKlick;

            var bs = FormularKarte.Current.NächsterBerechnungsschritt;

            var Koordinate = e.AlsETRSKoordinate();
            log.Debug("ETRS-Position {@0}", Koordinate);
            // Only X and Y are set; number, object type and Z stay as the step already has them.
            bs.Werte.X = Convert.ToDecimal(Koordinate.X);
            bs.Werte.Y = Convert.ToDecimal(Koordinate.Y);

            // The step is stored first; only then is the new next step created and the canvas
            // redrawn to show the point.
            await Projektmanager.Instanz.UpsertBerechnungsschrittAsync(bs);
            await FormularKarte.Current.NächsteBerechnungssschrittErstellenAsync();
            GsTouchCanvasView.Current.InvalidateSurface();

            log.TraceStop();
        }

    }
}
