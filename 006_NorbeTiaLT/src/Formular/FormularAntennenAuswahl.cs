/*
 * Shows the stored GNSS antenna profiles as a single-instance page where the user can pick,
 * create, duplicate, reorder, update and delete them. Every change is made both in the bound
 * ObservableCollection and in the project's global GNSS profile store, so the list and the store
 * stay in step. The list position is kept in each profile's Index field: LoadProfiles reads the
 * store ordered by Index, and UpdateIndex writes the current list order back after adds, removals
 * and drag sorting. A choice is returned through SelectProfil, which sets AusgewählteAntenne and
 * DialogResult and then closes the page that ShowDialogAsync is awaiting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.XamarinForms.CollectionView;
using NorbeTia.Treiber.Zugangsprofile;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Formular.Profil;
using NorbeTiaLT.Formular.Views;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.XF;
using IXRITRA.XF.Controls;
using Serilog;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular
{
    internal class FormularAntennenAuswahl: GsMobileLitePage, IDisposable
    {
        #region Felder

        /// <summary>
        /// Shared page instance, created on first access of Instanz and cleared by Dispose so the
        /// next access builds a new page.
        /// </summary>
        private static FormularAntennenAuswahl _instanz = null;
        private readonly ILogger _log = App.Log.ForContext<FormularAntennenAuswahl>();
        ToolbarItem _btnSortierungEinAusschalten;
        DXCollectionView _collectionView;
        ObservableCollection<GNSSProfil> _items;
        #endregion

        #region Konstruktor

        public static FormularAntennenAuswahl Instanz
        {
            get
            {
                return _instanz ?? (_instanz = new FormularAntennenAuswahl());
            }
        }
        public GNSSProfil AusgewählteAntenne { get; private set; }

        /// <summary>
        /// Tells callers whether drag sorting is switched on at the moment.
        /// </summary>
        public bool CollectionView_AllowDragDropItems => _collectionView.AllowDragDropItems;

        private FormularAntennenAuswahl()
        {
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            this.Title = Texte.GNSSAntenne;

            var btn = new GsFloatingActionButtonExtended(Konstanten.Icons.Plus.Hell, Texte.GNSSProfilAnlegen, Farben.TextFarbeHell, Farben.Grün, Farben.Schwarz);
            // The async work is started through the JoinableTaskFactory, so the click handler
            // returns at once and does not wait for the edit dialog.
            btn.Clicked += (object o, EventArgs e) => Konstanten.JoinableTaskFactory.RunAsync(async () => { await NewProfileAsync(); });
            btn.Padding = new Thickness(8);

            Grid grid = new Grid();
            grid.Margin = new Thickness(0);
            // The header image gets its own Auto-height row only when header graphics are enabled,
            // which moves the list into row 1 instead of row 0.
            if (Funktionen.HeaderGrafikVerwenden())
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                var img = new Image();
                img.BackgroundColor = Farben.Rot;
                img.Source = Icons.HeaderProfilsammlung;
                grid.Children.Add(img);
            }

            _btnSortierungEinAusschalten = new ToolbarItem { Text = "Sortierung einschalten", Order = ToolbarItemOrder.Secondary };
            _btnSortierungEinAusschalten.Clicked += BtnSortierungEinAusschalten_Clicked;

            ToolbarItems.Add(_btnSortierungEinAusschalten);

            #region Items anzeigen

            _items = new ObservableCollection<GNSSProfil>();
            LoadProfiles();

            _collectionView = new DXCollectionView
            {
                ItemTemplate = new DataTemplate(typeof(ctrlAntenneItem)),
                ItemsSource = _items,
                DisplayMember = nameof(GNSSProfil.Bezeichnung),
                Orientation = DevExpress.XamarinForms.CollectionView.LayoutOrientation.Vertical,
                BackgroundColor = Konstanten.Farben.ControlHintergrundfarbe,
                SelectionMode = Xamarin.Forms.SelectionMode.Single,
                AllowDragDropItems = false,
                Margin = new Thickness(10)
            };

            _collectionView.DragItem += Lst_DragItem;

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            // The list and the floating button go into the same last row, so the button sits on
            // top of the list rather than below it.
            grid.Children.Add(_collectionView, 0, grid.RowDefinitions.Count() - 1);
            grid.Children.Add(btn, 0, grid.RowDefinitions.Count() - 1);


            #endregion

            this.Content = grid;

            // Duplicating works on the item selected in ctrlAntenneItem and not on the list's own
            // selection.
            ToolbarItems.Add(new ToolbarItem { Text = Konstanten.Texte.AllgemeinDuplizieren, Command = new Command(() => BtnDublizieren_ClickedAsync(null, null)) });

        }

        private void LoadProfiles()
        {
            _items.Clear();
            // Ordering by Index restores the order last saved by UpdateIndex.
            foreach (var c in Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.GNSSProfile.FindAll().OrderBy(x => x.Index))
                _items.Add(c);
        }

        /// <summary>
        /// Toggles drag sorting; switching it off first saves the dragged order, because only
        /// UpdateIndex writes the new positions to the store.
        /// </summary>
        private void BtnSortierungEinAusschalten_Clicked(object sender, EventArgs e)
        {
            if (_collectionView.AllowDragDropItems)
            {
                UpdateIndex();
                _collectionView.AllowDragDropItems = false;
                _btnSortierungEinAusschalten.Text = Texte.SortierungEinschalten;
                return;
            }

            // Any open list item is closed before dragging is enabled.
            ctrlAntenneItem.RaiseCloseAntenneItem();
            _collectionView.AllowDragDropItems = true;

            _btnSortierungEinAusschalten.Text = Texte.SortierungAusschalten;

            IXRITRA.XF.UserDialogs.UserDialogs.Instance.Toast(Konstanten.Texte.SortierungInfo, TimeSpan.FromSeconds(5));
        }
        #region Drag und Drop

        private void Lst_DragItem(object sender, DevExpress.XamarinForms.CollectionView.DragItemEventArgs e)
        {
            // Any item may be dragged; dragging itself only happens while AllowDragDropItems is
            // true.
            e.Allow = true;
        }


        #endregion
        #endregion

        #region Public Methoden
        /// <summary>
        /// Reloads from the store before showing, so the list reflects changes made while the page
        /// was not shown, then returns the base dialog result, which SelectProfil sets to true.
        /// </summary>
        public async Task<bool> ShowDialogAsync()
        {
            this.Appearing += FormularAntennenAuswahl_Appearing;
            this.LoadProfiles();

            bool showDialog = await base.ShowDialogAsync();

            return showDialog;
        }


        #endregion
        #region Private Methoden

        private bool autoNewActive = false;

        private void FormularAntennenAuswahl_Appearing(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                // The flag stops a second run while one is still awaiting the edit dialog, and the
                // reload re-checks the store before a new profile is offered.
                if (_items.Count == 0 && !autoNewActive)
                {
                    autoNewActive = true;
                    LoadProfiles();

                    if (_items.Count == 0)
                        await NewProfileAsync();

                    // Reset after the dialog, so that a later Appearing with an empty list can
                    // offer a new profile again.
                    autoNewActive = false;

                }
            });
        }

        private async Task BtnDublizieren_ClickedAsync(object sender, EventArgs e)
        {
            var source = ctrlAntenneItem.SelectedItem;
            if (source == null)
            {
                await DisplayAlert(string.Empty, "Bitte wählen sie zuerst ein Profil aus.", Texte.AllgemeinOK);
                return;
            }

            // The copy is added like a new profile, so it gets a fresh ID and is placed at the top
            // of the list.
            GNSSProfil newP = source.Context.Kopie();

            ctrlAntenneItem.RaiseCloseAntenneItem();

            Instanz.AddProfile(newP);
            _log.Information("GNSS Profil " + newP.Bezeichnung + " dupliziert erfolgreich.");

        }


        public void SelectProfil(GNSSProfil profil)
        {
            AusgewählteAntenne = profil;
            DialogResult = true;
            this.Close();
        }

        public async Task NewProfileAsync()
        {
            GNSSProfil newP = new GNSSProfil();
            // The default name uses the stored profile count plus one; with 2 stored profiles the
            // number passed into the format text is "3".
            newP.Bezeichnung = string.Format(Konstanten.Texte.VerbindungGNSSProfilBezeichnung, (Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.GNSSProfile.Count() + 1).ToString());

            _log.Information("Neues GNSS Profil anlegen");
            // The profile is stored only if the edit dialog returns true; on cancel nothing is
            // added.
            if (await new frmProfilbearbeiten(newP).ShowDialogAsync())
            {
                AddProfile(newP);
                _log.Information("Neues GNSS Profil anlegen erfolgreich.");
            }
            else
                _log.Information("Neues GNSS Profil anlegen abgebrochen.");
        }

        public void AddProfile(GNSSProfil profil)
        {
            // The ID is taken before inserting, so the new profile is not yet part of the store's
            // maximum.
            profil.ID = getNextProfileID();

            Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.GNSSProfile.Insert(profil);
            // Inserting at position 0 and renumbering gives the new profile Index 0 and moves
            // every other profile down by one.
            _items.Insert(0, profil);
            UpdateIndex();
        }
        public void UpdateProfile(GNSSProfil profil)
        {
            // Profiles are matched by ID; if the ID is not in the list, neither the list nor the
            // store is changed.
            GNSSProfil p_tmp = _items.Where(x => x.ID == profil.ID).FirstOrDefault();
            if (p_tmp == null)
                return;

            int index = _items.IndexOf(p_tmp);
            _items.Remove(p_tmp);

            // The replacement goes into the old position so the order and Index do not change.
            _items.Insert(index, profil);

            Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.GNSSProfile.Update(profil);

            // The connection page keeps its own reference to the current antenna, which is swapped
            // for the new object here so it does not go on using old data.
            if (FormularVerbindungZurAntenne.Instanz.aktuelleAntenne?.ID == profil.ID)
                FormularVerbindungZurAntenne.Instanz.aktuelleAntenne = profil;
        }

        public async Task RemoveProfileAsync(int ID)
        {
            GNSSProfil p = _items.Where(x => x.ID == ID).FirstOrDefault();

            if (p == null)
                return;

            // Nothing is removed unless the user confirms.
            if (!await DisplayAlert(string.Empty, "Wollen Sie das Profil " + p.Bezeichnung + " wirklich löschen?", Texte.AllgemeinOK, Texte.AllgemeinAbbruch)) return;

            _items.Remove(p);

            Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.GNSSProfile.Delete(p.ID);

            // The connection page must not keep a deleted profile as its current antenna.
            if (FormularVerbindungZurAntenne.Instanz.aktuelleAntenne?.ID == p.ID)
                FormularVerbindungZurAntenne.Instanz.aktuelleAntenne = null;

            // Renumbering closes the gap; after removing the profile at Index 1 of three, the last
            // one moves from 2 to 1.
            UpdateIndex();

        }

        /// <summary>
        /// Returns one more than the highest stored ID, for example IDs 3 and 7 give 8; an empty
        /// store gives -1, so IDs then run -1, 0, 1 and so on.
        /// </summary>
        private int getNextProfileID()
        {
            var p = Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.GNSSProfile.FindAll().OrderByDescending(x => x.ID).FirstOrDefault();
            if (p == null)
                return -1;
            else
                return p.ID + 1;
        }

        private void UpdateIndex()
        {
            // Each profile is written to the store, so one call makes as many updates as there are
            // items in the list.
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].Index = i;
                Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.GNSSProfile.Update(_items[i]);
            }
        }
        #endregion

        public void Dispose()
        {
            _instanz = null;
        }
    }
}
