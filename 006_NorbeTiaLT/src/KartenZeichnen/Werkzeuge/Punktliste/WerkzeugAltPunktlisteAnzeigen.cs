/*
 * Tool entry that opens the map form's list of old database points for staking out. A single
 * instance is created on first access to Current and handed to the tool picker. Starting it queues
 * the list display and reports success at once.
 */
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Punktliste;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.Logging;
using Serilog;
using System.Threading.Tasks;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Punktliste
{
    /// <summary>
    /// Zeigt die Listenansicht mit den alte Datenbankpunkten an 
    /// </summary>
    class WerkzeugAltPunktlisteAnzeigen : IWerkzeugImButtonAnzeigen
    {
        static WerkzeugAltPunktlisteAnzeigen _current;
        private ILogger log = App.Log.ForContext<WerkzeugAltPunktlisteAnzeigen>();
        private WerkzeugAltPunktlisteAnzeigen()
        {

        }

        /// <summary>
        /// Created on first access and reused after that, so each call to GetWerkzeuge receives the
        /// same object.
        /// </summary>
        public static WerkzeugAltPunktlisteAnzeigen Current
        {
            get
            {
                if (_current == null)
                    _current = new WerkzeugAltPunktlisteAnzeigen();

                return _current;
            }
        }
        public bool DebugTool => true;

        public string Bezeichnung => "Liste Altpunkte / Absteckung";

        /// <summary>
        /// Returns true without waiting for the list to appear. The display call is queued through
        /// JoinableTaskFactory, and that task is discarded, so any failure there is not reported
        /// through this result.
        /// </summary>
        public async Task<bool> StartAsync()
        {
            log.TraceStart();

            _ = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
             {

                 FormularKarte.Current.AltPunktlisteAnzeigen();

             });
   
            return true;
        }
    }
}
