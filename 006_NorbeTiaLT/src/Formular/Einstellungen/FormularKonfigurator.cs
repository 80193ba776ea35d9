/*
 * Runs a settings exchange page. The app's settings database is uploaded under a scanned QR code.
 * The page then waits until the uploaded item no longer exists, and polls until an item exists
 * there again, which it downloads into the settings and deletes. One static instance in Current
 * survives closing, so a later launch can continue it. Each phase (Startup, WaitForDownload,
 * Offline, Download) sets _status and the status image and text, and Startup and WaitForDownload
 * also set what the single action button runs. Background work runs in _idleLoop under a token
 * from _idleBreakSource, and each phase awaits the previous loop before starting its own, so the
 * phases hand over to each other from inside their loops.
 */
using IXRITRA.XF.Controls;
using IXRITRA.XF.Funktionen;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using NorbeTiaLT.Klassen;
using ZXing;
using IXRITRA.XF.Klassen.QrCode;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.Funktionen.QrCodeAustausch;
using System.IO;
using NorbeTiaLT.Einstellungen;
using System.Threading;
using NorbeTiaLT.Controls;

namespace NorbeTiaLT.Formular.Einstellungen
{
    public class FormularKonfigurator : GsMobileLitePage
    {
        /// <summary>
        /// The one running session, shared across calls to LaunchAsync; it is set to null only
        /// after a dialog ends with a true result.
        /// </summary>
        static FormularKonfigurator Current;

        Image imgStatus;
        GsMobileLiteLabel statusButton;
        GsMobileButton aktionsButton;

        CancellationTokenSource _idleBreakSource;
        CancellationToken _idleBreak;
        Task _idleLoop;

        /// <summary>
        /// The action run by aktionsButton; Startup sets it to scanning and uploading,
        /// WaitForDownloadAsync to closing the page.
        /// </summary>
        Action _aktionButton;
        /// <summary>
        /// QR code text passed in by LaunchAsync; when set, the scan is skipped and this text is
        /// used instead.
        /// </summary>
        string _externalQrCodeText = null;
        /// <summary>
        /// Decides what the action button does while waiting: Zurück only closes the page, Beenden
        /// closes it with DialogResult true. It becomes Beenden only after a download.
        /// </summary>
        AbbruchStatus _abbruchStatus;
        /// <summary>
        /// Created on each successful scan, so it stays null until the first upload; the polling
        /// loops all call it without a null check.
        /// </summary>
        private QrCodeAustausch<byte[]> _qrCodeWebExchange = null;
        StatusOption _status;

        enum AbbruchStatus
        {
            Zurück, Beenden
        }

        enum StatusOption
        {
            Startup, WaitForDownload, Offline, Download
        }

        /// <summary>
        /// The constructor is private, so instances come only from LaunchAsync, which keeps at most
        /// one in Current.
        /// </summary>
        private FormularKonfigurator()
        {
            BuildView();
            Startup();
        }

        /// <summary>
        /// Without a network connection it only shows an alert and returns, leaving any existing
        /// session untouched.
        /// </summary>
        public static async Task LaunchAsync(Page Parent, string QrCodeText = null, bool AllwaysNew = false)
        {
            if (!Netzwerk.IsNetworkConnectionAvailable)
            {
                await Parent.DisplayAlert(
                    Klassen.Konstanten.Texte.VerbindungKeinInternetTitel,
                    Klassen.Konstanten.Texte.VerbindungKeinInternetText,
                    Klassen.Konstanten.Texte.AllgemeinOK);
                return;
            }
            if (Current == null) Current = new FormularKonfigurator();
            else
            {
                // AllwaysNew skips the question; otherwise the dialog's accept button starts a new
                // session and the cancel button continues the old one. A session closed before any
                // upload has no loop to wait for and continues with its scan.
                bool kk = AllwaysNew || await Parent.DisplayAlert(
                    Klassen.Konstanten.Texte.KonfiguratorSitzngGefundenTitel,
                    Klassen.Konstanten.Texte.KonfiguratorSitzngGefundenNachricht,
                    Klassen.Konstanten.Texte.AllgemeinNeu,
                    Klassen.Konstanten.Texte.AllgemeinFortsetzen);
                if (kk)
                {
                    // The old session is stopped and told to exit through the exchange before it
                    // is replaced.
                    Current.AbortAsync();
                    Current = new FormularKonfigurator();
                }
                else if (Current._idleLoop != null)
                {
                    // A kept session whose upload already went through gets its waiting loop
                    // restarted, since closing the page cancelled it.
                    Current.WaitForDownloadAsync();
                }
            }


            // Set on every launch, so a launch without QrCodeText clears text from an earlier
            // launch and the next scan uses the camera.
            Current._externalQrCodeText = QrCodeText;

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // DialogResult is set to true in this class only by the Beenden action, so only a
                // finished download ends and discards the session here. Any other close just stops
                // the loop and keeps Current for the next launch.
                if (await Current.ShowDialogAsync())
                {
                    await Current.AbortAsync();
                    Current = null;
                }
                else await Current.AbortIdleAsync();
            });
        }

        private void BuildView()
        {
            Title = NorbeTiaLT.Einstellungen.Konstanten.KonfiguratorBezeichnung;

            var sl = new StackLayout();

            var header = new Image
            {
                Source = Klassen.Konstanten.Icons.HeaderProfilsammlung,
                IsVisible = Funktionen.HeaderGrafikVerwenden()
            };
            sl.Children.Add(header);

            imgStatus = new Image
            {
                Source = Klassen.Konstanten.Icons.Bearbeiten.Hell,
                HeightRequest = 150,
                WidthRequest = 150,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            sl.Children.Add(imgStatus);

            statusButton = new GsMobileLiteLabel("STATUS!", NamedSize.Medium)
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = Klassen.Konstanten.Größen.MarginLinksRechtsUnten,
                HorizontalTextAlignment = TextAlignment.Center
            };
            sl.Children.Add(statusButton);

            aktionsButton = new GsMobileButton()
            {
                Margin = Klassen.Konstanten.Größen.MarginLinksRechtsUnten,
                HeightRequest = Klassen.Konstanten.Größen.GroßerButton,
                VerticalOptions = LayoutOptions.End,
                Text = Klassen.Konstanten.Texte.AllgemeinAbbruch
            };
            aktionsButton.Clicked += Aktion_Clicked;

            sl.Children.Add(aktionsButton);

            Content = sl;
        }

        /// <summary>
        /// All button presses go through _aktionButton, so the phase methods change the button's
        /// behaviour by swapping that delegate.
        /// </summary>
        private void Aktion_Clicked(object sender, EventArgs e)
        {
            _aktionButton?.Invoke();
        }

        /// <summary>
        /// Animates the waiting text once a second, in four 250 ms steps, for as long as the
        /// uploaded item still exists.
        /// </summary>
        private async Task IdleLoopAsync()
        {
            try
            {
                while (
                    (await _qrCodeWebExchange.ExistsAsync()) &&
                    !_idleBreak.IsCancellationRequested
                    )
                {
                    await Task.Delay(250);
                    await MainThread.InvokeOnMainThreadAsync(() => statusButton.Text = Klassen.Konstanten.Texte.KonfiguratorWarteAuf);
                    await Task.Delay(250);
                    await MainThread.InvokeOnMainThreadAsync(() => statusButton.Text = Klassen.Konstanten.Texte.KonfiguratorWarteAuf + " .");
                    await Task.Delay(250);
                    await MainThread.InvokeOnMainThreadAsync(() => statusButton.Text = Klassen.Konstanten.Texte.KonfiguratorWarteAuf + " ..");
                    await Task.Delay(250);
                    await MainThread.InvokeOnMainThreadAsync(() => statusButton.Text = Klassen.Konstanten.Texte.KonfiguratorWarteAuf + " ...");
                }
                // The item is gone and the loop was not cancelled, so the page moves on to waiting
                // for a reply.
                if (!_idleBreak.IsCancellationRequested) WaitForDownloadAsync();
            }
            catch (Exception)
            {
                /// normal wenn await _qrCodeWebExchange eine exception wirft, weil der Download fertig ist und die SAS Uri ungültig wird.
            }
        }

        /// <summary>
        /// Puts the page into its first phase. OnAppearing runs the action set here as soon as the
        /// page shows, and the button runs it again later for a rescan.
        /// </summary>
        private void Startup()
        {
            _status = StatusOption.Startup;
            imgStatus.Source = Klassen.Konstanten.Icons.Upload.Hell;
            statusButton.Text = Klassen.Konstanten.Texte.KonfiguratorStatusQRScan;
            aktionsButton.Text = "QR-Code Scannen";
            _aktionButton = () =>
              {
                  Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
                  {
                      Result erg = null;
                      // The camera scanner is opened only when no text came in from LaunchAsync; a
                      // cancelled scan leaves erg null and nothing happens.
                      if (_externalQrCodeText == null) erg = await QrCodeScanner.Scan(Klassen.Konstanten.Texte.KonfiguratorQRScaner);

                      if (erg != null || _externalQrCodeText != null)
                      {
                          // External text wins over a scan result.
                          var qrCodetext = _externalQrCodeText == null ? erg.Text : _externalQrCodeText;
                          if (!string.IsNullOrWhiteSpace(qrCodetext))
                          {
                              // A rescan stops the previous waiting loop before the exchange
                              // object is replaced.
                              await AbortIdleAsync();
                              _qrCodeWebExchange = new QrCodeAustausch<byte[]>("GMLTO", qrCodetext);
                              eSaveUploadResult result;
                              using (frmProgress frmp = new frmProgress())
                              {
                                  frmp.Titel = Klassen.Konstanten.Texte.AllgemeinBitteWartenDatenWerdenÜbertragen;
                                  // The whole settings database file is read into memory and
                                  // uploaded in one piece.
                                  var file = File.ReadAllBytes(Programmeinstellungen.CnKonfig.DatabasePath);
                                  result = await _qrCodeWebExchange.SaveUploadAsync(file);
                              }

                              try
                              {

                                  // Only these two results stop the flow; every other result
                                  // counts as success and goes on to the waiting loop.
                                  switch (result)
                                  {
                                      case eSaveUploadResult.FailedUnknown:
                                          await DisplayAlert(string.Empty, Klassen.Konstanten.Texte.KonfiguratorUploadFehler, Klassen.Konstanten.Texte.AllgemeinOK);
                                          return;
                                      case eSaveUploadResult.Reference_QrCode_Not_Valid:
                                          await DisplayAlert(string.Empty, Klassen.Konstanten.Texte.FalscherQrCode, Klassen.Konstanten.Texte.AllgemeinOK);
                                          return;
                                  }
                              }
                              catch (Exception)
                              {
                                  await DisplayAlert(string.Empty, Klassen.Konstanten.Texte.KonfiguratorUploadFehler, Klassen.Konstanten.Texte.AllgemeinOK);
                                  return;
                              }

                              // The upload went through, so the waiting phase starts with Zurück,
                              // which closes the page without ending the session.
                              _abbruchStatus = AbbruchStatus.Zurück;
                              _idleBreakSource = new CancellationTokenSource();
                              _idleBreak = _idleBreakSource.Token;
                              // The loop is created but not started, so the button text is set
                              // before polling begins.
                              _idleLoop = new Task(() => Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () => await IdleLoopAsync()), _idleBreak);

                              await MainThread.InvokeOnMainThreadAsync(() =>
                              {
                                  this.aktionsButton.Text = Klassen.Konstanten.Texte.KonfiguratorButtonErneutScannen;
                              });

                              _idleLoop.Start();
                          }
                      }
                  });
              };
        }

        /// <summary>
        /// Waits for an item to show up at the exchange again. It is reached from IdleLoopAsync,
        /// from OfflineAsync after reconnecting, from DownloadAsync after a download and from
        /// LaunchAsync when continuing a session.
        /// </summary>
        private async Task WaitForDownloadAsync()
        {
            _status = StatusOption.WaitForDownload;
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                imgStatus.Source = Klassen.Konstanten.Icons.KonfigBearbeiten.Hell;
                statusButton.Text = Klassen.Konstanten.Texte.KonfiguratorStatusWarten;
                switch (_abbruchStatus)
                {
                    case AbbruchStatus.Zurück:
                        this.aktionsButton.Text = Klassen.Konstanten.Texte.AllgemeinZurück;
                        break;
                    case AbbruchStatus.Beenden:
                        this.aktionsButton.Text = Klassen.Konstanten.Texte.AllgemeinBeenden;
                        break;
                }
            });

            // The previous loop has to finish before _idleBreakSource and _idleLoop are replaced.
            await _idleLoop;

            _idleBreakSource = new CancellationTokenSource();
            _idleBreak = _idleBreakSource.Token;
            _idleLoop = new Task(() => Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                // Polls once a second while the server answers, no item exists and no cancel was
                // requested.
                while ((await _qrCodeWebExchange.PingAsync()) && !(await _qrCodeWebExchange.ExistsAsync()) && !_idleBreak.IsCancellationRequested)
                {
                    await Task.Delay(1000);
                }
                // A failed ping moves to Offline; otherwise, if not cancelled, the file is there
                // and gets downloaded. A cancelled loop starts neither.
                if (!_idleBreak.IsCancellationRequested && !await _qrCodeWebExchange.PingAsync()) await OfflineAsync();
                else
                {
                    // A cancel during the final ping skips the download.
                    if (_idleBreak.IsCancellationRequested) return;
                    await DownloadAsync();
                }
            }), _idleBreak);

            // Only Beenden sets a result, so LaunchAsync discards the session only after a
            // download.
            _aktionButton = () =>
            {
                switch (_abbruchStatus)
                {
                    case AbbruchStatus.Zurück:
                        Close();
                        break;
                    case AbbruchStatus.Beenden:
                        this.DialogResult = true;
                        Close();
                        break;
                }
            };
            _idleLoop.Start();
        }

        /// <summary>
        /// Entered when a ping fails while waiting, and sets up a loop that leads back to waiting
        /// once the server answers again.
        /// </summary>
        private async Task OfflineAsync()
        {
            _status = StatusOption.Offline;
            // Awaits the waiting loop that called this method before replacing it.
            await _idleLoop;

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                imgStatus.Source = Klassen.Konstanten.Icons.Offline.Hell;
                statusButton.Text = Klassen.Konstanten.Texte.KonfiguratorStatusOffline;
            });

            _idleBreakSource = new CancellationTokenSource();
            _idleBreak = _idleBreakSource.Token;
            _idleLoop = new Task(() => Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                while (!Netzwerk.IsNetworkConnectionAvailable && !_idleBreak.IsCancellationRequested) await Task.Delay(1000);

                using (frmProgress frmp = new frmProgress())
                {
                    frmp.Titel = Klassen.Konstanten.Texte.KonfiguratorVerbinde;
                    bool keepTrying = true;
                    // Pings once a second until one succeeds; a ping that throws is retried after
                    // 5 seconds. A cancel ends the loop without success.
                    while (keepTrying)
                    {
                        if (!_idleBreak.IsCancellationRequested)
                        {
                            try
                            {
                                keepTrying = !(await _qrCodeWebExchange.PingAsync());
                                await Task.Delay(1000);
                            }
                            catch (Exception)
                            {
                                keepTrying = true;
                                await Task.Delay(5000);
                            }
                        }
                        else keepTrying = false;
                    }
                }
                // The server answers again, so polling for the reply starts over.
                if (!_idleBreak.IsCancellationRequested) WaitForDownloadAsync();
            }), _idleBreak);
            _idleLoop.Start();
        }

        /// <summary>
        /// Downloads the item that appeared at the exchange, then returns to waiting with the
        /// button switched to Beenden.
        /// </summary>
        private async Task DownloadAsync()
        {
            _status = StatusOption.Download;
            await _idleLoop;

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                imgStatus.Source = Klassen.Konstanten.Icons.Download.Hell;
                statusButton.Text = Klassen.Konstanten.Texte.KonfiguratorButtonSpeichern;
            });

            // With no source left, a later AbortIdleAsync cannot cancel anything here; the next
            // WaitForDownloadAsync creates a new one.
            _idleBreakSource = null;

            if (_qrCodeWebExchange != null)
            {
                using (var frmp = new frmProgress())
                {
                    frmp.Titel = Klassen.Konstanten.Texte.KonfiguratorSpeichern;
                    // The item is checked again, since it can be gone by the time this phase
                    // starts.
                    if (await _qrCodeWebExchange.ExistsAsync())
                    {
                        byte[] erg;
                        try
                        {
                            erg = await _qrCodeWebExchange.DownloadAsync();
                        }
                        catch (Exception)
                        {
                            throw;
                        }

                        // The remote item is deleted after downloading; otherwise the next waiting
                        // loop would find it again and download it a second time.
                        await _qrCodeWebExchange.DeleteAsync();
                        // A null download is deleted but not applied to the settings.
                        if (erg != null)
                        {
                            await Projektmanager.Instanz.Einstellung.UpdateNorbeTiaLiteEinstellungsDatenbankAsync(erg);
                        }
                    }
                }
            }
            // From now on the action button ends the dialog with a true result, which makes
            // LaunchAsync end the session.
            _abbruchStatus = AbbruchStatus.Beenden;
            WaitForDownloadAsync();
        }

        /// <summary>
        /// Cancels the current loop, if there is one, and waits for it. The loops check the token
        /// only between steps, so a delay or request already running finishes first.
        /// </summary>
        private async Task AbortIdleAsync()
        {
            if (_idleBreakSource != null) _idleBreakSource.Cancel();
            if (_idleLoop != null) await _idleLoop;
        }

        /// <summary>
        /// After stopping the loop it uploads the exit code to the exchange. Any failure is
        /// swallowed, including when no scan ever created an exchange.
        /// </summary>
        private async Task AbortAsync()
        {
            await AbortIdleAsync();
            try
            {
                await _qrCodeWebExchange.UploadAsync(NorbeTiaLT.Einstellungen.Konstanten.KonfiguratorExitCode);
            }
            catch (Exception)
            {
            }
        }



        protected override void OnAppearing()
        {
            // Opens the scanner automatically each time the page appears while no upload has
            // happened yet.
            if (_status == StatusOption.Startup) _aktionButton?.Invoke();
            base.OnAppearing();
        }
    }
}
