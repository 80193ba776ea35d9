/*
 * Provides a page for entering a point by hand: a point number chosen in a popup, plus Y, X and
 * optional Z as text. The page and the save both work on the map form's
 * NächsterBerechnungsschritt. The constructor presets the number from that step; saving writes
 * number, object type and coordinates back into it. Before the step is stored, existing positions
 * and heights with the same number get ALT = 1. After storing, the step is deleted from the step
 * table, a new next step is created and the page closes. WerkzeugPunkteingabe pushes a fresh page
 * on each start.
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

using Jns = NorbeTiaLT.Klassen.Konstanten.Größen;
using jnsArt = NorbeTiaLT.Klassen.Konstanten.Icons;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.HilfsKlassen;
using NorbeTiaLT.Mathe;
using IXRITRA.Logging;
using static NorbeTiaLT.Klassen.Konstanten;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Punkteingabe
{
    /// <summary>
    /// Ermöglicht die Eingabe eines Punktes anhand der Koordinaten und Punktnummer
    /// </summary>
    internal class FormularPunkteingabe : GsMobileLitePage
    {
        #region Felder zum Lauschen
        /// <summary>
        /// Holds the chosen number together with its object type; the popup replaces it, and
        /// SpeichernAsync copies Pnr and ObjektArt into the step.
        /// </summary>
        private Punktnummer Pnr;
        private Serilog.ILogger log = App.Log.ForContext<FormularPunkteingabe>();
        private ControlPopupPunktnummerWählen ctrlPunktnummerWählen = new ControlPopupPunktnummerWählen(5, 5);

        #endregion
        #region Controls
        readonly GsMobileButton btnPnr = new GsMobileButton();
        readonly GsMobileLiteTextEditor txtXWert = new GsMobileLiteTextEditor { Keyboard=Keyboard.Numeric};
        readonly GsMobileLiteTextEditor txtYWert = new GsMobileLiteTextEditor { Keyboard = Keyboard.Numeric };
        readonly GsMobileLiteTextEditor txtZWert = new GsMobileLiteTextEditor { Keyboard = Keyboard.Numeric };
        #endregion
        public FormularPunkteingabe()
        {
            Title = "Neuer Punkt";
            // All three editors share one handler, which only changes the text of its sender.
            txtXWert.Completed += TxtXWert_Completed;

            txtYWert.Completed += TxtXWert_Completed;
            
            txtZWert.Completed += TxtXWert_Completed;


            // The button text and Pnr are preset from the same step, so saving without opening the
            // popup keeps that step's number and object type.
            btnPnr.Text = FormularKarte.Current.NächsterBerechnungsschritt.Werte.P1;
            Pnr = new Punktnummer(FormularKarte.Current.NächsterBerechnungsschritt.Werte.P1,
                                  FormularKarte.Current.NächsterBerechnungsschritt.Werte.OA);
            ToolbarItems.Add(new ToolbarItem(null, Konstanten.Icons.Haken.Hell,
                             async () => { await SpeichernAsync(); }));

            // The popup control is added without a cell, so it sits in row 0, column 0, below the
            // children added later.
            var frmEingabe = new Grid()
            {
                 Children =
                {
                    ctrlPunktnummerWählen,
                }, VerticalOptions=LayoutOptions.Start
            };

            frmEingabe.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
            frmEingabe.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(6, GridUnitType.Star) });

            frmEingabe.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            frmEingabe.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            frmEingabe.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            frmEingabe.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            frmEingabe.Children.Add(new GsMobileLiteLabel("PNR"), 0, 0);
            // The rows list Y before X: row 1 holds txtYWert, row 2 holds txtXWert.
            frmEingabe.Children.Add(new GsMobileLiteLabel("Rechtswert [Y]"), 0, 1);
            frmEingabe.Children.Add(new GsMobileLiteLabel("Hochwert [X]"), 0, 2);
            frmEingabe.Children.Add(new GsMobileLiteLabel("Höhe [Z]"), 0, 3);

            frmEingabe.Children.Add(btnPnr, 1, 0);
            frmEingabe.Children.Add(txtYWert, 1, 1);
            frmEingabe.Children.Add(txtXWert, 1, 2);
            frmEingabe.Children.Add(txtZWert, 1, 3);
            btnPnr.Clicked += BtnPnr_Clicked;
            frmEingabe.Margin = new Thickness(10);
            Content= frmEingabe;
        }

        private void TxtXWert_Completed(object sender, EventArgs e)
        {
            var txt = (sender as GsMobileLiteTextEditor);
            // decimal.TryParse in SpeichernAsync reads the current culture, so dots become commas;
            // for example "12.5" becomes "12,5", which is 12.5 in a comma-decimal culture.
            txt.Text=txt.Text.Replace(".", ",");
        }

        private async void BtnPnr_Clicked(object sender, EventArgs e)
        {
            log.TraceStart();

            var erg = await this.ctrlPunktnummerWählen.ShowAsync(FormularKarte.Current.NächsterBerechnungsschritt);
            log.Debug("Auswahl {0}",erg.Aktion);
            // Any other action leaves the previous number and button text as they were.
            if (erg.Aktion == eDialogAction.Ergebnis)
            {
                Pnr = erg.Value;
                btnPnr.Text = erg.Value.Pnr;
            }
            log.TraceStop();
        }

        private async Task SpeichernAsync()
        {
            log.TraceStart();
            // Normalizes all three fields again, because the user may save without ever pressing
            // Enter in an editor.
            TxtXWert_Completed(txtXWert, EventArgs.Empty);
            TxtXWert_Completed(txtYWert,EventArgs.Empty);
            TxtXWert_Completed(txtZWert,EventArgs.Empty);
            log.Debug("PNR: {0}", btnPnr.Text);
            log.Debug("String Werte Y: {0} X: {1} Z: {2}",txtYWert.Text,txtXWert.Text,txtZWert.Text);
            // X is checked before Y, so a bad X shows only the X message even when Y is also
            // wrong.
            if (decimal.TryParse(txtXWert.Text, out decimal x))
            {
                if (decimal.TryParse(txtYWert.Text, out decimal y))
                {
                    decimal W1 = 32000000m;
                    decimal W2 = 34000000m;
                    // Both bounds are inclusive: 33512345,5 passes, while 5512345 is rejected with
                    // the same Y message used for unparseable text.
                    if (y >= W1 && y<= W2)
                    {
                        var bs= FormularKarte.Current.NächsterBerechnungsschritt;
                        bs.Werte.OA = Pnr.ObjektArt;
                        bs.Werte.P1 = Pnr.Pnr;
                        bs.Werte.Y = y;
                        bs.Werte.X = x;
                        decimal z = 0;
                        //z-Wert ist optional
                        decimal.TryParse(txtZWert.Text, out z);
                        // An empty or unparseable Z leaves z at 0 after TryParse, and 0 is stored.
                        bs.Werte.Z = z;

                        // Older points of the same number are marked first; the step is written
                        // with its new values afterwards, so the new position stays current.
                        //gleichnamige Punkte auf veraltet stellen
                        var pkt = await Projektmanager.Instanz.AktivesProjekt.Punkte.GetAsync(Pnr.Pnr);
                        // Null means no earlier point has this number, so nothing is marked and
                        // the step is stored directly.
                        if (pkt != null)
                        {
                            foreach(var lage in pkt.Lagen)
                            {
                                lage.ALT = 1;
                            }
                            // Writes all flagged positions back in one call before the heights are
                            // read and flagged the same way.
                            await Projektmanager.Instanz.AktivesProjekt.Lagen.UpdateAllAsync(pkt.Lagen);
                            var lstHöhen = await Projektmanager.Instanz.AktivesProjekt.Hoehen.GetAsync(pkt);
                            foreach (var hoe in lstHöhen)
                            {
                                hoe.ALT = 1;
                            }
                            await Projektmanager.Instanz.AktivesProjekt.Hoehen.UpdateAllAsync(lstHöhen);

                        }

                        await Projektmanager.Instanz.UpsertBerechnungsschrittAsync(bs);


                        await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.DeleteAsync(bs);
                        // Creates a new next step on the map form; the next page opened reads its
                        // number from that new step.
                        await FormularKarte.Current.NächsteBerechnungssschrittErstellenAsync();


                        log.Information("manueller Punkt gespeichert");
                        // The page closes only on this path; after any alert it stays open so the
                        // input can be corrected.
                        Close();
                    }
                    else
                    {
                        log.Information("Rechtswerte[Y] nicht innerhalb vorgegebene Parameter");
                        await DisplayAlert("", "Bitte überprüfen Sie ihre Punkteingabe für den Y-Wert", "OK");

                    }
                }

                else
                {
                    
                    // After a failed parse, TryParse has set y to 0, so this logs 0; the raw text
                    // was logged above.
                    log.Warning("Punkteingabe Y Falsch {0}", y);
                    await DisplayAlert("", "Bitte überprüfen Sie ihre Punkteingabe für den Y-Wert", "OK");
                }
            }
            else
            {
                log.Warning("Punkteingabe X Falsch {0}", x);
                await DisplayAlert("", "Bitte überprüfen Sie ihre Punkteingabe für den X-Wert", "OK");

            }


            log.TraceStop();
        }

    }



    /// <summary>
    /// Keeps a single lazily created tool, but StartAsync builds a new page each time. Each page
    /// therefore reads the step values current at that moment.
    /// </summary>
    internal class WerkzeugPunkteingabe : IWerkzeugImButtonAnzeigen
    {
        static WerkzeugPunkteingabe _current = null;
        private WerkzeugPunkteingabe()
        {

        }

        public static WerkzeugPunkteingabe Current
        {
            get
            {
                if (_current == null)
                    _current = new WerkzeugPunkteingabe();
                return _current;
            }
        }

        public string Bezeichnung => "Punkteingabe";

        public async Task<bool> StartAsync()
        {
            await StartShell.Instanz.Navigation.PushAsync(new FormularPunkteingabe());
            return true;
        }
    }
   

}
