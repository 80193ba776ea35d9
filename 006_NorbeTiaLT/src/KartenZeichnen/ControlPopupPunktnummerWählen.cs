/*
 * A popup that lets the user settle on a point number and object type for a calculation step.
 * ShowAsync fills the number from the step, shows the popup and awaits a TaskCompletionSource.
 * "Punktnummer verwenden" completes that source with a Punktnummer; the close button cancels it.
 * Until then the working number lives only in btnFrei.Text, which the arrow, ">>", list and prompt
 * handlers all read or overwrite. ShowAsync must run before a result is expected, because it
 * installs a fresh source each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Einstellungen.Eingabehilfen;
using NorbeTiaLT.HilfsKlassen;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.Logging;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NorbeTiaLT.KartenZeichnen
{
    internal class ControlPopupPunktnummerWählen : IXRITRA.XF.Controls.GsPopup
    {
        private NorbeTiaLT.Controls.GsMobileButton btnVor;
        private NorbeTiaLT.Controls.GsMobileButton btnFrei;
        private NorbeTiaLT.Controls.GsMobileButton btnNach;
        private NorbeTiaLT.Controls.GsMobileButton btnNächsteFreiePunktnummer;
        private NorbeTiaLT.Controls.GsMobileButton btnSchließen;
        private NorbeTiaLT.Controls.GsMobileButton btnWahl;
        private NorbeTiaLT.Controls.GsMobileButton btnVerwenden;

        private ILogger log = App.Log.ForContext<ControlPopupPunktnummerWählen>();

        /// <summary>
        /// The initializer supplies a source before the first ShowAsync, so the buttons never touch
        /// null; ShowAsync then replaces it on every showing.
        /// </summary>
        private TaskCompletionSource<Punktnummer> TaskCompletionSource = new TaskCompletionSource<Punktnummer>();

        /// <summary>
        /// The object type sent with the result; ShowAsync sets it from the step, and a choice in
        /// the list sheet replaces it.
        /// </summary>
        private string ObjektArt = "";
        /// <summary>
        /// Written only by ShowAsync, which copies it straight into btnFrei.Text.
        /// </summary>
        private string AktuellePunktnummer = "";

        public ControlPopupPunktnummerWählen(int Margin = 5, int CornerRadius = 5) : base(Margin, CornerRadius)
        {
            VerticalAlignment = DevExpress.XamarinForms.Popup.PopupVerticalAlignment.Center;

            var grid = new Grid();
            // The four star columns are weighted 1:2:1:1, so the number button in column 1 gets
            // twice the width of each arrow button.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());

            // The title spans columns 0 and 1.
            var lbl = new GsMobileLiteLabel(NamedSize.Medium) { Text = "nächste Punktnummer wählen", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
            grid.Children.Add(lbl, 0, 0);
            Grid.SetColumnSpan(lbl, 2);

            btnSchließen = new GsMobileButton
            {
                Icon = Icons.Close.Hell,
                IconColor = Farben.Rot,
                WidthRequest = Größen.GroßerButton,
                CornerRadius = Größen.CornerRadius,
                Padding = 5,
                HorizontalOptions = LayoutOptions.Center,
                Command = new Command(() =>
                {
                    // TrySetCanceled makes the awaited task in ShowAsync throw TaskCanceledException,
                    // which is turned into an Abbruch result there; taps after completion are ignored.
                    TaskCompletionSource.TrySetCanceled();
                })
            };

            grid.Children.Add(btnSchließen, 4, 0);

            btnWahl = new GsMobileButton
            {
                Icon = Icons.Punktliste.Hell,
                IconColor = Farben.Rot,
                WidthRequest = Größen.GroßerButton,
                CornerRadius = Größen.CornerRadius,
                Padding = 5,
                HorizontalOptions = LayoutOptions.Center,
                Command = new Command(() =>
                {
                    // The command does not await RunAsync, so the tap returns at once and the
                    // query and action sheet continue asynchronously.
                    Konstanten.JoinableTaskFactory.RunAsync(async () =>
                    {
                        log.Information("Nächste Punktnummer aus Liste wählen");

                        var lst = new List<NorbeTiaLT.Einstellungen.Eingabehilfen.EingabehilfenObjektArt>();

                        // Each entry is queried in turn, and awaited, before it is added, so every
                        // label built below includes its freshly queried number.
                        foreach (var itm in Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.OA)
                        {
                            await itm.GetNächsteFreiePunktnummerAsync();
                            log.Debug("Neue Neupunktnummer gewählt {@itm}", itm);
                            lst.Add(itm);
                        }

                        // This query is lazy: the ToArray call and IndexOf each enumerate it again
                        // and rebuild the labels.
                        var itms = lst.Select(x => x.GetBezeichnungInkl_LetzteAbgefragtePunktnummer());

                        // The sheet returns the cancel text "Abbruch" on cancel and may return
                        // null when dismissed; both are filtered out below.
                        var erg = await Shell.Current.CurrentPage.DisplayActionSheet("nächste Neupunktnummer", "Abbruch", null, itms.ToArray());
                        if (erg != null && erg != "Abbruch")
                        {
                            // IndexOf returns the first match, so if two entries share a label,
                            // the earlier entry is taken.
                            var itm = lst[itms.IndexOf(erg)];
                            log.Debug("Neue Neupunktnummer gewählt {@itm}", itm);

                            // Only ObjektArt and the shown number change here; the popup stays
                            // open until "Punktnummer verwenden" or close is tapped.
                            ObjektArt = itm.OA;

                            btnFrei.Text = itm.LetzteAbgefragtePunktnummer;
                        }
                    });
                })
            };
            grid.Children.Add(btnWahl, 4, 1);

            btnVor = new GsMobileButton() { Text = "<" };
            btnVor.Clicked += BtnVor_Clicked;
            grid.Children.Add(btnVor, 0, 1);

            btnFrei = new GsMobileButton() { Text = "Frei" };
            btnFrei.Clicked += BtnFrei_Clicked;
            grid.Children.Add(btnFrei, 1, 1);

            btnNach = new GsMobileButton() { Text = ">" };
            btnNach.Clicked += BtnNach_Clicked;
            grid.Children.Add(btnNach, 2, 1);

            btnNächsteFreiePunktnummer = new GsMobileButton() { Text = ">>" };
            btnNächsteFreiePunktnummer.Clicked += BtnNächsteFreie_Clicked;
            grid.Children.Add(btnNächsteFreiePunktnummer, 3, 1);

            btnVerwenden = new GsMobileButton() { Text = "Punktnummer verwenden" };
            btnVerwenden.Clicked += BtnVerwenden_Clicked;
            grid.Children.Add(btnVerwenden, 0, 2);
            Grid.SetColumnSpan(btnVerwenden, grid.ColumnDefinitions.Count);

            Content = new GsMobileLiteFrame
            {
                BackgroundColor = Farben.FensterHintergrundfarbe,
                Padding = new Thickness(5, 5, 5, 5),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = grid
            };
        }

        private void BtnNächsteFreie_Clicked(object sender, EventArgs e)
        {
            // The awaited result is written back on the main thread. It is queried for whatever
            // ObjektArt is current at the time of the tap.
            Dispatcher.BeginInvokeOnMainThread(async () =>
            {
                btnFrei.Text = await Projektmanager.Instanz.GetNächsteFreiePunktnummerAsync(ObjektArt);
            });
        }

        private async void BtnFrei_Clicked(object sender, EventArgs e)
        {
            // The prompt opens with the current number both prefilled and as placeholder, using a
            // numeric keyboard.
            var Nummer = await Shell.Current.CurrentPage.DisplayPromptAsync("Punktnummer", "", "OK", "Abbruch", initialValue: btnFrei.Text, keyboard: Keyboard.Numeric, placeholder: btnFrei.Text);
            // A cancelled or blank answer, or one that is literally "OK" or "Abbruch", leaves the
            // number unchanged.
            if (!string.IsNullOrWhiteSpace(Nummer) && Nummer != "OK" && Nummer != "Abbruch")
            {
                btnFrei.Text = Nummer;
            }
        }

        private void BtnVerwenden_Clicked(object sender, EventArgs e)
        {
            log.TraceStart("BtnVerwenden_Clicked");

            // With an empty or blank number the tap does nothing, and the awaiting ShowAsync keeps
            // waiting.
            if (!string.IsNullOrWhiteSpace(btnFrei.Text))
            {
                var ret = new Punktnummer(btnFrei.Text, ObjektArt);

                log.Debug("Punktnummer: {@Pnr}", ret);

                // TrySetResult does nothing if the source is already completed, so a second tap
                // after the result was set is ignored.
                TaskCompletionSource.TrySetResult(ret);
            }
        }

        private void BtnNach_Clicked(object sender, EventArgs e)
        {
            log.TraceStart("BtnNach_Clicked");
            Berechne(1);
        }

        private void BtnVor_Clicked(object sender, EventArgs e)
        {
            log.TraceStart("BtnVor_Clicked");

            Berechne(-1);
        }

        /// <summary>
        /// Steps the shown number by Addition, but only when the text parses as a whole number of
        /// at least 1 and the result stays positive. Examples: "12" with +1 gives "13"; "1" with -1
        /// gives 0, which fails the check, so "1" stays; "A12" does not parse and is left alone.
        /// </summary>
        private void Berechne(int Addition)
        {
            log.TraceStart("Berechne");
            log.Debug("Addition {wert}", Addition);

            long lng = 0;
            if (long.TryParse(btnFrei.Text, out lng))
            {
                if (lng >= 1)
                {
                    lng += Addition;

                    if (lng > 0)
                    {
                        btnFrei.Text = lng.ToString();

                        log.Information("Erstellte Punktnummer: {Wert}", btnFrei.Text);
                    }
                }
            }
        }

        /// <summary>
        /// Returns Ergebnis with the chosen Punktnummer when "Punktnummer verwenden" completes the
        /// source, or Abbruch when close cancels it. The popup is closed in both cases.
        /// </summary>
        public async Task<DialogResult<Punktnummer>> ShowAsync(NorbeTia.Datenbank.Projekt.Berechnungsschritt NächsterBerechnungsschritt)
        {
            // A fresh source is needed here; otherwise one already completed or cancelled in an
            // earlier showing would end this call immediately with the old outcome.
            TaskCompletionSource = new TaskCompletionSource<Punktnummer>();

            log.TraceStart("ShowAsync");

            // Both values come from the step, so each showing starts from that step's number and
            // object type, not from the previous choice.
            AktuellePunktnummer = NächsterBerechnungsschritt.Werte.P1;
            ObjektArt = NächsterBerechnungsschritt.Werte.OA;

            btnFrei.Text = AktuellePunktnummer;

            base.Show();

            try
            {
                // Control waits here while the popup is shown, until a button completes or cancels
                // the source.
                var erg = await TaskCompletionSource.Task;

                Close();

                log.TraceStop("ShowAsync");

                return new DialogResult<Punktnummer>() { Aktion = eDialogAction.Ergebnis, Value = erg };

            }
            catch (TaskCanceledException)
            {
                // The cancel path closes the popup just as the result path does, so both outcomes
                // leave it hidden.
                Close();

                log.Information("Fenster ohne Pnr Auswahl geschlossen");


                log.TraceStop("ShowAsync");
                return new DialogResult<Punktnummer>() { Aktion = eDialogAction.Abbruch };
            }
        }
    }
}
