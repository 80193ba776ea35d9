/*
 * Shows the active project's points as a pickable list; picking an entry starts staking out that
 * point on the map page and leaves this page. The list loads once, when the page first appears,
 * with an empty search term. After that it changes only through StarteSucheAsync, which this page
 * also gives to its Shell search handler as the iFensterSuche. StarteSucheAsync turns every point
 * into one list entry per Lage, so the selection handler always gets a PunktAuswahlItem whose
 * Punkt carries just the Lage that was picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.XamarinForms.CollectionView;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Formular.FormularSuchen;
using NorbeTiaLT.Formular.ViewCells;
using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.Klassen;
using IXRITRA.XF.Forms.Progress;
using Serilog;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular.Punktlisten
{
    class FormularAltPunktListe : Controls.GsMobileLitePage, iFensterSuche
    {
        private DXCollectionView lstPunkte;

        /// <summary>
        /// Builds the page content; the constructor calls it before anything else, so lstPunkte
        /// exists by the time OnAppearing checks its ItemsSource.
        /// </summary>
        private void ViewLaden()
        {
            Title = "Absteckung";

            lstPunkte = new DXCollectionView()
            {
                Margin = Konstanten.Größen.MarginLinksRechtsUnten,
                VerticalOptions = LayoutOptions.StartAndExpand,
                SelectionMode = SelectionMode.Single,
                BackgroundColor = Konstanten.Farben.ControlHintergrundfarbe,
                ItemTemplate = new DataTemplate(typeof(ctrlPunktAuswahlItemViewCell))
            };

            lstPunkte.SelectionChanged += LstPunkte_SelectionChanged;

            Content = lstPunkte;
        }

        /// <summary>
        /// Reacts only to a non-empty selection and uses just the first item, since the view allows
        /// single selection.
        /// </summary>
        private async void LstPunkte_SelectionChanged(object sender, CollectionViewSelectionChangedEventArgs e)
        {
            if (e.SelectedItems != null)
                if (e.SelectedItems.Any())
                {
                    var unused = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                    {
                        var pkt = (PunktAuswahlItem)e.SelectedItems[0];
                        FormularKarte.Current.PunktAbstecken(pkt.Punkt);
                        // Clearing the selection lets the same row be tapped again later; the
                        // SelectionChanged that this raises has no selected items, so the Any()
                        // check skips it.
                        lstPunkte.SelectedItem = null;

                        await Shell.Current.Navigation.PopAsync();
                    });

                }
        }

        public FormularAltPunktListe()
        {
            ViewLaden();
            // Passes this page as the iFensterSuche to the FenstersuchHandler, with "PNR..." as
            // its first argument.
            Shell.SetSearchHandler(this, new FenstersuchHandler("PNR...", this));
        }

        protected override void OnAppearing()
        {
            if (!DesignMode.IsDesignModeEnabled)
            {
                // Loads only while ItemsSource is still unset, so coming back to the page keeps
                // the last search result; the designer skips loading altogether.
                if (lstPunkte.ItemsSource == null)
                {
                    var unused = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                    {
                        await StarteSucheAsync("");
                    });
                }
            }
        }

        /// <summary>
        /// frmProgress sits in a using block, so it is disposed once ItemsSource is set, or when a
        /// query throws.
        /// </summary>
        public async Task StarteSucheAsync(string Suchbegriff)
        {
            using (var frmp = new frmProgress())
            {
                frmp.Titel = "Suche Punkte...";
                List<Punkt> Punkte;
                // An empty or whitespace-only term loads every point; any other term goes to
                // LikeAsync.
                if (string.IsNullOrWhiteSpace(Suchbegriff))
                {
                    Punkte = await Projektmanager.Instanz.AktivesProjekt.Punkte.GetAllAsync();
                }
                else
                {
                    Punkte = await Projektmanager.Instanz.AktivesProjekt.Punkte.LikeAsync(Suchbegriff);
                }

                // Sorts by PNR left-padded with zeros to 15 characters, so "2" becomes
                // "000000000000002" and comes before "10"; a PNR longer than 15 characters is not
                // padded.
                Punkte = Punkte.OrderBy(x => x.PNR.PadLeft(15, '0')).ToList();
                List<PunktAuswahlItem> lst = new List<PunktAuswahlItem>();

                foreach (Punkt p in Punkte)
                {
                    // Only Lagen whose PunktId matches the point count, and each one becomes its
                    // own entry; a point with no matching Lage gets no entry.
                    foreach (Lage l in p.Lagen.Where(l => l.PunktId == p.ID).ToArray())
                    {
                        PunktAuswahlItem itm = new PunktAuswahlItem
                        {
                            Lage = l,
                            Punkt = p
                        };
                        // This checks the count of all Lagen, not only the matching ones. For a
                        // point with two Lagen, each entry gets the result of KopieAsync with its
                        // Lagen reduced to that entry's Lage. A point with one Lage keeps the
                        // loaded Punkt object.
                        if (p.Lagen.Count > 1)
                        {
                            itm.Punkt = await itm.Punkt.KopieAsync();
                            itm.Punkt.Lagen.Clear();
                            itm.Punkt.Lagen.Add(itm.Lage);
                        }
                        lst.Add(itm);
                    }
                }
                lstPunkte.ItemsSource = lst;
            }
        }
    }
}
