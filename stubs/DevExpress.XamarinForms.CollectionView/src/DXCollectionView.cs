// Stands in for DevExpress.XamarinForms.CollectionView.DXCollectionView (and its LayoutOrientation,
// CollectionViewSelectionChangedEventArgs, DragItemEventArgs). A plain Xamarin.Forms view: a StackLayout in a
// ScrollView holding one view per item of ItemsSource, made from ItemTemplate (a ViewCell gives its View; without
// a template a Label shows the DisplayMember property) with the item as BindingContext. It follows an
// INotifyCollectionChanged source. Each item view carries a TapGestureRecognizer: a tap selects the item
// (SelectionMode Single/Multiple) and raises SelectionChanged, so the text screen can pick items by tapping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.CollectionView
{
	public enum LayoutOrientation
	{
		Vertical,
		Horizontal
	}

	public class CollectionViewSelectionChangedEventArgs : EventArgs
	{
		public CollectionViewSelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems, IList<object> selectedItems)
		{
			AddedItems = addedItems;
			RemovedItems = removedItems;
			SelectedItems = selectedItems;
		}

		public IList<object> AddedItems { get; }
		public IList<object> RemovedItems { get; }
		public IList<object> SelectedItems { get; }
	}

	public class DragItemEventArgs : EventArgs
	{
		public DragItemEventArgs(object item, int itemHandle)
		{
			Item = item;
			ItemHandle = itemHandle;
		}

		public object Item { get; }
		public int ItemHandle { get; }
		public bool Allow { get; set; }
	}

	public class DXCollectionView : ContentView
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DXCollectionView), null,
			propertyChanged: (b, o, n) => ((DXCollectionView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(DXCollectionView), null,
			propertyChanged: (b, o, n) => ((DXCollectionView)b).ItemsNeuAufbauen());
		public static readonly BindableProperty DisplayMemberProperty = BindableProperty.Create(nameof(DisplayMember), typeof(string), typeof(DXCollectionView), null,
			propertyChanged: (b, o, n) => ((DXCollectionView)b).ItemsNeuAufbauen());
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(LayoutOrientation), typeof(DXCollectionView), LayoutOrientation.Vertical,
			propertyChanged: (b, o, n) => ((DXCollectionView)b).OnOrientationChanged());
		public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(DXCollectionView), SelectionMode.None);
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(DXCollectionView), null, BindingMode.TwoWay,
			propertyChanged: (b, o, n) => ((DXCollectionView)b).OnSelectedItemChanged(o, n));
		public static readonly BindableProperty AllowDragDropItemsProperty = BindableProperty.Create(nameof(AllowDragDropItems), typeof(bool), typeof(DXCollectionView), false);
		public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(DXCollectionView), false);
		public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(DXCollectionView), false, BindingMode.TwoWay);

		private readonly StackLayout itemsLayout = new StackLayout { Spacing = 0 };
		private readonly ScrollView scrollView = new ScrollView();
		private readonly List<object> selectedItems = new List<object>();

		public event EventHandler<CollectionViewSelectionChangedEventArgs> SelectionChanged;
		public event EventHandler<DragItemEventArgs> DragItem;
		public event EventHandler PullToRefresh;

		public DXCollectionView()
		{
			scrollView.Content = itemsLayout;
			Content = scrollView;
		}

		public IEnumerable ItemsSource
		{
			get => (IEnumerable)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public DataTemplate ItemTemplate
		{
			get => (DataTemplate)GetValue(ItemTemplateProperty);
			set => SetValue(ItemTemplateProperty, value);
		}

		public string DisplayMember
		{
			get => (string)GetValue(DisplayMemberProperty);
			set => SetValue(DisplayMemberProperty, value);
		}

		public LayoutOrientation Orientation
		{
			get => (LayoutOrientation)GetValue(OrientationProperty);
			set => SetValue(OrientationProperty, value);
		}

		public SelectionMode SelectionMode
		{
			get => (SelectionMode)GetValue(SelectionModeProperty);
			set => SetValue(SelectionModeProperty, value);
		}

		public object SelectedItem
		{
			get => GetValue(SelectedItemProperty);
			set => SetValue(SelectedItemProperty, value);
		}

		public bool AllowDragDropItems
		{
			get => (bool)GetValue(AllowDragDropItemsProperty);
			set => SetValue(AllowDragDropItemsProperty, value);
		}

		public bool IsPullToRefreshEnabled
		{
			get => (bool)GetValue(IsPullToRefreshEnabledProperty);
			set => SetValue(IsPullToRefreshEnabledProperty, value);
		}

		public bool IsRefreshing
		{
			get => (bool)GetValue(IsRefreshingProperty);
			set => SetValue(IsRefreshingProperty, value);
		}

		private void OnItemsSourceChanged(IEnumerable alt, IEnumerable neu)
		{
			if (alt is INotifyCollectionChanged altNotify)
				altNotify.CollectionChanged -= ItemsSource_CollectionChanged;
			if (neu is INotifyCollectionChanged neuNotify)
				neuNotify.CollectionChanged += ItemsSource_CollectionChanged;
			ItemsNeuAufbauen();
		}

		private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (Dispatcher != null && Dispatcher.IsInvokeRequired)
				Dispatcher.BeginInvokeOnMainThread(ItemsNeuAufbauen);
			else
				ItemsNeuAufbauen();
		}

		private void OnOrientationChanged()
		{
			itemsLayout.Orientation = Orientation == LayoutOrientation.Horizontal ? StackOrientation.Horizontal : StackOrientation.Vertical;
			scrollView.Orientation = Orientation == LayoutOrientation.Horizontal ? ScrollOrientation.Horizontal : ScrollOrientation.Vertical;
		}

		/// <summary>
		/// Builds the item views anew from the current items; items no longer in the source leave the selection.
		/// </summary>
		private void ItemsNeuAufbauen()
		{
			itemsLayout.Children.Clear();
			List<object> items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
			foreach (object item in items)
				itemsLayout.Children.Add(ItemViewErstellen(item));

			List<object> entfernt = selectedItems.Where(x => !items.Contains(x)).ToList();
			if (entfernt.Count > 0)
			{
				selectedItems.RemoveAll(x => entfernt.Contains(x));
				if (SelectedItem != null && entfernt.Contains(SelectedItem))
					SelectedItem = null;
			}
		}

		private View ItemViewErstellen(object item)
		{
			View view = null;
			DataTemplate template = ItemTemplate;
			if (template is DataTemplateSelector selector)
				template = selector.SelectTemplate(item, this);
			if (template != null)
			{
				object inhalt = template.CreateContent();
				view = inhalt as View ?? (inhalt as ViewCell)?.View;
			}
			if (view == null)
			{
				Label label = new Label();
				if (string.IsNullOrEmpty(DisplayMember))
					label.SetBinding(Label.TextProperty, ".");
				else
					label.SetBinding(Label.TextProperty, DisplayMember);
				view = label;
			}
			view.BindingContext = item;

			TapGestureRecognizer tap = new TapGestureRecognizer();
			tap.Tapped += (s, e) => ItemAntippen(item);
			view.GestureRecognizers.Add(tap);
			return view;
		}

		private void ItemAntippen(object item)
		{
			switch (SelectionMode)
			{
				case SelectionMode.Single:
					SelectedItem = item;
					break;
				case SelectionMode.Multiple:
					List<object> hinzu = new List<object>();
					List<object> weg = new List<object>();
					if (selectedItems.Remove(item))
						weg.Add(item);
					else
					{
						selectedItems.Add(item);
						hinzu.Add(item);
					}
					SelectionChanged?.Invoke(this, new CollectionViewSelectionChangedEventArgs(hinzu, weg, selectedItems.ToList()));
					break;
			}
		}

		private void OnSelectedItemChanged(object alt, object neu)
		{
			selectedItems.Clear();
			if (neu != null)
				selectedItems.Add(neu);
			SelectionChanged?.Invoke(this, new CollectionViewSelectionChangedEventArgs(
				neu == null ? new List<object>() : new List<object> { neu },
				alt == null ? new List<object>() : new List<object> { alt },
				selectedItems.ToList()));
		}
	}
}
