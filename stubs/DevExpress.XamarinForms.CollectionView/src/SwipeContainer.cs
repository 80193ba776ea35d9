// Stands in for DevExpress.XamarinForms.CollectionView.SwipeContainer, SwipeItem and FullSwipeMode (006 item views
// and UniversalSwipeItems). Headless there is no swipe gesture, so a SwipeContainer lays its ItemView out beside
// one plain Button per swipe item (caption, image, colour): the text screen lists them, and a tap runs the swipe
// item's Command, as the swipe would on a device.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.CollectionView
{
	public enum FullSwipeMode
	{
		None,
		Start,
		End,
		Both,
		Disable = None
	}

	public class SwipeItem : BindableObject
	{
		public static readonly BindableProperty CaptionProperty = BindableProperty.Create(nameof(Caption), typeof(string), typeof(SwipeItem), null);
		public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(SwipeItem), null);
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(SwipeItem), Color.Default);
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SwipeItem), null);

		public string Caption
		{
			get => (string)GetValue(CaptionProperty);
			set => SetValue(CaptionProperty, value);
		}

		public ImageSource Image
		{
			get => (ImageSource)GetValue(ImageProperty);
			set => SetValue(ImageProperty, value);
		}

		public Color BackgroundColor
		{
			get => (Color)GetValue(BackgroundColorProperty);
			set => SetValue(BackgroundColorProperty, value);
		}

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		internal void Ausführen(object item)
		{
			if (Command != null && Command.CanExecute(item))
				Command.Execute(item);
		}
	}

	public class SwipeContainer : ContentView
	{
		public static readonly BindableProperty ItemViewProperty = BindableProperty.Create(nameof(ItemView), typeof(View), typeof(SwipeContainer), null,
			propertyChanged: (b, o, n) => ((SwipeContainer)b).Aufbauen());
		public static readonly BindableProperty FullSwipeModeProperty = BindableProperty.Create(nameof(FullSwipeMode), typeof(FullSwipeMode), typeof(SwipeContainer), FullSwipeMode.None);

		private readonly Grid grid = new Grid { ColumnSpacing = 0 };

		public SwipeContainer()
		{
			EndSwipeItems.CollectionChanged += SwipeItems_CollectionChanged;
			Content = grid;
		}

		public View ItemView
		{
			get => (View)GetValue(ItemViewProperty);
			set => SetValue(ItemViewProperty, value);
		}

		public FullSwipeMode FullSwipeMode
		{
			get => (FullSwipeMode)GetValue(FullSwipeModeProperty);
			set => SetValue(FullSwipeModeProperty, value);
		}

		public ObservableCollection<SwipeItem> EndSwipeItems { get; } = new ObservableCollection<SwipeItem>();

		private void SwipeItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Aufbauen();

		/// <summary>
		/// The item view (taking the free width), then the end swipe items, in one row.
		/// </summary>
		private void Aufbauen()
		{
			grid.Children.Clear();
			grid.ColumnDefinitions.Clear();
			if (ItemView != null)
				Hinzufügen(ItemView, GridLength.Star);
			foreach (SwipeItem item in EndSwipeItems)
				Hinzufügen(SwipeButton(item), GridLength.Auto);
		}

		private void Hinzufügen(View view, GridLength breite)
		{
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = breite });
			grid.Children.Add(view, grid.ColumnDefinitions.Count - 1, 0);
		}

		private Button SwipeButton(SwipeItem item)
		{
			Button button = new Button
			{
				Text = item.Caption,
				ImageSource = item.Image,
				BackgroundColor = item.BackgroundColor,
				VerticalOptions = LayoutOptions.Fill
			};
			button.Clicked += (s, e) => item.Ausführen(BindingContext);
			return button;
		}
	}
}
