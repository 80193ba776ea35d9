// Stands in for DevExpress.XamarinForms.Popup (DXPopup, PopupVerticalAlignment, PopupHorizontalAlignment), the
// base of 010 GsPopup and the 006 popups. A plain Xamarin.Forms ContentView placed in the page's layout: it is
// visible only while IsOpen, so the text screen shows its content when it is open, over the page wherever it sits
// (also inside a hidden container, as the real popup shows in a window of its own). Opening/Closing may cancel.
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Popup
{
	public enum PopupVerticalAlignment
	{
		Top,
		Center,
		Bottom,
		Middle = Center,
		Stretch
	}

	public enum PopupHorizontalAlignment
	{
		Left,
		Center,
		Right,
		Stretch
	}

	public class DXPopup : ContentView
	{
		public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(DXPopup), false,
			coerceValue: (b, v) => ((DXPopup)b).CoerceIsOpen((bool)v),
			propertyChanged: (b, o, n) => ((DXPopup)b).OnIsOpenChanged((bool)n));

		public static readonly BindableProperty AllowScrimProperty = BindableProperty.Create(nameof(AllowScrim), typeof(bool), typeof(DXPopup), true);
		public static readonly BindableProperty VerticalAlignmentProperty = BindableProperty.Create(nameof(VerticalAlignment), typeof(PopupVerticalAlignment), typeof(DXPopup), PopupVerticalAlignment.Center);
		public static readonly BindableProperty HorizontalAlignmentProperty = BindableProperty.Create(nameof(HorizontalAlignment), typeof(PopupHorizontalAlignment), typeof(DXPopup), PopupHorizontalAlignment.Center);
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(DXPopup), default(CornerRadius));

		public event EventHandler<CancelEventArgs> Opening;
		public event EventHandler<CancelEventArgs> Closing;
		public event EventHandler Closed;

		public DXPopup()
		{
			IsVisible = false;
		}

		public bool IsOpen
		{
			get => (bool)GetValue(IsOpenProperty);
			set => SetValue(IsOpenProperty, value);
		}

		public bool AllowScrim
		{
			get => (bool)GetValue(AllowScrimProperty);
			set => SetValue(AllowScrimProperty, value);
		}

		public PopupVerticalAlignment VerticalAlignment
		{
			get => (PopupVerticalAlignment)GetValue(VerticalAlignmentProperty);
			set => SetValue(VerticalAlignmentProperty, value);
		}

		public PopupHorizontalAlignment HorizontalAlignment
		{
			get => (PopupHorizontalAlignment)GetValue(HorizontalAlignmentProperty);
			set => SetValue(HorizontalAlignmentProperty, value);
		}

		public CornerRadius CornerRadius
		{
			get => (CornerRadius)GetValue(CornerRadiusProperty);
			set => SetValue(CornerRadiusProperty, value);
		}

		/// <summary>
		/// Opening or closing can be cancelled by a handler; a cancelled change keeps the old state.
		/// </summary>
		private bool CoerceIsOpen(bool value)
		{
			if (value == IsOpen)
				return value;
			CancelEventArgs args = new CancelEventArgs();
			if (value)
				Opening?.Invoke(this, args);
			else
				Closing?.Invoke(this, args);
			return args.Cancel ? !value : value;
		}

		private void OnIsOpenChanged(bool isOpen)
		{
			IsVisible = isOpen;
			if (!isOpen)
				Closed?.Invoke(this, EventArgs.Empty);
		}
	}
}
