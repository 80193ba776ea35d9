/*
 * Builds a selection page from a list of items plus optional extra options, and records which item
 * or option the user picked. The private constructor lays out a one-column grid, adding rows top
 * to bottom: header image, then one row per button option, then the explanatory text. Options not
 * shown as buttons go into the toolbar. The public constructor then appends the item list as a
 * final star-sized row. A pick stores the choice in `_itemAusgewählt`: an option without a command
 * closes the page with `DialogResult` true, and a list item goes through `SelectItem`. `Current`
 * points at the most recently constructed page.
 */
using DevExpress.XamarinForms.CollectionView;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Formular.ViewCells;
using NorbeTiaLT.Klassen;
using IXRITRA.XF.Controls;
using IXRITRA.XF.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular
{
    public class FormularUniversalAuswahl : GsMobileLitePage, iUniversalAuswahlItemSelector
    {
        ToolbarItem btnSortierungEinAusschalten;
        Grid _gridControl;
        DevExpress.XamarinForms.CollectionView.DXCollectionView _collectionView;

        public UniversalAuswahlItem SelectedItem => _itemAusgewählt;
        /// <summary>
        /// Reassigned by every constructor call, so it always refers to the last page created, not
        /// necessarily the one on screen.
        /// </summary>
        public static FormularUniversalAuswahl Current { get; private set; }

        /// <summary>
        /// Written by toolbar options, button options and `SelectItem` alike, so after closing it
        /// holds whichever choice came last.
        /// </summary>
        public UniversalAuswahlItem _itemAusgewählt = null;
        /// <summary>
        /// Read only by `SelectItem`; toolbar and button options decide whether to close from their
        /// `Command` instead.
        /// </summary>
        bool _closeOnSelection = true;

        /// <summary>
        /// Builds everything except the item list, so the public constructor can append the list as
        /// the last grid row.
        /// </summary>
        private FormularUniversalAuswahl(string? Titel, string? Text, IEnumerable<UniversalOptionItem> Option, Xamarin.Forms.ImageSource? Header, bool CloseOnSelection)
        {
            Current = this;
            Title = Titel;
            _closeOnSelection = CloseOnSelection;

            // Only options with `AlsButton` false become toolbar entries; the rest are handled as
            // buttons below.
            if (Option != null)
                if (Option.Any())
                    foreach
                    (UniversalOptionItem o in
                        from o in Option
                        where o.AlsButton == false
                        select o)
                    {
                        // Each lambda captures its own loop variable `o`, so every toolbar entry
                        // reports its own option.
                        ToolbarItems.Add(new ToolbarItem(o.Bezeichnung, null, () =>
                        {
                            _itemAusgewählt = o;
                            // With no command, the option counts as the answer and ends the
                            // dialog. With a command, the page stays open and the command runs
                            // with a null parameter, although `_itemAusgewählt` is still set.
                            if (o.Command == null)
                            {
                                DialogResult = true;
                                Close();
                            }
                            else
                                o.Command?.Execute(null);
                        }, order: o.Order)
                        { IconImageSource = o.IconImageSource });
                    }

            // Rows are appended in order. For example, a header, two button options and a text
            // give rows 0 (header), 1 and 2 (buttons), 3 (text) and 4 (the list added later).
            _gridControl = new Grid() { Margin = 0 };
            if (Header != null && Funktionen.HeaderGrafikVerwenden())
            {
                _gridControl.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                var i = new Image();
                i.BackgroundColor = Klassen.Konstanten.Farben.Rot;
                i.Source = Header;
                // Added without a row index, so it lands in row 0, which is the header row added
                // just above.
                _gridControl.Children.Add(i);
            }

            // Each button option gets an Auto row of its own, so several buttons stand one below
            // the other.
            if (Option != null && Option.Where(x => x.AlsButton == true).Any())
            {
                foreach
                    (UniversalOptionItem o in
                    from o in Option
                    where o.AlsButton == true
                    select o)
                {
                    _gridControl.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    GsMobileButton Button = new GsMobileButton(Klassen.Konstanten.Farben.Orange, NamedSize.Medium);
                    Button.Text = o.Bezeichnung;
                    if (o.IconImageSource is not null)
                        Button.Icon = o.IconImageSource;
                    Button.Clicked += (s, e) =>
                    {
                        _itemAusgewählt = o;
                        if (o.Command == null)
                        {
                            DialogResult = true;
                            Close();
                        }
                        else
                            o.Command?.Execute(null);
                    };
                    // `RowDefinitions.Count() - 1` is the row added at the top of this iteration,
                    // so each button sits in its own Auto row.
                    _gridControl.Children.Add(Button, 0, _gridControl.RowDefinitions.Count() - 1);
                }
            }

            // The text row comes after every button row.
            if (String.IsNullOrWhiteSpace(Text) == false)
            {
                _gridControl.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                var l = new GsLabel
                {
                    TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                    Text = Text,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Margin = 10
                };
                _gridControl.Children.Add(l, 0, _gridControl.RowDefinitions.Count() - 1);
            }

            Content = _gridControl;
        }

        /// <summary>
        /// Appends the list last with a Star-height row, so it takes whatever height the Auto rows
        /// above leave over.
        /// </summary>
        public FormularUniversalAuswahl(string? Titel, string? Text, IEnumerable<UniversalOptionItem> Option, Xamarin.Forms.ImageSource? Header, ObservableCollection<UniversalAuswahlItem> Items, bool CloseOnSelection = true, DataTemplate? AuswahlItemItemTemplate = null) : this(Titel, Text, Option, Header, CloseOnSelection)
        {
            bool Sortierbar = false;
            // Only the first item decides whether the sort toggle appears; an empty list gets no
            // toggle.
            if (Items.Any())
                if (Items[0].Sortierbar == true)
                {
                    // Drag-and-drop starts disabled even for sortable lists; the toolbar toggle
                    // has to switch it on.
                    Sortierbar = false;
                    btnSortierungEinAusschalten = new ToolbarItem();
                    btnSortierungEinAusschalten.Text = "Sortierung einschalten";
                    btnSortierungEinAusschalten.Order = ToolbarItemOrder.Secondary;
                    btnSortierungEinAusschalten.Clicked += BtnSortierungEinAusschalten_Clicked;
                    ToolbarItems.Add(btnSortierungEinAusschalten);
                }

            // Without a template, each item is shown by `ctrlUniversalAuswahlItem`.
            if (AuswahlItemItemTemplate == null)
                AuswahlItemItemTemplate = new DataTemplate(typeof(ctrlUniversalAuswahlItem));

            _collectionView = new DevExpress.XamarinForms.CollectionView.DXCollectionView()
            {
                ItemTemplate = AuswahlItemItemTemplate,
                ItemsSource = Items,
                DisplayMember = "Bezeichnung",
                Orientation = DevExpress.XamarinForms.CollectionView.LayoutOrientation.Vertical,
                BackgroundColor = Klassen.Konstanten.Farben.ControlHintergrundfarbe,
                SelectionMode = SelectionMode.Single,
                AllowDragDropItems = Sortierbar,
                Margin = 10,
            };
            _collectionView.DragItem += Lst_DragItem;
            _collectionView.SelectionChanged += Lst_SelectionChanged;
            _gridControl.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            _gridControl.Children.Add(_collectionView, 0, _gridControl.RowDefinitions.Count() - 1);
        }

        /// <summary>
        /// Flips drag-and-drop and swaps the toolbar text to match. A five-second hint is shown
        /// only when sorting is turned on.
        /// </summary>
        private void BtnSortierungEinAusschalten_Clicked(object? sender, EventArgs e)
        {
            if (_collectionView.AllowDragDropItems)
            {
                _collectionView.AllowDragDropItems = false;
                btnSortierungEinAusschalten.Text = Klassen.Konstanten.Texte.SortierungEinschalten;
            }
            else
            {
                _collectionView.AllowDragDropItems = true;
                btnSortierungEinAusschalten.Text = Klassen.Konstanten.Texte.SortierungAusschalten;
                UserDialogs.Instance.Toast(Klassen.Konstanten.Texte.SortierungInfo, TimeSpan.FromSeconds(5));
            }
        }

        /// <summary>
        /// Every drag request is accepted; whether dragging is possible at all is controlled by
        /// `AllowDragDropItems`.
        /// </summary>
        private void Lst_DragItem(object? sender, DragItemEventArgs e)
        {
            e.Allow = true;
        }

        private void Lst_SelectionChanged(object? sender, CollectionViewSelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Ignored while sorting is on, so taps during drag-and-drop do not select anything.
        /// Otherwise the item's command runs with an empty `EventArgs` before the page closes.
        /// </summary>
        public void SelectItem(UniversalAuswahlItem item)
        {
            if (_collectionView.AllowDragDropItems) return;
            _itemAusgewählt = item;
            if (_itemAusgewählt.Command is not null)
                _itemAusgewählt.Command?.Execute(new EventArgs());
            if (_closeOnSelection)
            {
                // Keeps a `DialogResult` that was already set, for example by the item's command,
                // and only fills in true when it is still null.
                if (DialogResult == null)
                    DialogResult = true;
                Close();
            }
        }
    }
}
