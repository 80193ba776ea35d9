/*
 * Runs a page that repeats an antenna test until the same button is pressed again. Each cycle
 * disconnects RTK and waits for the fix to drop. It then reconnects and waits for a fix with KQ2D
 * no greater than 0.05, waits 30 seconds and takes two measurements. Each measurement is stored as
 * a calculation step under a suffixed point number, and the next cycle follows after five minutes.
 * The _running and _cts fields link the button clicks to the background loop, and log lines are
 * added to the top of a read-only text box. GnssSettingsScope swaps the global epoch count and
 * threshold for the duration of each measurement, and WerkzeugAntennenTest opens the page as a
 * lazily created singleton.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Treiber.Messverfahren;
using NorbeTia.Treiber.NMEA;
using static NorbeTia.Treiber.NMEA.GPSHandler;
using NorbeTiaLT.Controls;
using NorbeTiaLT.HilfsKlassen;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Absteckung;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Punkteingabe;
using NorbeTiaLT.Klassen;
using IXRITRA.Logging;
using SkiaSharp;
using DevExpress.XamarinForms.CollectionView;
using static NorbeTiaLT.Klassen.Konstanten;
using NorbeTiaLT.KartenZeichnen;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using NorbeTiaLT;


namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.AntennenTest
{
    internal class FormularAntennenTest : GsMobileLitePage
    {
        private Punktnummer Pnr;
        private ILogger log = App.Log.ForContext<FormularPunkteingabe>();

        private ControlPopupPunktnummerWählen ctrlPunktnummerWählen = new ControlPopupPunktnummerWählen(5, 5);

        private GsMobileButton btnStarten = new GsMobileButton()
        {
            Text = "Antennentest starten",
            HorizontalContentAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };

        private GsMobileLiteTextEditor txtAnzahlEpochen = new GsMobileLiteTextEditor()
        {
            Keyboard = Keyboard.Numeric
        };

        /// <summary>
        /// This box shows the newest line first, and logger limits the text it keeps.
        /// </summary>
        private GsMobileLiteTextEditor txtLog = new GsMobileLiteTextEditor()
        {
            Keyboard = Keyboard.Numeric,
            IsReadOnly = true
        };

        /// <summary>
        /// A click starts a run when this is false and cancels the current run when it is true.
        /// </summary>
        private bool _running = false;
        private CancellationTokenSource _cts = null;

        public FormularAntennenTest()
        {
            Title = "Antennentest";
            // The epoch count defaults to 10.
            txtAnzahlEpochen.Text = 10.ToString();
            txtAnzahlEpochen.Completed += TxtXWert_Completed;
            txtLog.IsReadOnly = true;

            // The constructor reads the map page's next calculation step, so that step must exist
            // when the page is created.
            Pnr = new Punktnummer(FormularKarte.Current.NächsterBerechnungsschritt.Werte.P1, FormularKarte.Current.NächsterBerechnungsschritt.Werte.OA);

            // The grid uses two columns in the ratio 4:6. The rows hold the PNR row, the epochs
            // row, a star-sized log row and the start button row.
            Grid ge = new Grid() { VerticalOptions = LayoutOptions.FillAndExpand };
            ge.Children.Add(ctrlPunktnummerWählen, 1, 0);
            ge.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
            ge.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(6, GridUnitType.Star) });
            ge.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            ge.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            ge.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });
            ge.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            ge.Children.Add(new GsMobileLiteLabel("PNR"), 0, 0);
            ge.Children.Add(new GsMobileLiteLabel("Epochen"), 0, 1);

            ge.Children.Add(txtAnzahlEpochen, 1, 1);
            ge.Children.Add(txtLog, 0, 2);

            txtLog.VerticalOptions = LayoutOptions.FillAndExpand;
            Grid.SetColumnSpan(txtLog, 2);

            ge.Children.Add(btnStarten, 0, 3);
            Grid.SetColumnSpan(btnStarten, 2);
            btnStarten.Clicked += BtnStarten_Clicked;

            ge.Margin = 10;
            Content = ge;
        }

        private async void BtnStarten_Clicked(object sender, EventArgs e)
        {
            log.TraceStart(nameof(BtnStarten_Clicked));
            int epochen = 0;
            // Parsing comes before the running check, so while the text is not a valid integer a
            // click neither starts nor stops a run.
            if (int.TryParse(txtAnzahlEpochen.Text, out epochen) == false)
            {
                logger("ungülter Wert für epochen");
                return;
            }

            if (_running)
            {
                _running = false;
                // Cancelling makes the next awaited delay that uses the token throw, which ends
                // the loop in the catch below.
                _cts?.Cancel();
                return;
            }

            // Each run gets its own token source, and _cts always points at the newest one.
            var cts = new CancellationTokenSource();
            _cts = cts;
            _running = true;

            // Fetched once per run. Every stored measurement gets a suffix on this number, and
            // each cycle continues the suffix count so the numbers stay distinct.
            string nächstePunktnummer = await Klassen.Projektmanager.Instanz.GetNächsteFreiePunktnummerAsync("");

            // The loop runs on the thread pool, and all UI output goes through logger. Awaiting
            // the task keeps this handler suspended until the run ends, so TraceStop is logged
            // only then.
            await Task.Run(async () =>
            {
                try
                {
                    int zyklus = 0;
                    while (true)
                    {
                        logger($"trenne RTK");
                        await App.Instance.GNSSAntenne.RTKTrennenAsync();

                        // The fix state is polled once a second, and the wait can be cancelled.
                        while (App.Instance.EpochenAbschluss.HasGPSFix == true)
                        {
                            logger($"warte auf GPS-Fix lost");
                            await Task.Delay(1000, cts.Token);
                        }

                        logger($"verbinde RTK");
                        await App.Instance.GNSSAntenne.RTKVerbindenAsync();

                        // The loop keeps waiting while there is no fix or while KQ2D is above
                        // 0.05. A fix with KQ2D of exactly 0.05 passes.
                        while ((App.Instance.EpochenAbschluss.HasGPSFix == false || App.Instance.EpochenAbschluss.Genauigkeiten.KQ2D > 0.05))
                        {
                            logger($"warte auf GPS-Fix && KQ2D < 0.05");
                            await Task.Delay(1000, cts.Token);
                        }

                        // After the fix condition is met, the loop waits another 30 seconds before
                        // measuring.
                        await Task.Delay(30 * 1000, cts.Token);
                        for (int i = 0; i < 2; i++)
                        {
                            logger($"Starte Messung");
                                Messergebnis Messergebnis;
                                // The entered epoch count and a threshold of 100 apply only to
                                // this call. The scope restores the previous settings even if the
                                // measurement throws.
                                using (new GnssSettingsScope(epochen, 100))
                                {
                                    Messergebnis = await Funktionen.GNSSMessungStartenAsync(this);
                                }

                            // A null result stores nothing, but the pause below still follows.
                            if (Messergebnis != null)
                            {
                                // The suffix counts measurements across cycles. With a base number
                                // of 500, cycle 0 gives 500.0 and 500.1, and cycle 1 gives 500.2
                                // and 500.3.
                                string tmpnächstePunktnummer = nächstePunktnummer + "." + (zyklus * 2 + i).ToString();
                                Berechnungsschritt Schritt = await Projektmanager.Instanz.GetNächsterBerechnungsschrittAsync(NorbeTia.Datenbank.Projekt.Typdefinitionen_BS.Messung, "","","", tmpnächstePunktnummer);

                                Schritt.Werte = await Klassen.Funktionen.FülleBerechnungsschrittAsync(Schritt.Werte, Messergebnis);
                                // P1 is set again after the values are filled from the
                                // measurement, so the suffixed number is the one stored.
                                Schritt.Werte.P1 = tmpnächstePunktnummer;
                                await Task.Delay(500);
                                await Projektmanager.Instanz.UpsertBerechnungsschrittAsync(Schritt);
                                logger($"Messung {tmpnächstePunktnummer} gespeichert.");
                            }
                            if (i < 1) logger($"warte 60 Sekunden für den nächsten Messpunkt");
                            // The 30-second pause follows both measurements, including the second.
                            await Task.Delay(30 * 1000, cts.Token); // 30 Sekunden Pause mit Möglichkeit zum Abbruch
                        }
                        
                        zyklus++;
                        logger($"warte 5 Minunten für den nächsten Messvorgang");
                        // Cycles are separated by a cancellable five-minute wait.
                        await Task.Delay(TimeSpan.FromMinutes(5), cts.Token); // 5 Minuten Pause mit Möglichkeit zum Abbruch
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation at any token-aware delay ends the run quietly.
                    logger("Messvorgang durch Benutzer abgebrochen.");
                }
                catch (Exception ex)
                {
                    // Any other exception also ends the loop, and only its message is logged.
                    logger($"Fehler: {ex.Message}");

                }
                finally
                {
                    // The flag is reset only if no newer run has replaced _cts, so a finishing old
                    // run cannot mark a newer run as stopped.
                    if (_cts == cts) _running = false;
                }
            }, cts.Token);

            log.TraceStop(nameof(BtnStarten_Clicked));
        }

        /// <summary>
        /// The method collects epochs from the OnEpochComplete event until the count reaches
        /// zielAnzahl, then completes with the list. With zielAnzahl 0 or less, the first epoch
        /// already completes it. Continuations run asynchronously, so awaiting code does not run on
        /// the thread raising the event. Cancelling the token cancels the task. The handler is
        /// removed in the finally block after success and after cancellation alike.
        /// </summary>
        private async Task<List<EpochenAbschluss>> ErfasseEpochenAsync(int zielAnzahl, CancellationToken token)
        {
            var tcs = new TaskCompletionSource<List<EpochenAbschluss>>(TaskCreationOptions.RunContinuationsAsynchronously);
            var gesammelteDaten = new List<EpochenAbschluss>();

            void handler(object s, GPSHandler.GPSEpocheCompletedEventArgs e)
            {
                gesammelteDaten.Add(e.Value);

                if (gesammelteDaten.Count >= zielAnzahl)
                {
                    tcs.TrySetResult(gesammelteDaten);
                }
            }

            App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete += handler;

            using (token.Register(() => tcs.TrySetCanceled()))
            {
                try
                {
                    return await tcs.Task;
                }
                finally
                {
                    App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete -= handler;
                }
            }
        }

        /// <summary>
        /// Each line goes to the logger and, through a fire-and-forget main-thread call, to the top
        /// of txtLog. The existing text is cut to its first 2000 characters before the new line is
        /// prepended, so the oldest lines drop off. With 2100 characters present, the last 100 are
        /// lost.
        /// </summary>
        void logger(string txt)
        {
            log.Information(txt);

            MainThread.InvokeOnMainThreadAsync(() =>
            {
                var t = txtLog.Text;
                if (t == null)
                {
                    t = string.Empty;
                }
                if (t.Length > 2000)
                {
                    t = t.Substring(0, 2000);
                }
                txtLog.Text = txt + Environment.NewLine + t;
            });
        }

        private void TxtXWert_Completed(object sender, EventArgs e)
        {
            var txt = sender as GsMobileLiteTextEditor;
            // The editor text gets commas in place of dots when the user finishes typing.
            txt.Text = txt.Text.Replace(".", ",");
        }
    }

    /// <summary>
    /// The constructor saves the global measurement settings and replaces them, and Dispose
    /// restores the saved values. Because the settings are global, any other measurement during the
    /// scope sees the new values. Nested scopes restore correctly only when they are disposed in
    /// reverse order.
    /// </summary>
    public class GnssSettingsScope : IDisposable
    {
        private readonly int _oldEpochen;
        private readonly double _oldGrenzwert;

        public GnssSettingsScope(int neueEpochen, double neuerGrenzwert)
        {
            _oldEpochen = App.GPSMessung.Einstellung.AnzahlEpochen;
            _oldGrenzwert = App.GPSMessung.Einstellung.NachmessungGrenzwert;

            App.GPSMessung.Einstellung.AnzahlEpochen = neueEpochen;
            App.GPSMessung.Einstellung.NachmessungGrenzwert = neuerGrenzwert;
        }

        public void Dispose()
        {
            App.GPSMessung.Einstellung.AnzahlEpochen = _oldEpochen;
            App.GPSMessung.Einstellung.NachmessungGrenzwert = _oldGrenzwert;
        }
    }

    class WerkzeugAntennenTest : IWerkzeugImButtonAnzeigen
    {
        static private WerkzeugAntennenTest _current;
        private WerkzeugAntennenTest()
        {

        }
        /// <summary>
        /// The instance is created on first access and reused afterwards.
        /// </summary>
        static public WerkzeugAntennenTest Current { get { if (_current == null) _current = new WerkzeugAntennenTest(); return _current; } }

        public string Bezeichnung => "Gs-Antennen Test";

        public async Task<bool> StartAsync()
        {
            // Each start pushes a new page instance, and the method returns true once the push
            // finishes.
            await StartShell.Instanz.Navigation.PushAsync(new FormularAntennenTest());
            return true;
        }
    }
}
