/*
 * Shows the photos stored for one calculation step, or for the whole project when no step is
 * given, as swipeable black pages with pinch zoom, newest first. Each time the page appears it
 * rebuilds all pages from the active project's blob store. If that first load finds no photos, it
 * opens the camera straight away. Each page keeps its Blob as BindingContext, which the share and
 * delete toolbar actions read back. After every load and page change, the title shows the position
 * and the count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using static IXRITRA.Logging.SerilogExtension;
using Microsoft.VisualStudio.Threading;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Konstanten = NorbeTiaLT.Klassen.Konstanten;
using Texte = NorbeTiaLT.Klassen.Konstanten.Texte;

namespace NorbeTiaLT.Formular.Foto
{
    public class FormularGalerie : CarouselPage
    {
        /// <summary>
        /// Step whose photos are shown and under which new photos are stored; -1 stands for photos
        /// of the project rather than of a step.
        /// </summary>
        int _berechnungsschrittId;
        string _bezeichnung;
        private ILogger _log = Logger.ForContext<FormularGalerie>();
        private bool _firstAppearing = false;

        public FormularGalerie(NorbeTia.Datenbank.Projekt.Berechnungsschritt Schritt)
        {
            _log.TraceStart(".ctor");
            _berechnungsschrittId = Schritt.ID;
            _bezeichnung = Schritt.Werte.P1;
            Init();
        }

        public FormularGalerie()
        {
            _log.TraceStart(".ctor");
            _berechnungsschrittId = -1;
            _bezeichnung = "Projekt";
            Init();
        }

        /// <summary>
        /// Takes photos until the camera is cancelled, then rebuilds the pages without the
        /// empty-gallery shortcut, so cancelling with no photos does not reopen the camera.
        /// </summary>
        private async Task TakePictureAsync()
        {
            Kamera frmKamera = new Kamera(_berechnungsschrittId);
            await frmKamera.TakePictureAsync();
            await FotosLadenAsync(false);
        }

        private void Init()
        {
            _log.TraceStart("Init");
            // Placeholder title; CheckTitleAsync replaces it with the position text once photos
            // are loaded.
            Title = _bezeichnung + "-Galerie";

            this.ToolbarItems.Add(new ToolbarItem("aufnehmen", Icons.Kamera.Hell, async () =>
            {
                await TakePictureAsync();
            }));
            this.ToolbarItems.Add(new ToolbarItem("senden", Konstanten.Icons.Senden_Papierflieger.Hell, () =>
            {
                // The temp file is named after the gallery label, so each share overwrites the
                // previous file for that label.
                string TmpFotoPfad = Path.Combine(Pfade.TempPath, _bezeichnung + ".jpg");
                // Nothing to share when no page is shown, for example with an empty gallery.
                if (this.CurrentPage == null) return;
                Blob b = (Blob)this.CurrentPage.BindingContext;
                File.WriteAllBytes(TmpFotoPfad, b.Data);
                // The toolbar handler returns at once; the share sheet is awaited through the
                // shared JoinableTaskFactory.
                JoinableTask task = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                {
                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = _bezeichnung,
                        File = new ShareFile(TmpFotoPfad)
                    });
                });
            }));
            this.ToolbarItems.Add(new ToolbarItem("löschen", Icons.Papierkorb.Hell, () =>
            {
                JoinableTask task = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                {
                    if (this.CurrentPage == null) return;
                    if (await DisplayAlert("", "Foto unwiderruflich löschen?", NorbeTiaLT.Einstellungen.Konstanten.JA, NorbeTiaLT.Einstellungen.Konstanten.NEIN))
                    {
                        Blob foto = (Blob)this.CurrentPage.BindingContext;
                        if (foto != null)
                        {
                            // The blob is removed from storage first, then its page; when the last
                            // page is gone the gallery closes instead of showing nothing.
                            await Projektmanager.Instanz.AktivesProjekt.Blobs.DeleteAsync(foto);
                            this.Children.Remove(this.CurrentPage);
                            if (this.Children.Count == 0) await Shell.Current.Navigation.PopAsync();
                        }
                    }
                });
            }));

            // Appearing fires again whenever the user returns to this page, so the pages are
            // rebuilt from storage every time.
            this.Appearing += FrmGalerie_Appearing;
            this.CurrentPageChanged += FrmGalerie_CurrentPageChanged;
        }

        private async void FrmGalerie_CurrentPageChanged(object sender, EventArgs e)
        {
            await CheckTitleAsync();
        }

        private async void FrmGalerie_Appearing(object sender, EventArgs e)
        {
            await FotosLadenAsync(true);
        }

        private async Task FotosLadenAsync(bool FirstStart)
        {
            _log.TraceStart("FotosLadenAsync");
            // Existing pages are dropped first, so a reload never keeps pages of deleted photos or
            // adds duplicates.
            this.Children.Clear();
            List<Blob> listeFotos = await Projektmanager.Instanz.AktivesProjekt
                .Blobs.GetFotos(_berechnungsschrittId).OrderByDescending(x => x.Datum).ToListAsync();
            _log.Debug("Anzahl Fotos {0}", listeFotos.Count);
            if (FirstStart && listeFotos.Count == 0)
            {
                // TakePictureAsync loads the pages itself; loading them here too showed each photo twice.
                await TakePictureAsync();
                return;
            }
            foreach (Blob foto in listeFotos)
            {
                // https://docs.microsoft.com/de-de/xamarin/xamarin-forms/app-fundamentals/dependency-service/photos?tabs=vswin
                // https://www.syncfusion.com/blogs/post/xamarin-gallery-app-using-page-view.aspx
                ContentPage page = new ContentPage
                {
                    BackgroundColor = Color.Black,
                    BindingContext = foto
                };
                PinchToZoomContainer ctrl = new PinchToZoomContainer();
                // The factory opens a new MemoryStream over the blob bytes on every call, so the
                // image can be read again whenever it is needed.
                ctrl.Content = new Image
                {
                    Source = Xamarin.Forms.ImageSource.FromStream(() => new MemoryStream(foto.Data))
                };
                page.Content = ctrl;

                // The page is added on the main thread, because this loop runs after awaited
                // database calls.
                await MainThread.InvokeOnMainThreadAsync(() => { Children.Add(page); });
            }
            await CheckTitleAsync();
        }

        private async Task CheckTitleAsync()
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Example: the third of five pages gives "Foto - 3 / 5"; with no current page
                // IndexOf yields -1, so the position shows 0.
                Title = $"Foto - {this.Children.IndexOf(this.CurrentPage) + 1} / {this.Children.Count}";
            });
        }
    }
}
