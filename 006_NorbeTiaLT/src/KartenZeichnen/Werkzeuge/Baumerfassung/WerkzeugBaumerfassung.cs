/*
 * Runs a tool, held as a lazily created singleton, that shows the tree capture dialog and switches
 * the map to the next-measurement-step tool once that dialog has closed.
 */
using System;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.PunktMessen;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Baumerfassung
{
    public class WerkzeugBaumerfassung : IWerkzeugImButtonAnzeigen
    {
        static private WerkzeugBaumerfassung _current;
        private WerkzeugBaumerfassung()
        {

        }
        static public WerkzeugBaumerfassung Current { get { if (_current == null) _current = new WerkzeugBaumerfassung(); return _current; } }

        public string Bezeichnung => "Bogenschnitt zur Baumerfassung";

        public async System.Threading.Tasks.Task<bool> StartAsync()
        {
            var frm = new FormularBaumerfassung();
            // The switch waits for the dialog to close, and the method always returns true.
            await frm.ShowDialogAsync();
            FormularKarte.Current.WerkzeugZeigen(typeof(KartenWerkzeugNächsterBerechnungsschrittMessung));
            return true;
        }
    }

}
