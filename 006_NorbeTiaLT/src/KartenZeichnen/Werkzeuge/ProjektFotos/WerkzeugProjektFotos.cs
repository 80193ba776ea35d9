using NorbeTia.Datenbank;
using NorbeTia.Formeln;
using NorbeTiaLT.Formular.Foto;
using IXRITRA.Skia;
using System;
using System.Threading.Tasks;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.ProjektFotos
{
    /// <summary>
    /// Über diese Option wird die Fotogalerie (mit den Projektbildern) angezeigt. Es wird dabei eine neue Seite angelegt, 
    /// in dem die Bilder angezeigt werden.
    /// </summary>
    public class WerkzeugProjektFotos : IWerkzeugImButtonAnzeigen
    {
        static WerkzeugProjektFotos _current = null;
        private WerkzeugProjektFotos()
        {
        }
        public static WerkzeugProjektFotos Current
        {
            get
            {
                if (_current == null)
                    _current = new WerkzeugProjektFotos();
                return _current;
            }
        }
        public string Bezeichnung => "Projekt-Fotos";
        public async Task<bool> StartAsync()
        {
            var frm = new FormularGalerie();
            // The gallery page is pushed without animation, and a new one is created on each
            // start.
            await StartShell.Instanz.Navigation.PushAsync(frm, false);
            return true;
        }
    }
}
