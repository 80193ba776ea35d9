/*
 * Drives the map's bottom panel while capturing points. Its buttons show and edit the point
 * number, symbol code and remark of the Berechnungsschritt bound as BindingContext, start a GNSS
 * measurement and open the tool picker. A tap on the map looks for a nearby point and shows either
 * its existing Berechnungsschritt or the old point for staking out. After a valid measurement the
 * step is filled with the measured values, made the project's current step and shown in the
 * capture popup. The constructor stores itself in the static Current and subscribes to
 * GsTouchCanvasView.Current, so that canvas must exist before construction.
 */
using DevExpress.XamarinForms.Editors;
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Treiber.Messverfahren;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.Formular.Symbolcode;
using NorbeTiaLT.HilfsKlassen;
using NorbeTiaLT.KartenZeichnen.Objekte;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Messungsübersicht;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Klassen.Converter;
using static NorbeTiaLT.Klassen.Konstanten;
using static NorbeTiaLT.Klassen.Projektmanager;
using IXRITRA.Logging;
using Serilog;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.PunktMessen
{
    /// <summary>
    /// Supplies only a bottom panel; TopControl stays null. All edits go through
    /// NächsterBerechnungsschritt, so a Berechnungsschritt must be set as BindingContext before any
    /// button or measurement is used.
    /// </summary>
    internal class KartenWerkzeugNächsterBerechnungsschrittMessung : IAktivKartenWerkzeug
    {
        #region Attribute

        private readonly GsMobileButton btnPunktnummer;
        private readonly GsMobileButton btnSymbolcode;
        private readonly GsMobileButton btnBemerkung;
        private readonly GsMobileImageButton btnWerkzeug;
        public readonly GsMobileImageButtonMessungStart btnMessen;

        /// <summary>
        /// The point-number and capture popups are added to the grid without row or column. Grid
        /// therefore places them in its first cell, on top of the measure button.
        /// </summary>
        private readonly ControlPopupPunktnummerWählen ctrlPnrPopUp;
        public ControlPopupNeuPunktFang ctrlNeuPunktFang { get; }

        #endregion

        #region Konstruktor

        /// <summary>
        /// Forwards to BottomControl, so the grid's bindings follow this value.
        /// NächsterBerechnungsschritt casts it back: a non-Berechnungsschritt value throws
        /// InvalidCastException, and null leads to a NullReferenceException at the first Werte
        /// access.
        /// </summary>
        public object BindingContext
        {
            get => BottomControl.BindingContext;
            set => BottomControl.BindingContext = value;
        }

        /// <summary>
        /// Set by the constructor, so it always refers to the most recently constructed instance.
        /// </summary>
        public static KartenWerkzeugNächsterBerechnungsschrittMessung Current { get; set; }

        private ILogger _log = App.Log.ForContext<KartenWerkzeugNächsterBerechnungsschrittMessung>();

        public View TopControl { get; set; } = null;
        /// <summary>
        /// Created as a Grid, and the layout code casts it back to Grid. Assigning another View
        /// type through the public setter makes those casts throw.
        /// </summary>
        public View BottomControl { get; set; } = new Grid();

        /// <summary>
        /// Builds the buttons, wires their events, lays them out and hooks map taps. The instance
        /// starts hidden.
        /// </summary>
        public KartenWerkzeugNächsterBerechnungsschrittMessung()
        {
            Current = this;

            #region Initialisieren

            ctrlPnrPopUp = new ControlPopupPunktnummerWählen(5, 5);
            ctrlNeuPunktFang = new ControlPopupNeuPunktFang();

            #region btnPunktnummer
            btnPunktnummer = new GsMobileButton()
            {
                HeightRequest = Größen.KleinerButton,
                Padding = 0,
                Text = "1000\nPNR",
                TextColor = Farben.TextFarbeHell
            };
            // TwoWay bindings on P1 and BEM (SY one way: SYKonverter has no way back) write button edits back into the
            // Berechnungsschritt set as BindingContext; the initial Text values show only until a
            // context is bound.
            btnPunktnummer.SetBinding(SimpleButton.TextProperty, new Binding("Werte.P1",
                                                                          BindingMode.TwoWay,
                                                                          new TextTextKonverterKartenMessung(), string.Empty));

            #endregion
            #region btnSymbolcode
            btnSymbolcode = new GsMobileButton()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Größen.KleinerButton,
                Padding = 0,
                Text = "4-Kanaldeckel\nSY",
                TextColor = Farben.TextFarbeHell
            };
            btnSymbolcode.SetBinding(SimpleButton.TextProperty, new Binding("Werte.SY",
                                                                          BindingMode.OneWay,
                                                                          new SYKonverter(), string.Empty));

            #endregion
            #region btnBemerkung
            btnBemerkung = new GsMobileButton()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Größen.KleinerButton,
                Padding = 0,
                Text = "<leer>\nBemerkung",
                TextColor = Farben.TextFarbeHell
            };
            btnBemerkung.SetBinding(SimpleButton.TextProperty, new Binding("Werte.BEM",
                                                                          BindingMode.TwoWay,
                                                                          new TextTextKonverterKartenMessung(), string.Empty));

            #endregion
            #region btnMessen
            // The corner radius of 38 set here is replaced further down by half of
            // Größen.GroßerButton.
            btnMessen = new GsMobileImageButtonMessungStart()
            {
                CornerRadius = 38,
                Padding = 15,
                BackgroundColor = Farben.Rot,
            };
            btnMessen.Clicked += BtnMessen_Clicked;
            #endregion
            #region btnWerkzeug

            // Opens the action sheet of tools from IWerkzeugImButtonAnzeigen.GetWerkzeuge.
            btnWerkzeug = new GsMobileImageButton(Icons.Maßband.Hell);
            btnWerkzeug.Clicked += BtnWerkzeug_Clicked;

            #endregion

            #endregion

            #region Events

            // btnMessen and btnWerkzeug were wired where they were created; these three handlers
            // each open a picker dialog.
            btnPunktnummer.Clicked += BtnPunktnummer_Clicked;
            btnSymbolcode.Clicked += BtnSY_Clicked;
            btnBemerkung.Clicked += BtnBemerkung_Clicked;

            #endregion

            #region Layout

            ((Grid)BottomControl).ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            ((Grid)BottomControl).ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            ((Grid)BottomControl).ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            ((Grid)BottomControl).RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ((Grid)BottomControl).RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ((Grid)BottomControl).RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ((Grid)BottomControl).RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Man brauchst keinem Grid mehr für die BottomControls
            ((Grid)BottomControl).Children.Add(ctrlPnrPopUp);
            ((Grid)BottomControl).Children.Add(ctrlNeuPunktFang);

            ((Grid)BottomControl).Margin = new Thickness(10, 5, 10, 0);

            // Half the height as corner radius gives fully rounded ends; for example, a height of
            // 80 would give a radius of 40.
            btnMessen.HeightRequest = Größen.GroßerButton;
            btnMessen.CornerRadius = Größen.GroßerButton / 2;
            ((Grid)BottomControl).Children.Add(btnMessen, 0, 0);
            // Columns are 3:7:3 stars, so spanning columns 0 and 1 gives the measure button 10 of
            // 13 width units, and the tool button in column 2 gets the remaining 3.
            Grid.SetColumnSpan(btnMessen, 2);
            ((Grid)BottomControl).Children.Add(btnWerkzeug, 2, 0);

            ((Grid)BottomControl).Children.Add(new GsMobileLiteLabel("PNR", NamedSize.Medium), 0, 1);
            ((Grid)BottomControl).Children.Add(btnPunktnummer, 1, 1);
            // In rows 1 to 3 the label sits in column 0 and the button spans columns 1 and 2,
            // again 10 of 13 width units.
            Grid.SetColumnSpan(btnPunktnummer, 2);
            ((Grid)BottomControl).Children.Add(new GsMobileLiteLabel("SY", NamedSize.Medium), 0, 2);
            ((Grid)BottomControl).Children.Add(btnSymbolcode, 1, 2);
            Grid.SetColumnSpan(btnSymbolcode, 2);
            ((Grid)BottomControl).Children.Add(new GsMobileLiteLabel("BEM", NamedSize.Medium), 0, 3);
            ((Grid)BottomControl).Children.Add(btnBemerkung, 1, 3);
            Grid.SetColumnSpan(btnBemerkung, 2);

            #endregion

            // Map taps reach this instance from now on; Current_KarteGeklickt drops them while
            // Sichtbar is false.
            GsTouchCanvasView.Current.KarteGeklickt += Current_KarteGeklickt;
            // Goes through the setter, so this also hides BottomControl and sets the page title.
            Sichtbar = false;
        }

        /// <summary>
        /// Copies the given values into the bound step and then runs the measurement. Being async
        /// void, it cannot be awaited, the bool from the overload is lost, and exceptions do not
        /// return to the caller.
        /// </summary>
        public async void MessungStartenAsync(string P1, string SY, string BEM)
        {
            NächsterBerechnungsschritt.Werte.P1 = P1;
            NächsterBerechnungsschritt.Werte.SY = SY;
            NächsterBerechnungsschritt.Werte.BEM = BEM;

            await MessungStartenAsync(NächsterBerechnungsschritt);
        }

        /// <summary>
        /// Reads the grid's BindingContext on every access, so it always reflects the step
        /// currently bound.
        /// </summary>
        public Berechnungsschritt NächsterBerechnungsschritt => (Berechnungsschritt)BottomControl.BindingContext;

        #endregion

        #region Events

        #region BtnBemerkung_Clicked

        /// <summary>
        /// Starts the remark dialog without awaiting it, so the click handler returns at once.
        /// </summary>
        private void BtnBemerkung_Clicked(object sender, EventArgs e)
        {
            Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                _log.TraceStart();

                #region Bemerkung übernehmen

                DialogResult<string> erg = await BemerkungWählen.StartAsync(NächsterBerechnungsschritt.Werte.BEM);
                switch (erg.Aktion)
                {
                    case eDialogAction.Ergebnis:
                    case eDialogAction.Manuell:
                        {
                            // Both a picked and a typed remark are written, but only when they
                            // differ from the current one. Any dialog action other than the three
                            // handled here leaves the remark unchanged.
                            if (NächsterBerechnungsschritt.Werte.BEM != erg.Value)
                                NächsterBerechnungsschritt.Werte.BEM = erg.Value;
                            break;
                        }

                    case eDialogAction.Leeren:
                        {
                            // Clearing sets an empty string, not null.
                            NächsterBerechnungsschritt.Werte.BEM = string.Empty;
                            break;
                        }
                }

                _log.Debug("Bemerkung: " + NächsterBerechnungsschritt.Werte.BEM);

                #endregion

                _log.TraceStop();
            });
        }

        #endregion

        /// <summary>
        /// Shows or hides the whole bottom panel. Both showing and hiding reset the page title to
        /// "Karte".
        /// </summary>
        public bool Sichtbar
        {
            get => _Sichtbar;
            set
            {
                _log.TraceStart();

                BottomControl.IsVisible = value;
                FormularKarte.Current.Title = "Karte";
                _Sichtbar = value;
            }
        }

        private bool _Sichtbar = false;

        #region KarteGeklickt
        /// <summary>
        /// Ignored while the panel is hidden. Otherwise it looks for a drawn point near the tapped
        /// canvas position. If none is found, the capture popup is closed. If one is found, the
        /// first step with that point number in the active calculation is shown. Failing that, the
        /// first old point with that number is staked out. If neither exists, nothing happens.
        /// </summary>
        private async void Current_KarteGeklickt(object sender, SKPoint e)
        {
            if (!Sichtbar) return;

            _log.TraceStart();
            GrafikPunkt gp = await GrafikAnzeige.FindePunktInDerNähevonKartenPunktAsync(e);

            #region return wenn kein Punkt gefunden
            if (gp == null)
            {
                {
                    ctrlNeuPunktFang.Close();
                }
                return;
            }
            #endregion

            #region Suche in aktuellen Berechnungsschritten
            // The search is limited to the active calculation, so steps with the same number in
            // other calculations are not found.
            List<Berechnungsschritt> Berechnungsschritte = await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAllByPNR(Projektmanager.Instanz.AktiveBerechnung, gp.DatenbankPunkt.PNR);
            if (Berechnungsschritte.Any())
            {
                FormularKarte.Current.BerechnungsschrittAnzeigen(Berechnungsschritte.First());
            }
            #endregion

            #region Suche in alten Punkten
            else
            {
                Punkt AltPunkte = (await Projektmanager.Instanz.AktivesProjekt.Punkte.GetAllAsync(gp.DatenbankPunkt.PNR)).FirstOrDefault();
                if (AltPunkte != null)
                {
                    FormularKarte.Current.PunktAbstecken(AltPunkte);
                }
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// A null result from the symbol code picker leaves everything unchanged. A pick equal to
        /// the current code changes nothing either, so the option that clears the remark only takes
        /// effect on a real change of symbol code.
        /// </summary>
        private void BtnSY_Clicked(object sender, EventArgs e)
        {
            _ = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
           {
               _log.TraceStart();
               string sy = await NorbeTiaLT.Formular.Symbolcode.formularSymbolcodeAuswahl.StartAsync();

               if (sy != null && NächsterBerechnungsschritt.Werte.SY != sy)
               {
                   NächsterBerechnungsschritt.Werte.SY = sy;

                   _log.Debug("Symbolcode: " + NächsterBerechnungsschritt.Werte.SY);

                   #region Bemerkung konfigurierbar löschen  
                   // Compared with == true, so the remark is cleared only when the setting is
                   // exactly true.
                   if (Projektmanager.Instanz.Einstellung.LokaleEinstellungen.BemerkungNachSyWechselLeeren == true)
                   {
                       NächsterBerechnungsschritt.Werte.BEM = string.Empty;
                       _log.Debug("Bemerkung durch Option 'BemerkungNachSyWechselLeeren' geleert ");
                   }
                   #endregion

               }
               _log.TraceStop();
           });
        }

        /// <summary>
        /// Only an Ergebnis result is applied. It sets both the point number and the object type
        /// and marks the step Dirty; any other result leaves the step untouched.
        /// </summary>
        private async void BtnPunktnummer_Clicked(object sender, EventArgs e)
        {
            DialogResult<Punktnummer> erg = await ctrlPnrPopUp.ShowAsync(NächsterBerechnungsschritt);
            if (erg.Aktion == eDialogAction.Ergebnis)
            {
                NächsterBerechnungsschritt.Werte.P1 = erg.Value.Pnr;
                NächsterBerechnungsschritt.Werte.OA = erg.Value.ObjektArt;
                NächsterBerechnungsschritt.Dirty = true;
                _log.Debug("P1: {nr}", NächsterBerechnungsschritt.Werte.P1);
            }
        }

        /// <summary>
        /// The chosen label is matched back to a tool by Bezeichnung. If the result matches no
        /// label, as with a cancel, nothing starts; if labels are duplicated, the first in list
        /// order wins.
        /// </summary>
        private async void BtnWerkzeug_Clicked(object sender, EventArgs e)
        {
            List<IWerkzeugImButtonAnzeigen> lstWerkzeuge = IWerkzeugImButtonAnzeigen.GetWerkzeuge();

            #region Bezeichnungen
            string erg = await GsActionSheet.DisplayActionSheetAsync(StartShell.Instanz, "Werkzeuge", "Abbruch", null, lstWerkzeuge.Select(x => x.Bezeichnung).ToArray());
            IWerkzeugImButtonAnzeigen Auswahl = lstWerkzeuge.Where(x => x.Bezeichnung == erg).FirstOrDefault();
            if (Auswahl != null)
                 await Auswahl.StartAsync();
            #endregion

        }

        /// <summary>
        /// Measures only when a GNSS antenna is connected. Without one it shows an alert and closes
        /// the map form. The bool returned by the measurement is not used here.
        /// </summary>
        private void BtnMessen_Clicked(object sender, EventArgs e)
        {
            _ = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                if (App.Instance.GNSSAntenne != null)
                {
                    if (await MessungStartenAsync(NächsterBerechnungsschritt))
                    {

                    }
                }
                else
                {
                    await FormularKarte.Current.DisplayAlert(string.Empty, "Sie sind mit keiner GNSS Antenne verbunden. Messen nicht möglich.", Texte.AllgemeinOK);
                    FormularKarte.Current.Close();
                }
            });
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Returns false when the user declines to overwrite, the measurement is aborted, or no
        /// result comes back. It returns true whenever a result is not aborted, including an
        /// invalid one; in that case only the end sound plays and nothing is stored.
        /// </summary>
        public async Task<bool> MessungStartenAsync(Berechnungsschritt Berechnungsschritt)
        {
            _log.TraceStart();
            #region Wenn Überschreiben -> fragen!
            // A set GNSS_ANZEP means the step already holds a measurement, so the user is asked
            // first. Answering no reopens the capture popup and stops before measuring.
            if (Berechnungsschritt.Werte.GNSS_ANZEP != null)
            {
                bool erg = await Funktionen.DisplayAlertAsync(Texte.KarteMessungÜberschreiben, Einstellungen.Konstanten.JA, Einstellungen.Konstanten.NEIN);
                if (erg == false)
                {
                    ctrlNeuPunktFang.Show();
                    return false;
                }
            }
            #endregion

            // Messung Starten
            Messergebnis Messergebnis = await Funktionen.GNSSMessungStartenAsync(FormularKarte.Current);
            if (Messergebnis != null)
            {
                #region Wenn die GPS Messung funktioniert hat

                if (!Messergebnis.IstAbgebrochen)
                {
                    if (Messergebnis.IstGültig)
                    {
                        #region Neuer Berechnungsschritt einfügen

                        // Getting here with GNSS_ANZEP set means the overwrite was confirmed. A
                        // new EP_EP step with the same object type, symbol code, remark and point
                        // number takes the new values instead of the old step. Only the local
                        // variable is replaced; the bound step stays as it was.
                        if (Berechnungsschritt.Werte.GNSS_ANZEP != null)
                        {
                            Berechnungsschritt tmp = await Projektmanager.Instanz.GetNächsterBerechnungsschrittAsync(Typdefinitionen_BS.EP_EP,
                                                                                 Berechnungsschritt.Werte.OA,
                                                                                 Berechnungsschritt.Werte.SY,
                                                                                 Berechnungsschritt.Werte.BEM,
                                                                                 Berechnungsschritt.Werte.P1);
                            // P1 is written again on the new step after it is created.
                            tmp.Werte.P1 = Berechnungsschritt.Werte.P1;
                            Berechnungsschritt = tmp;
                        }

                        #endregion

                        await Task.Delay(500);   // Wartet 500 ms, damit keine Abstürze durch Datenbankzugriff aufgrund der asynchronen Datenbank auftreten. Offiziell sind diese bei SQLite nicht vorgesehen.

                        // Neuen Berechnungsschritt anlegen
                        Berechnungsschritt = await Funktionen.SySachdatenAbfragenAsync(Berechnungsschritt);

                        // Mit den Messdaten Werte füllen
                        Berechnungsschritt.Werte = await Funktionen.FülleBerechnungsschrittAsync(Berechnungsschritt.Werte, Messergebnis);

                        // Makes the measured step the project's current step and shows it in the
                        // capture popup.
                        BerechnungsschrittAnzeigen(Berechnungsschritt);
                    }
                    // Plays the end sound for both valid and invalid results, as long as the
                    // measurement was not aborted.
                    AudioManager.PlayAudio(AudioManager.eAudioFile.MessungBeenden);
                    return true;
                }
                else
                {
                    // The aborted case gets its own sound and falls through to return false.
                    AudioManager.PlayAudio(AudioManager.eAudioFile.Mittel_Tief);
                }
                #endregion
            }
            else
            {
                AudioManager.PlayAudio(AudioManager.eAudioFile.MessungFehler);
            }

            return false;
        }

        /// <summary>
        /// Sets Projektmanager.Instanz.AktuellerSchritt and binds the capture popup to it. The
        /// bottom panel's BindingContext is left unchanged, so the buttons keep showing the step
        /// that was bound before.
        /// </summary>
        public void BerechnungsschrittAnzeigen(Berechnungsschritt Berechnungsschritt)
        {
            _log.TraceStart();
            _log.Debug("Berechnungsschritt {0}", Berechnungsschritt.Werte.P1);
            Projektmanager.Instanz.AktuellerSchritt = Berechnungsschritt;

            ctrlNeuPunktFang.BindingContext = Projektmanager.Instanz.AktuellerSchritt;
            ctrlNeuPunktFang.Show();
        }

        #endregion
    }
}
