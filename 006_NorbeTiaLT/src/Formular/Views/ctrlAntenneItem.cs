/*
 * Renders one GNSS profile as a tappable row that expands to show select, edit and delete buttons.
 * Every instance subscribes to one static close event, so a tap collapses all rows before the
 * tapped row opens and SelectedItem points to it. The buttons forward to
 * FormularAntennenAuswahl.Instanz: selecting passes the bound profile, editing runs a dialog and
 * hands its result back, deleting passes the profile ID. Dispose removes the instance from the
 * static event, which otherwise keeps a reference to it.
 */
using NorbeTia.Treiber.Zugangsprofile;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Formular.Profil;
using Serilog;
using System;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular.Views
{
    public class ctrlAntenneItem : ContentView, IDisposable
    {
        #region declarations
        //Grids
        private Grid gridButtonRaster = new Grid();

        // Button
        private GsMobileButton btnAuswählen;
        private GsMobileButton btnBearbeiten;
        private GsMobileButton btnLöschen;

        //Logger
        private ILogger _log = App.Log.ForContext<ctrlAntenneItem>();

        //Commands
        private static event EventHandler CloseAntenneItemEvent;

        #endregion
        #region properties

        public static void RaiseCloseAntenneItem()
        {
            // The sender is the type, not an instance, because the event is static.
            CloseAntenneItemEvent?.Invoke(typeof(ctrlAntenneItem), EventArgs.Empty);
        }

        /// <summary>
        /// Set by Aufklappen and cleared by Zuklappen. Because the close event runs Zuklappen on
        /// every row, raising it leaves this null until a row expands again.
        /// </summary>
        public static ctrlAntenneItem SelectedItem { get; private set; } = null;
        /// <summary>
        /// Falls back to a new GNSSProfil when nothing is bound, so callers such as the log lines
        /// get an object instead of null.
        /// </summary>
        public GNSSProfil Context
        {
            get
            {
                if (BindingContext == null)
                    return new GNSSProfil();
                return (GNSSProfil)BindingContext;
            }
        }
        #endregion
        #region ctor
        public ctrlAntenneItem()
        {
            InitializizeComponents();

            CloseAntenneItemEvent += ZuklappenEventHandler;

            // A null context passes, because casting null to a class succeeds; any non-GNSSProfil
            // object is rethrown as InvalidCastException with a German message.
            BindingContextChanged += (o, e) =>
            {
                try
                {
                    GNSSProfil p = (GNSSProfil)BindingContext;
                }
                catch (Exception)
                {
                    throw new InvalidCastException("Der BindingContext von ctrlAntenneItem aktzeptiert nur Objekte vom Typ GNSSProfil.");
                }
            };
        }




        #endregion
        #region object functions
        #region init

        private void InitializizeComponents()
        {
            // Row 0 holds the profile name at standard button height; row 1 is Auto and is sized
            // by the button grid.
            Grid gridContainer = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                ColumnDefinitions = {
                    new ColumnDefinition()
                    {
                        Width = GridLength.Star
                    }
                },
                RowDefinitions =
                {
                  new RowDefinition()
                   {
                        Height = Klassen.Konstanten.Größen.StandardButton
                    },
                   new RowDefinition()
                   {
                       Height = GridLength.Auto
                   }
                }
            };

            // 2x2 layout: Auswählen fills the top row across both columns, while Bearbeiten and
            // Löschen share the bottom row.
            gridButtonRaster = new Grid()
            {
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition()
                    {
                        Height = Klassen.Konstanten.Größen.StandardButton
                    },
                    new RowDefinition()
                    {
                        Height = Klassen.Konstanten.Größen.StandardButton
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                    {
                        Width = GridLength.Star
                    },
                    new ColumnDefinition()
                    {
                        Width = GridLength.Star
                    }
                }
            };

            GsMobileLiteLabel lbl = new GsMobileLiteLabel(NamedSize.Medium);
            // nameof yields the plain string "Bezeichnung", so the label binds to that property of
            // the bound GNSSProfil.
            lbl.SetBinding(Label.TextProperty, nameof(Context.Bezeichnung));
            lbl.VerticalOptions = LayoutOptions.Center;
            lbl.Margin = new Thickness(15, 5, 5, 0);

         

            btnAuswählen = new GsMobileButton(Klassen.Konstanten.Farben.Grün)
            {
                Text = Klassen.Konstanten.Texte.AllgemeinAuswählen,
            };

            btnBearbeiten = new GsMobileButton(Klassen.Konstanten.Farben.Orange)
            {
                Text = Klassen.Konstanten.Texte.AllgemeinBearbeiten
            };


            btnLöschen = new GsMobileButton(Klassen.Konstanten.Farben.Rot)
            {
                Text = Klassen.Konstanten.Texte.AllgemeinLöschen
            };

            btnAuswählen.Clicked += BtnAuswählen_Clicked;
            btnBearbeiten.Clicked += BtnBearbeiten_Clicked;
            btnLöschen.Clicked += BtnLöschen_Clicked;
            // Children.Add takes the column before the row, so (0,1) is bottom-left and (1,1) is
            // bottom-right.
            gridButtonRaster.Children.Add(btnAuswählen, 0, 0);
            gridButtonRaster.Children.Add(btnBearbeiten, 0, 1);
            gridButtonRaster.Children.Add(btnLöschen, 1, 1);

            Grid.SetColumnSpan(btnAuswählen, 2);

            gridButtonRaster.IsVisible = false;

            gridContainer.Children.Add(lbl, 0, 0);
            gridContainer.Children.Add(gridButtonRaster, 0, 1);
            Content = gridContainer;

            TapGestureRecognizer tab = new TapGestureRecognizer();
            tab.Tapped += Tab_Tapped;
            GestureRecognizers.Add(tab);
        }

        #endregion
        #region events

        private void BtnAuswählen_Clicked(object sender, EventArgs e)
        {
            FormularAntennenAuswahl.Instanz.SelectProfil(Context);
            _log.Information("GNSS Profil "+ Context.Bezeichnung + " ausgewählt.");

        }

        /// <summary>
        /// Runs on the joinable task factory, so the click handler returns at once. The dialog gets
        /// the object returned by Context.Kopieren, and only a true result passes that object to
        /// UpdateProfile. The row is closed while the dialog is open and reopened afterwards in
        /// both outcomes.
        /// </summary>
        private void BtnBearbeiten_Clicked(object sender, EventArgs e)
        {
            Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                _log.Information("Starte GNSS Profil bearbeitung.");
                GNSSProfil profil = Context.Kopieren();

                Zuklappen();
                var erg = await new frmProfilbearbeiten(profil).ShowDialogAsync();
                if (erg)
                {
                    FormularAntennenAuswahl.Instanz.UpdateProfile(profil);
                    _log.Information("GNSS Profil bearbeitung erfolgreich.");
                }
                else
                {
                    _log.Information("GNSS Profil bearbeitung abgebrochen.");
                }
                Aufklappen();
            });
        }

        private void BtnLöschen_Clicked(object sender, EventArgs e)
        {
            // Collapses every row, this one included, before the removal starts.
            RaiseCloseAntenneItem();

            Klassen.Konstanten.JoinableTaskFactory.RunAsync( ProfilEntfernenAsync );
            _log.Information("GNSS Profil "+Context.Bezeichnung + " löschen erfolgreich.");
        }

        /// <summary>
        /// A tap on an expanded row does nothing, so its buttons stay usable. Taps are also ignored
        /// while the parent collection allows drag and drop. Otherwise all rows close and this one
        /// opens.
        /// </summary>
        private void Tab_Tapped(object sender, EventArgs e)
        {
            //Ignorieren wenn Item nicht zugeklappt ist.
            if (gridButtonRaster.IsVisible)
                return;

            //Ignorieren wenn Parent Collection im DragDrop modus ist.
            if (((FormularAntennenAuswahl)FormularAntennenAuswahl.Instanz).CollectionView_AllowDragDropItems)
                return;

            RaiseCloseAntenneItem();
            Aufklappen();
        }

        private void ZuklappenEventHandler(object o, EventArgs e) => Zuklappen();

        #endregion
        #region Helpers
        private void Zuklappen()
        {
            SelectedItem = null;
            gridButtonRaster.IsVisible = false;
        }
        private void Aufklappen()
        {
            SelectedItem = this;
            gridButtonRaster.IsVisible = true;
        }
        #endregion
        #endregion
        #region IDisposable
        /// <summary>
        /// Detaches only from the static close event.
        /// </summary>
        public void Dispose()
        {
            CloseAntenneItemEvent -= ZuklappenEventHandler;
        }

        /// <summary>
        /// Uses Context.ID, which is read from whatever profile is bound when the task runs.
        /// </summary>
        private async System.Threading.Tasks.Task ProfilEntfernenAsync() 
        {
            await FormularAntennenAuswahl.Instanz.RemoveProfileAsync(Context.ID);
        }
        #endregion
    }
}
