/*
 * Lists the stored APN profiles and lets the user add, open, duplicate or delete them. Each time
 * the page appears, ProfileLaden rebuilds the single table section from the profile store, with
 * one TextCell per profile and that profile as the cell's BindingContext. The menu and tap
 * handlers get back from the cell to that profile. Opening and creating both push the edit page
 * with the profile object itself, so edits there change that instance.
 */
using NorbeTiaLT.Formular.Profil.APN;
using NorbeTiaLT.Klassen;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using static NorbeTiaLT.Einstellungen.Konstanten;
using static NorbeTiaLT.Klassen.Konstanten.Farben;
using static NorbeTiaLT.Klassen.Konstanten.Größen;
using static NorbeTiaLT.Klassen.Konstanten.Icons;

namespace NorbeTiaLT.Formular.Profil.APN
{
    class frmAPNProfilsammlungen : Controls.GsMobileLitePage
    {
        /// <summary>
        /// Gewähltes APN-Profil
        /// </summary>
        public NorbeTia.Treiber.Zugangsprofile.APNProfil GewähltesProfil;
        /// <summary>
        /// The table's only section, captured inside the TableRoot initializer so that ProfileLaden
        /// and the delete handler can clear, fill and remove rows later.
        /// </summary>
        private TableSection SektionProfile;

        /// <summary>
        /// APN-Profilsammlung
        /// </summary>
        public frmAPNProfilsammlungen()
        {
            // Bezeichung setzten
            Title = "APN-Profilsammlung";

            // Neu-Tool-Button für neues APN-Profil
            ToolbarItems.Add(new ToolbarItem("Neues Profil anlegen", null, () => Konstanten.JoinableTaskFactory.RunAsync(async () => await NeuesProfilAnlagenAsync())));

            // Layout für Header-Image und TableView
            var ll = new StackLayout();
            ll.Children.Add(new Image()
            {
                Source = HeaderProfilsammlung,
            });

            var tvv = new TableView()
            {
                RowHeight = StandardRowHeight,
                Intent = TableIntent.Settings,
                Root = new TableRoot("Profil-Einstellungen")
                {
                    (SektionProfile = new TableSection("Angelegte Profile")),
                }
            };

            SektionProfile.Clear();
            ll.Children.Add(tvv);

            Content = new ScrollView()
            {
                Content = ll
            };
        }

        /// <summary>
        /// Reloading on every appearance refreshes the rows after returning from the edit page.
        /// </summary>
        protected override void OnAppearing()
        {
            ProfileLaden();
        }

        private void ProfileLaden()
        {
            SektionProfile.Clear();
            // Profile anzeigen
            if (Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.Count() > 0)
            {
                foreach (var p in Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.FindAll())
                {
                    var loCtx = new TextCell();
                    // Both menu items carry the cell itself as CommandParameter; their handlers
                    // cast it back to TextCell and read the profile from its BindingContext.
                    var m = new MenuItem() { CommandParameter = loCtx, Text = "Profil löschen", IsDestructive = false };
                    m.Clicked += Mnu_Clicked;
                    loCtx.ContextActions.Add(m);

                    m = new MenuItem() { CommandParameter = loCtx, Text = "Profil duplizieren", IsDestructive = false };
                    m.Clicked += Mnu2_Clicked;
                    loCtx.ContextActions.Add(m);

                    loCtx.TextColor = TextFarbeHell;
                    loCtx.BindingContext = p;
                    loCtx.Text = p.Bezeichnung;
                    loCtx.Tapped += Itm_Tapped;
                    SektionProfile.Add(loCtx);
                }
            }
            else
            {
                // The placeholder row has no BindingContext, Tapped handler or menu items, so
                // tapping or long-pressing it does nothing.
                var loCtx = new TextCell();
                loCtx.TextColor = TextFarbeHell;
                loCtx.Text = "Sie haben noch keine Profile angelegt";
                SektionProfile.Add(loCtx);
            }
        }

        private void Mnu_Clicked(object sender, EventArgs e) => Konstanten.JoinableTaskFactory.RunAsync(async () =>
        {
            var mi = ((MenuItem)sender);
            // On confirmation the row is removed from the table and the profile from the store.
            if (await DisplayAlert(string.Empty, $"Profil '{((TextCell)mi.CommandParameter).Text}' löschen?", JA, NEIN))
            {
                // Only this row is removed, without a reload. Deleting the last profile therefore
                // leaves the section empty until ProfileLaden runs on the next appearance.
                SektionProfile.Remove((TextCell)mi.CommandParameter);
                Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.Delete(((NorbeTia.Treiber.Zugangsprofile.APNProfil)((TextCell)mi.CommandParameter).BindingContext).ID);
            }
        });

        private void Mnu2_Clicked(object sender, EventArgs e)
        {
            var quelle = (NorbeTia.Treiber.Zugangsprofile.APNProfil)((TextCell)((MenuItem)sender).CommandParameter).BindingContext;
            var neu = new NorbeTia.Treiber.Zugangsprofile.APNProfil();
            neu.Bezeichnung = quelle.Bezeichnung + " - Kopie";
            neu.APN = quelle.APN;
            neu.Benutzername = quelle.Benutzername;
            // The ID is set to 0 instead of taking the source's ID, so Upsert is not aimed at the
            // source record. For a source named Büro, the copy is named Büro - Kopie.
            neu.ID = 0;
            neu.Kennwort = quelle.Kennwort;
            neu.PIN = quelle.PIN;
            Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.Upsert(neu);
            // Unlike delete, no row is added by hand, so this reload is what shows the copy.
            ProfileLaden();
        }

        private void Itm_Tapped(object sender, EventArgs e)
        {
            if (sender != null)
                if (((TextCell)sender).BindingContext != null)
                {
                    // The tapped profile is kept in the public GewähltesProfil field and handed to
                    // the edit page as the same object; the page is pushed without animation.
                    GewähltesProfil = (NorbeTia.Treiber.Zugangsprofile.APNProfil)((TextCell)sender).BindingContext;
                    // APN-Profil bearbeiten
                    Konstanten.JoinableTaskFactory.RunAsync(async () => await Shell.Current.Navigation.PushAsync(new frmAPNProfilbearbeiten(GewähltesProfil), false));
                }
        }

        private async Task NeuesProfilAnlagenAsync()
        {
            // Neues APN-Profil anlegen
            var p = new NorbeTia.Treiber.Zugangsprofile.APNProfil();
            // The number is the current count plus one: with two profiles stored, the new one is
            // named APN Profil 3. After a deletion, a name already in use can come out again.
            p.Bezeichnung = $"APN Profil {Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.Count() + 1}";

            // The profile is stored before the edit page opens, so it stays in the store under
            // this default name even if the user leaves without editing.
            Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.Upsert(p);

            // APN-Profil bearbeiten
            await Shell.Current.Navigation.PushAsync(new frmAPNProfilbearbeiten(p), false);
        }
    }
}
