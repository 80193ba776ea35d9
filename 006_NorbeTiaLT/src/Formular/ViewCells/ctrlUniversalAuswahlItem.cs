/*
 * Builds a generic list row for a UniversalAuswahlItem. It shows an icon and a name, a hidden
 * button grid for select, edit and delete, and an optional separator shown when the entry starts a
 * group. A tap first closes every open row through a static event that all instances share. It
 * then either opens this row's buttons, when the entry has commands, or selects the entry directly
 * through the hosting page. The static SelectedItem tracks the row that is currently open. Each
 * instance subscribes to the static event in its constructor, and only Dispose removes that
 * subscription.
 */
using NorbeTiaLT.Controls;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using System;
using System.Linq;
using Xamarin.Forms;
using GsControls=IXRITRA.XF.Controls;
using Serilog;

namespace NorbeTiaLT.Formular.ViewCells
{
  class ctrlUniversalAuswahlItem : ContentView
    {

        /// <summary>
        /// Shared by all rows. It is set to the row whose buttons were opened last and cleared
        /// whenever any row collapses.
        /// </summary>
        public static ctrlUniversalAuswahlItem SelectedItem = null;


        private GsControls.GsLabel lblBezeichnung;
        private GsMobileButton btnAuswählen;
        private GsMobileButton btnBearbeiten;
        private GsMobileButton btnLöschen;
        private GsMobileButton btnDuplizieren;
        private StackLayout pnlStartGroupSeparator;
        ILogger _log = App.Log.ForContext<ctrlUniversalAuswahlItem>();

        /// <summary>
        /// Static event. Every constructed row stays in its subscriber list until Dispose, so each
        /// raise collapses all of them and keeps them referenced.
        /// </summary>
        private static event EventHandler CloseUniversalAuswahlItemEvent;
        public static void RaiseCloseItem()
        {  
            // The sender is the type object, because the event is not tied to one instance.
            CloseUniversalAuswahlItemEvent?.Invoke(typeof(ctrlUniversalAuswahlItem), EventArgs.Empty);
        }


        /// <summary>
        /// Direct cast: it yields null when there is no context and throws InvalidCastException
        /// when the context has another type.
        /// </summary>
        public UniversalAuswahlItem Context => (UniversalAuswahlItem)BindingContext;

        /// <summary>
        /// Parameterless form, for use as a template; the icon gets no white backing.
        /// </summary>
        public ctrlUniversalAuswahlItem() : this(false) { }
        Grid gridButtonRaster = new Grid();
        Grid gridMain = new Grid();  
        public ctrlUniversalAuswahlItem(bool ImgOnWhiteBackground)
        {
            CloseUniversalAuswahlItemEvent += ZuklappenEventHandler;
            
            Margin = new Thickness(5, 5, 5, 0);

            gridMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = Größen.FirstColumenWidth });
            gridMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

            // Row 0 holds the icon and the name at the standard button height. Row 1 takes the
            // height of the button grid, and row 2 holds the group separator.
            gridMain.RowDefinitions.Add(new RowDefinition() { Height = Größen.StandardButton});
            gridMain.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            gridMain.RowDefinitions.Add(new RowDefinition());

            gridButtonRaster.Margin = new Thickness(5);
            gridButtonRaster.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Two equal columns by two button-height rows: select spans the top row, and edit and
            // delete share the bottom row.
            gridButtonRaster.RowDefinitions.Add(new RowDefinition() { Height = Größen.StandardButton });
            gridButtonRaster.RowDefinitions.Add(new RowDefinition() { Height = Größen.StandardButton });
            gridButtonRaster.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star});
            gridButtonRaster.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star});



            lblBezeichnung = new GsControls.GsLabel(GsControls.eFont.Small, NamedSize.Medium);
            lblBezeichnung.SetBinding(Label.TextProperty, nameof(UniversalAuswahlItem.Bezeichnung));
            
            lblBezeichnung.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblBezeichnung.TextColor= Farben.TextFarbeHell;
            gridMain.Children.Add(lblBezeichnung);
            Grid.SetColumn(lblBezeichnung, 1);

            // Die Buttons 
            btnAuswählen = new GsMobileButton(Farben.Grün,NamedSize.Default) { Text=Texte.AllgemeinAuswählen};
            btnBearbeiten = new GsMobileButton(Farben.Orange, NamedSize.Default) { Text = Texte.AllgemeinBearbeiten };
            btnLöschen = new GsMobileButton(Farben.Rot, NamedSize.Default) { Text = Texte.AllgemeinLöschen };

            btnAuswählen.Clicked += BtnAuswählen_Clicked; 
            btnBearbeiten.Clicked += BtnBearbeiten_Clicked;
            btnLöschen.Clicked += BtnLöschen_Clicked;


            // Add takes column, then row. Select goes top left and its span of 2 then widens it,
            // edit goes bottom left and delete bottom right.
            gridButtonRaster.Children.Add(btnAuswählen, 0, 0);
            gridButtonRaster.Children.Add(btnBearbeiten, 0, 1);
            gridButtonRaster.Children.Add(btnLöschen, 1, 1);
            Grid.SetColumnSpan(btnAuswählen, 2);
            // Hidden until Aufklappen opens the row.
            gridButtonRaster.IsVisible=false;

            // Column 0, row 1, spanning both columns, puts the buttons under the icon and the
            // name.
            gridMain.Children.Add(gridButtonRaster, 0, 1 );
            Grid.SetColumnSpan(gridButtonRaster, 2);


            Image img = new Image() { Margin = new Thickness(5) };
            img.SetBinding(Image.SourceProperty, "IconImageSource");
            

            // With a white background, the image is wrapped in a centred, white,
            // standard-row-height grid. Otherwise it is added directly. Either way it lands in
            // column 0, row 0.
            if (ImgOnWhiteBackground)
            {
                var g = new Grid();
                g.ColumnDefinitions.Add(new ColumnDefinition());
                g.RowDefinitions.Add(new RowDefinition());
                g.HeightRequest = Größen.StandardRowHeight;
                g.Margin = 0;
                g.BackgroundColor = Color.White;
                g.VerticalOptions = LayoutOptions.CenterAndExpand;
                g.HorizontalOptions = LayoutOptions.CenterAndExpand;


                g.Children.Add(img);
                gridMain.Children.Add(g);
            }
            else
                gridMain.Children.Add(img);

            
            pnlStartGroupSeparator= new StackLayout();
            pnlStartGroupSeparator.HeightRequest = 20;
            pnlStartGroupSeparator.BackgroundColor=Farben.FensterHintergrundfarbe;
            // Placed in the last row, Count - 1 = 2, across both columns, below the buttons.
            gridMain.Children.Add(pnlStartGroupSeparator, 0, gridMain.RowDefinitions.Count -1);
            Grid.SetColumnSpan(pnlStartGroupSeparator, gridMain.ColumnDefinitions.Count);
            pnlStartGroupSeparator.IsVisible = false ;


            // The tap recognizer covers the whole view; the buttons handle their own clicks.
            var tap= new TapGestureRecognizer();
            tap.Tapped += Tab_Tapped;
            GestureRecognizers.Add(tap);

            Content = gridMain;
            
        }

        /// <summary>
        /// Walks up to the containing page and casts it to iUniversalAuswahlItemSelector, so any
        /// page hosting these rows must implement that interface. The page receives the bound item.
        /// </summary>
        private void BtnAuswählen_Clicked(object sender, EventArgs e)
        {
            ((iUniversalAuswahlItemSelector)GsControls.GsControlExtension.FindPage(this) ).SelectItem( (UniversalAuswahlItem) BindingContext);
        }
        
        private void BtnBearbeiten_Clicked(object sender, EventArgs e)
        {
            // The lambda awaits nothing. It collapses the row, invokes BearbeitenCommand and
            // reopens the row in sequence.
            Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {

                _log.Information($"BtnBearbeiten_Clicked");
                Zuklappen();
                var itm = BindingContext as UniversalAuswahlItem;
                itm.BearbeitenCommand.Invoke();
                // Reopening checks HatCommands again and sets SelectedItem back to this row.
                Aufklappen();
            });
            
            
        }
        private void BtnLöschen_Clicked(object sender, EventArgs e)
        {
            _log.Information($"BtnLöschen_Clicked");

            // Unlike edit, delete first collapses every row through the shared event.
            RaiseCloseItem();  
            Zuklappen();
            var itm =  BindingContext as UniversalAuswahlItem;
            
            // After the delete command returns, the row is reopened, so the buttons show again if
            // the entry still has commands.
            itm.LöschenCommand.Invoke();
            Aufklappen() ;
        }

        
        private void Tab_Tapped(object sender, EventArgs e)
        {
            // An open row ignores further taps. It closes only through its buttons or another
            // row's tap.
            if (gridButtonRaster.IsVisible)
                return;
            // Taps are ignored while the hosting collection view allows drag and drop.
            Element liste = Parent; while (liste != null && !(liste is DevExpress.XamarinForms.CollectionView.DXCollectionView)) liste = liste.Parent;
            // Comparing with true means that no DXCollectionView ancestor (null) counts as drag
            // and drop being off.
            if ((liste as DevExpress.XamarinForms.CollectionView.DXCollectionView)?.AllowDragDropItems == true)
                return;
            // All rows close before this one opens, so SelectedItem ends up pointing at this row
            // because Aufklappen runs last.
            RaiseCloseItem();
            // Entries without commands skip the button grid and are selected straight away.
            if (Context.HatCommands)
                Aufklappen();
            else
                BtnAuswählen_Clicked(this, new EventArgs());
        }
        
        private void ZuklappenEventHandler(object o, EventArgs e)
        {
            Zuklappen();
        }
        /// <summary>
        /// Clears SelectedItem every time, even when another row had set it.
        /// </summary>
        private void Zuklappen()
        { 
            SelectedItem = null;
            gridButtonRaster.IsVisible=false;
        }
        /// <summary>
        /// With HatCommands false, the grid stays hidden, but SelectedItem still becomes this row.
        /// </summary>
        private void Aufklappen()
        {
            SelectedItem = this;
            if (Context.HatCommands)
                gridButtonRaster.IsVisible = true;
            else
                gridButtonRaster.IsVisible = false;
        }

        /// <summary>
        /// The only place where a row leaves the static event. A row that is never disposed keeps
        /// receiving close requests.
        /// </summary>
        public void Dispose()
        {
            CloseUniversalAuswahlItemEvent -= ZuklappenEventHandler;
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // With no bound entry, the buttons and the separator keep their previous visibility.
            if (Context != null)
            {
                // Buttons follow each context, so a recycled view shows them again for entries
                // that have the commands.
                btnBearbeiten.IsVisible = Context.BearbeitenCommand != null;
                btnLöschen.IsVisible = Context.LöschenCommand != null;
                // The separator row is visible only for entries flagged StartGroup.
                pnlStartGroupSeparator.IsVisible = Context.StartGroup;

                
                
            }  
        }

        /// <summary>
        /// Only the name changes colour: dark for true, and for false the light colour set in the
        /// constructor.
        /// </summary>
        public void Enable(bool Enable)
        {
            if (Enable)
            {
                lblBezeichnung.TextColor = Farben.TextFarbeDunkel;
            }
            else
            {
                lblBezeichnung.TextColor = Farben.TextFarbeHell;
            }
        }
    }
}
