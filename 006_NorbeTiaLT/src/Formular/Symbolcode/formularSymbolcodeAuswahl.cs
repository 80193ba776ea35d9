/*
 * Lets the user pick a symbol code and returns it as a string, first by speech when enabled,
 * otherwise from two tabs (Kataster, Topografie) of clickable codes. StartAsync builds a new tab
 * page, and internalStartAsync returns at once on a unique spoken match. Otherwise it fills both
 * tabs through Laden, pushes the page and awaits the instance's TaskCompletionSource. A clicked
 * item runs its Command, which calls Symbolcodeauswählen to complete that source and remove the
 * page. The static CurrentIndex carries the last shown tab over to later instances.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.XamarinForms.CollectionView;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.Einstellungen.Eingabehilfen;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.Funktionen.Extensions;
using IXRITRA.Funktionen.MVVM;
using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Funktionen;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular.Symbolcode
{
    public class formularSymbolcodeAuswahl : GsMobileLiteTabPage, iUniversalAuswahlItemSelector
    {
        /// <summary>
        /// Selects both the filter flag Laden applies and the tab, whose title is the member name.
        /// </summary>
        public enum eArt
        {
            Kataster,
            Topografie
        }

        /// <summary>
        /// Overwritten by every constructor call, so it refers to the most recently created
        /// instance.
        /// </summary>
        public static formularSymbolcodeAuswahl Current { get; set; }

        /// <summary>
        /// One tab: a single-selection list of UniversalAuswahlItem drawn with
        /// ctrlUniversalAuswahlItem and displaying Bezeichnung.
        /// </summary>
        public class formularSymbolcode : GsMobileLitePage, iUniversalAuswahlItemSelector
        {
            public eArt Art { get; set; }

            private DXCollectionView _collectionView;

            public formularSymbolcode(eArt art)
            {
                Art = art;
                Title = art.ToString();

                _collectionView = new DXCollectionView
                {
                    ItemTemplate = new DataTemplate(typeof(ViewCells.ctrlUniversalAuswahlItem)),
                    DisplayMember = nameof(UniversalAuswahlItem.Bezeichnung),
                    Orientation = LayoutOrientation.Vertical,
                    BackgroundColor = Farben.ControlHintergrundfarbe,
                    SelectionMode = SelectionMode.Single,
                    AllowDragDropItems = false,
                    Margin = 10
                };

                Content = _collectionView;
            }

            public List<UniversalAuswahlItem> ItemsSource
            {
                // Yields null when the view holds anything other than a
                // List<UniversalAuswahlItem>.
                get => _collectionView.ItemsSource as List<UniversalAuswahlItem>;
                set => _collectionView.ItemsSource = value;
            }

            /// <summary>
            /// Forwards to the page returned by FindPage; the cast throws InvalidCastException if
            /// that page does not implement iUniversalAuswahlItemSelector.
            /// </summary>
            public void SelectItem(UniversalAuswahlItem itm)
            {
                ((iUniversalAuswahlItemSelector)this.FindPage()).SelectItem(itm);
            }
        }

        /// <summary>
        ///     Öffnet das Formular zum Auswählen der Symbolcodes.
        /// </summary>
        public static async Task<string> StartAsync()
        {
            string ret = await new formularSymbolcodeAuswahl().internalStartAsync();
            // A null result, from Back or a null code, becomes an empty string, so callers never
            // receive null.
            return ret ?? string.Empty;
        }

        #region Properties

        private Serilog.ILogger Log = App.Log.ForContext<formularSymbolcodeAuswahl>();
        private static eArt CurrentIndex;
        private formularSymbolcode ctrlTypografie;
        private formularSymbolcode ctrlKataster;

        #endregion Properties

        #region Private Methoden

        /// <summary>
        /// Evaluated on each access, so it follows the current project manager settings.
        /// </summary>
        private Eingabehilfen Eingabehilfen => Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen;

        /// <summary>
        /// Per instance; StartAsync creates a fresh page, so each call awaits its own source.
        /// </summary>
        private TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

        public formularSymbolcodeAuswahl()
        {
            Current = this;
            Title = "Symbolcode";
            ctrlKataster = new formularSymbolcode(eArt.Kataster);
            ctrlTypografie = new formularSymbolcode(eArt.Topografie);
            Children.Add(ctrlKataster);
            Children.Add(ctrlTypografie);

            // The tab shown first is taken from CurrentIndex, which is static and therefore kept
            // across instances.
            // (CurrentPage: a page of Children is no item of an ItemsSource, so SelectedItem would not switch the tab)
            if (CurrentIndex == eArt.Kataster)
                CurrentPage = ctrlKataster;
            else
                CurrentPage = ctrlTypografie;
            // Subscribed after the tabs are added: adding the first tab makes it current, which would store Kataster.
            CurrentPageChanged += FormularSymbolcodeAuswahl_CurrentPageChanged;
        }

        private void FormularSymbolcodeAuswahl_CurrentPageChanged(object sender, System.EventArgs e)
        {
            if (CurrentPage != null)
            {
                // The cast holds because Children contains only the two formularSymbolcode tabs.
                if (((formularSymbolcode)CurrentPage).Art == eArt.Kataster)
                    CurrentIndex = eArt.Kataster;
                else
                    CurrentIndex = eArt.Topografie;
            }
        }

        private async Task<string> internalStartAsync()
        {
            Log.TraceStart();

            //Sprache aktiviert?
            if (NorbeTiaLT.Einstellungen.LokaleEinstellungen.SpracheingabeMöglich &&
                Projektmanager.Instanz.Einstellung.LokaleEinstellungen.SpracheingabeSymbolcode)
            {
                var ret = await SymbolcodePerSpracheWählenAsync();
                // A spoken result counts only with a non-blank SY; otherwise the code falls
                // through to the list.
                if (ret != null)
                    if (!string.IsNullOrWhiteSpace(ret.SY))
                        return ret.SY;
            }

            // The lists are filled before the push, so the page appears already populated.
            await SymbolcodePerÜbersichtWählenAsync();
            await Shell.Current.Navigation.PushAsync(this);
            Log.TraceStop();
            // This completes through Symbolcodeauswählen, or with null when the page is left by
            // Back (OnDisappearing).
            return await tcs.Task;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // TrySetResult instead of SetResult, so no exception is thrown when a selection has
            // already completed the source.
            tcs.TrySetResult(null);
        }

        public async Task<Eingabehilfe_SY> SymbolcodePerSpracheWählenAsync()
        {
            //Sprache aktiviert?
            if (!NorbeTiaLT.Einstellungen.LokaleEinstellungen.SpracheingabeMöglich) return null;

            Log.Information("SymbolcodePerSpracheWählen - StartAsync");

            var Sprache = await Anwendung.SpracheZuTextAsync("Symbolcode einsprechen");

            string suchwert = Sprache;

            Log.Debug("gesprochenes Wort: " + suchwert);

            // Blank recognition returns null, and internalStartAsync then shows the list.
            if (string.IsNullOrWhiteSpace(suchwert)) return null;

            int SuchwertAlsZahl = InterpretiereSuchwertAlsZahl(suchwert);
            // Only positive numbers switch to numeric matching: "null" gives 0 and unknown words
            // give -1, both handled as text.
            if (SuchwertAlsZahl > 0)
            {
                Log.Debug("SuchwertAlsZahl {0} zu {1}", suchwert, SuchwertAlsZahl);
            }

            // 1. Versuch Symbolcode oder Symbol-Bezeichnung
            Log.Information("Suche Symbolcode");
            // Every match beeps, so several matches beep several times even though only a single
            // match is returned.
            var erg = Eingabehilfen.SY.FindAll().Where(x =>
            {
                if (SuchwertAlsZahl > 0)
                {
                    int tmpint = 0;

                    // Compares parsed values, so spoken "7" matches SY "7" and also "007", since
                    // both parse to 7; Bezeichnung is not checked on this path.
                    if (int.TryParse(x.SY, out tmpint))
                        if (tmpint == SuchwertAlsZahl)
                        {
                            Log.Information($"SY-Code gefunden SY: {x.SY} Vergleich:{tmpint}");
                            AudioManager.Beep();
                            return true;
                        }

                    return false;
                }

                // Text path: case-insensitive in the current culture against either SY or
                // Bezeichnung.
                if (x.SY.Equals(suchwert, System.StringComparison.CurrentCultureIgnoreCase) ||
                    x.Bezeichnung.Equals(suchwert, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    Log.Information("SY-Code gefunden SY: " + x.SY + " Bezeichnung: " + x.Bezeichnung);
                    AudioManager.Beep();
                    return true;
                }

                return false;
            }).ToList();
            // An exception in the fuzzy step is logged, and the exact-match result is still
            // evaluated below.
            try
            {
                // 2. Versuch Bezeichnung mittels Levenshtein Algorithmus
                if (erg.Count == 0 && SuchwertAlsZahl <= 0)
                {
                    var lev = suchwert.GetDistanceOverview(Eingabehilfen.SY.FindAll().Select(x => x.Bezeichnung).ToArray())
                        .FirstOrDefault();
                    // Only the first entry of GetDistanceOverview is used, accepted when its Item1
                    // is at most 3; Item2 is the Bezeichnung it refers to.
                    if (lev != null)
                        if (lev.Item1 <= 3)
                        {
                            // If several codes share that Bezeichnung, the first one is taken.
                            var erg2 = Eingabehilfen.SY.FindAll().Where(x => x.Bezeichnung.Equals(lev.Item2, System.StringComparison.CurrentCultureIgnoreCase))
                                .FirstOrDefault();
                            if (erg2 != null)
                            {
                                Log.Information("SY-Code gefunden SY: " + erg2.SY + " Bezeichnung: " + erg2.Bezeichnung);
                                AudioManager.Beep();
                                erg.Add(erg2);
                            }
                        }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }

            // eindeutige Zuordnung?
            if (erg.Count() == 1)
            {
                // Exactly one match is required; two matches, for example two codes with the same
                // Bezeichnung, give null.
                return erg[0];
            }

            return null;
        }

        private int InterpretiereSuchwertAlsZahl(string Input)
        {
            // Lowered so that "Sieben" matches "sieben"; ToLower uses the current culture.
            Input = Input.ToLower();
            int ret = 0;
            // Digit strings are taken as is: "12" gives 12, "-3" gives -3, which the caller treats
            // as text.
            if (int.TryParse(Input, out ret))
            {
                return ret;
            }

            switch (Input)
            {
                case "null":
                    return 0;
                case "eins":
                    return 1;
                case "zwei":
                    return 2;
                case "drei":
                    return 3;
                case "vier":
                    return 4;
                case "fünf":
                    return 5;
                case "sechs":
                    return 6;
                case "sieben":
                    return 7;
                case "acht":
                    return 8;
                case "neun":
                    return 9;
                case "zehn":
                    return 10;
                case "elf":
                    return 11;
                case "zwölf":
                    return 12;
                default:
                    return -1;
            }
        }

        /// <summary>
        ///     Symbolcode per Programm zuordnen
        /// </summary>
        private async Task SymbolcodePerÜbersichtWählenAsync()
        {
            var lstAlleSymbolcodes = Eingabehilfen.SY.FindAll();

            // Each tab gets its own list; Topografie is loaded first.
            ctrlTypografie.ItemsSource = await Laden(ctrlTypografie.Art, lstAlleSymbolcodes);
            ctrlKataster.ItemsSource = await Laden(ctrlKataster.Art, lstAlleSymbolcodes);
        }

        private async Task<List<UniversalAuswahlItem>> Laden(eArt art, IEnumerable<Eingabehilfe_SY> lstAlleSymbolcodes)
        {
            // A code flagged for both Kataster and Topografie appears in both tabs.
            var tmpLstAlleSymbolcodes = Eingabehilfen.SY.Query()
                    .Where(x => (x.Kataster && art == eArt.Kataster) || (x.Topografie && art == eArt.Topografie))
                    .ToList();
            var lstItemsZurAuswahl = new List<UniversalAuswahlItem>();

            // Inner join on SY: keeps recent codes that exist in this tab, in the order
            // GetLastSYGrouped returns them. Example: recents A, X, B with X not in this tab gives
            // A, B.
            var lstLetzte5Symbolcodes = (await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetLastSYGrouped(100)).Join(tmpLstAlleSymbolcodes,
                Letzte5SY => Letzte5SY,
                lstSY => lstSY.SY,
                (Letzte5SY, lstSY) => lstSY);
            // At most five recent entries head the list.
            lstLetzte5Symbolcodes = lstLetzte5Symbolcodes.Take(5);
            if (lstLetzte5Symbolcodes.Any())
            {
                foreach (var itm in lstLetzte5Symbolcodes) lstItemsZurAuswahl.Add(GetSymbolcodeAuswahlItem(itm));
                // Flags the last recent entry with StartGroup; this is guarded by Any() because
                // Last() throws on an empty list.
                lstItemsZurAuswahl.Last().StartGroup = true;
            }

            // The full list follows, so recent codes appear twice.
            lstItemsZurAuswahl.AddRange(tmpLstAlleSymbolcodes.Select(x => GetSymbolcodeAuswahlItem(x)));
            return lstItemsZurAuswahl;
        }

        private UniversalAuswahlItem GetSymbolcodeAuswahlItem(Eingabehilfe_SY Symbolcode)
        {
            UniversalAuswahlItem ret = new UniversalAuswahlItem(Symbolcode);
            
            // The icon is assigned only when GetSyImageSource returns one; otherwise the item
            // keeps its default.
            var tmp = Funktionen.GetSyImageSource(Symbolcode.SY, Größen.ListIconSize, eSVGColor.farbig, false);
            if (tmp != null)
                ret.IconImageSource = tmp;
                         
            // The lambda captures this code and always closes the page.
            ret.Command = new Command(() =>
            {
                Symbolcodeauswählen(Symbolcode, true);
            });

            return ret;
        }

        private void Symbolcodeauswählen(Eingabehilfe_SY Symbolcode, bool Schließen)
        {
            // Fire-and-forget on the main thread: the result and RemovePage run together there.
            _ = MainThread.InvokeOnMainThreadAsync(() =>
            {
                Log.Information("Symbolcode in Auswahlfenster geklickt.");
                // A null code completes with null, which StartAsync turns into an empty string.
                if (Symbolcode == null)
                    tcs.SetResult(null);
                else
                    tcs.SetResult(Symbolcode.SY);
                if (Schließen)
                    Shell.Current.Navigation.RemovePage(this);
            });
        }
        #endregion Private Methoden

        public void SelectItem(UniversalAuswahlItem itm)
        {
            // An item without a Command does nothing.
            itm.Command?.Execute(null);
        }
    }
}
