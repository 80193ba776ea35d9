/*
 * Lists the Berechnungsschritte of the project's active calculation and shows the picked step on
 * the map page. A single ObservableCollection is bound to the list once in the constructor.
 * Loading only clears and refills that collection, which happens on every appearance and on
 * pull-to-refresh. The static Current points to the most recently constructed instance.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using DevExpress.XamarinForms.CollectionView;
using NorbeTiaLT.KartenZeichnen;
using IXRITRA.Logging;
using Serilog;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Formular.ViewCells;

namespace NorbeTiaLT.Formular.Punktlisten
{
    class FormularNeuPunktListe : GsMobileLitePage
    {
        /// <summary>
        /// Set in the constructor, so it refers to the last FormularNeuPunktListe that was created.
        /// </summary>
        public static FormularNeuPunktListe Current;

        private DXCollectionView listePunkte;

        ILogger _log = App.Log.ForContext<FormularNeuPunktListe>();

        /// <summary>
        /// The only collection ever bound as ItemsSource; refills change it in place instead of
        /// replacing it.
        /// </summary>
        private ObservableCollection<Berechnungsschritt> _lstPunktauswahl = new ObservableCollection<Berechnungsschritt>();
        public ObservableCollection<Berechnungsschritt> lstPunktauswahl
        {
            get { return _lstPunktauswahl; }
        }

        public FormularNeuPunktListe()
        {
            Current = this;

            Title = "NEU-Punkte";
            listePunkte = new DXCollectionView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                SelectionMode = SelectionMode.Single,
                BackgroundColor = Konstanten.Farben.ControlHintergrundfarbe
            };

            listePunkte.SelectionChanged += LstPunkte_SelectionChanged;
            listePunkte.ItemTemplate = new DataTemplate(typeof(ctrlBerechnungschrittAuswahlItemViewCell));
            listePunkte.ItemsSource = lstPunktauswahl;
            listePunkte.Margin = Konstanten.Größen.MarginLinksRechtsUnten;
            listePunkte.IsPullToRefreshEnabled = true;
            listePunkte.PullToRefresh += LstPunkte_PullToRefresh;

            Content = listePunkte;
        }

        /// <summary>
        /// Reloads the steps for the calculation that is active at that moment, in the order GetAll
        /// returns them, without the P1 sort used in OnAppearing; IsRefreshing is then reset to end
        /// the pull-to-refresh indicator.
        /// </summary>
        private void LstPunkte_PullToRefresh(object sender, EventArgs e)
        {
            var unused = Konstanten.JoinableTaskFactory.RunAsync(async () => {
#pragma warning disable CS0618 // Typ oder Element ist veraltet
                lstPunktauswahl.Clear();
#pragma warning restore CS0618 // Typ oder Element ist veraltet
                var erg = await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Projektmanager.Instanz.AktiveBerechnung);
                foreach (var itm in erg)
                {
#pragma warning disable CS0618 // Typ oder Element ist veraltet
                    lstPunktauswahl.Add(itm);
#pragma warning restore CS0618 // Typ oder Element ist veraltet
                }

                listePunkte.IsRefreshing = false;
            });
        }

        /// <summary>
        /// All handling runs inside the joinable task, between TraceStart and TraceStop.
        /// </summary>
        private void LstPunkte_SelectionChanged(object sender, CollectionViewSelectionChangedEventArgs e)
        {
            Microsoft.VisualStudio.Threading.JoinableTask unused = Konstanten.JoinableTaskFactory.RunAsync(async () => {
                _log.TraceStart("LstPunkte_SelectionChanged");

                if (e.SelectedItems != null)
                    if (e.SelectedItems.Any())
                    {
                        Berechnungsschritt itm = (Berechnungsschritt)e.SelectedItems[0];

                        // A step whose Werte is null is only logged and the page stays open;
                        // otherwise the step goes to the map page and this page is popped from the
                        // Shell navigation stack.
                        if (itm != null && itm.Werte != null)
                        {
                            FormularKarte.Current.BerechnungsschrittAnzeigen(itm);
                            await ((Xamarin.Forms.NavigableElement)Xamarin.Forms.Shell.Current).Navigation.PopAsync();
                        }
                        else
                        {
                            _log.Information($"Selektierter Punkt beinhaltet keine [Werte]");
                        }
                    }

                _log.TraceStop("LstPunkte_SelectionChanged");
            });

        }

        /// <summary>
        /// Clears and refills the list each time the page appears, using the calculation that is
        /// active at that point.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                var unused = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                { 
#pragma warning disable CS0618 // Typ oder Element ist veraltet
                    lstPunktauswahl.Clear();
#pragma warning restore CS0618 // Typ oder Element ist veraltet
                    List<Berechnungsschritt> lstPunkte = await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Projektmanager.Instanz.AktiveBerechnung);
                    // Sorted by zero-padded point number, so "2" comes before "10"; a step with
                    // null Werte or P1 sorts first.
                    foreach (Berechnungsschritt itm in lstPunkte.OrderBy(x => x.Werte?.P1?.PadLeft(15, '0')).ToList())
                    {
#pragma warning disable CS0618 // Typ oder Element ist veraltet
                        lstPunktauswahl.Add(itm);
#pragma warning restore CS0618 // Typ oder Element ist veraltet
                    }
                });
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private void FrmMesse_Disappearing(object sender, EventArgs e)
        {
            var unused = Konstanten.JoinableTaskFactory.RunAsync(async () => {
#pragma warning disable CS0618 // Typ oder Element ist veraltet
                lstPunktauswahl.Clear();
#pragma warning restore CS0618 // Typ oder Element ist veraltet
                var erg = await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Projektmanager.Instanz.AktiveBerechnung);
                foreach (var itm in erg)
                {
#pragma warning disable CS0618 // Typ oder Element ist veraltet
                    lstPunktauswahl.Add(itm);
#pragma warning restore CS0618 // Typ oder Element ist veraltet
                }
            });
        }
    }
}
