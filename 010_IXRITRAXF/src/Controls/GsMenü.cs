/*
 * A dark side menu made of a vertical StackLayout that holds one ListView. Its rows are
 * MenüItemView cells bound to the Icon and Bezeichnung properties of MenüItem. Selecting a row
 * raises ItemClick with the selected object. The most recently built menu can be reached through
 * the static Instanz.
 */
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    public class GsMenü : StackLayout
    {
        /// <summary>
        /// Overwritten by each constructor call, so it points at the most recently created menu.
        /// </summary>
        public static GsMenü Instanz;
        ListView lstItems;

        public GsMenü()
        {
            Orientation = StackOrientation.Vertical;
            Instanz = this;

            BackgroundColor = Color.FromHex("#24292E");

            lstItems = new ListView
            {
                RowHeight = 60,
                SeparatorVisibility = SeparatorVisibility.None, //Wert aus Visual Studio übernommen. Normalerweise ist Default.
            };

            lstItems.ItemSelected += Lst_ItemSelected;
            // Sets the default row template; the public ItemTemplate property can replace it.
            lstItems.ItemTemplate = new DataTemplate(() => new MenüItemView());

            lstItems.ItemsSource = ItemsSource;

            lstItems.VerticalOptions = LayoutOptions.StartAndExpand;

            Children.Add(lstItems);
        }

        public DataTemplate ItemTemplate { get => lstItems.ItemTemplate; set => lstItems.ItemTemplate = value; }
        public System.Collections.IEnumerable ItemsSource { get => lstItems.ItemsSource; set => lstItems.ItemsSource = value; }

        private void Lst_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Null arrives when the selection is cleared, and that is not reported as a click. The
            // selection is not reset here, so tapping the row that is already selected raises no
            // new ItemSelected.
            if (e.SelectedItem != null)
            {
                if (ItemClick != null)
                {
                    ItemClick(this, new ItemClickEventArgs(e.SelectedItem));
                }
            }
        }

        public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

        public event ItemClickEventHandler ItemClick;
    }

    public class ItemClickEventArgs
    {
        public object ClickedItem { get; }

        public ItemClickEventArgs(object itm)
        {
            ClickedItem = itm;
        }
    }

    public class MenüItem
    {
        public string Bezeichnung { get; set; }
        public ImageSource Icon { get; set; }
        public System.Type TargetType { get; set; }

        /// <summary>
        /// Defaults to true for each new item.
        /// </summary>
        public bool IsNavigation { get; set; } = true;
    }

    /// <summary>
    /// The cell for one menu entry: a 40 by 40 icon and a white label side by side, spaced 20
    /// apart, inset 20 on the left and 10 at top and bottom.
    /// </summary>
    class MenüItemView : ViewCell
    {
        public MenüItemView()
        {
            var layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 20,
                Padding = new Thickness(20, 10, 0, 10),
            };

            Image img = new Image();
            // Binding paths are plain strings, so renaming the MenüItem properties silently leaves
            // the icon and text empty.
            img.SetBinding(Image.SourceProperty, "Icon"); //hier wird gebunden
            img.WidthRequest = 40;
            img.HeightRequest = 40;
            img.VerticalOptions = LayoutOptions.Center;

            GsLabel l = new GsLabel(eFont.Roboto_Regular, NamedSize.Medium);
            l.SetBinding(Label.TextProperty, "Bezeichnung"); //hier wird gebunden
            l.TextColor = Color.White;

            layout.Children.Add(img);
            layout.Children.Add(l);

            View = layout;
        }
    }
}
