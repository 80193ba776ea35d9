/*
 * Takes photos with the shared camera helper at medium resolution and JPEG quality. Each photo is
 * stored as a Foto blob in the active project, tied to a calculation step or, with -1, to the
 * project itself. The three constructors differ only in how the step id is supplied.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Klassen;
using static IXRITRA.Logging.SerilogExtension;
using Serilog;
using Xamarin.Essentials;
using IXRITRA.XF.Funktionen;
using static IXRITRA.XF.Funktionen.Kamera;

namespace NorbeTiaLT.Formular.Foto
{
    public class Kamera
    {
        int _berechnungsschrittId;
        private ILogger _log = Logger.ForContext<Kamera>();

        public Kamera(Berechnungsschritt Schritt)
        {
            _log.TraceStart(".ctor");
            _log.Debug("Projektfotos:", false);
            _log.Debug("BerechnungsschrittFotos:", true);
            _log.Debug("BerechnungsschrittId:", Schritt.ID);
            _berechnungsschrittId = Schritt.ID;
        }

        public Kamera(int BerechnungsschrittId)
        {
            _log.TraceStart(".ctor");
            _log.Debug("Projektfotos:", false);
            _log.Debug("BerechnungsschrittFotos:", true);
            _log.Debug("BerechnungsschrittId:", BerechnungsschrittId);
            _berechnungsschrittId = BerechnungsschrittId;
        }

        public Kamera()
        {
            _log.TraceStart(".ctor");
            _log.Debug("Projektfotos:", true);
            _log.Debug("BerechnungsschrittFotos:", false);
            _berechnungsschrittId = -1;
        }

        public async Task TakePictureAsync()
        {
            _log.TraceStart("TakePictureAsync");
            var file = await FotoAufnehmenAsync(eAuflösung.mittel, eJpgQualität.mittel);
            // A null result ends the sequence, for example when the user cancels the camera.
            if (file == null) return;
            byte[] originalImageData = File.ReadAllBytes(file.FullPath);
            _log.Debug("File-Length: {0}", originalImageData.Length);
            File.Delete(file.FullPath); // Es soll keine (unnützen) zusätzlichen Foto-Dateien am Gerät geben
            // The Datum set here is what the gallery sorts by, newest first.
            Blob b = new Blob
            {
                BerechnungsschrittID = _berechnungsschrittId,
                Data = originalImageData,
                Datum = DateTime.Now,
                TYP = Blob.eType.Foto
            };
            await Projektmanager.Instanz.AktivesProjekt.Blobs.InsertAsync(b);
            // Calling itself again opens the camera for the next photo, so photos are taken one
            // after another until the camera returns null.
            await TakePictureAsync();
        }
    }
}
