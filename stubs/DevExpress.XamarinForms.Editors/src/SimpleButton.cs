// Stands in for DevExpress.XamarinForms.Editors.SimpleButton (base of 006 GsMobileButton and its kin). A plain
// Xamarin.Forms Button, so the text screen lists it and a tap raises Clicked and runs Command; the DevExpress
// names (Icon, IconColor, CornerRadius as CornerRadius, the disabled colours, BorderThickness,
// HorizontalContentAlignment) are carried as bindable properties. Icon is shown through Button.ImageSource.
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
	public class SimpleButton : Button
	{
		public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(SimpleButton), null,
			propertyChanged: (b, o, n) => ((Button)b).ImageSource = (ImageSource)n);
		public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(SimpleButton), Color.Default);
		public static new readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(SimpleButton), default(CornerRadius),
			propertyChanged: (b, o, n) => ((Button)b).CornerRadius = (int)((CornerRadius)n).TopLeft);
		public static readonly BindableProperty DisabledBackgroundColorProperty = BindableProperty.Create(nameof(DisabledBackgroundColor), typeof(Color), typeof(SimpleButton), Color.Default);
		public static readonly BindableProperty DisabledTextColorProperty = BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(SimpleButton), Color.Default);
		public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(nameof(BorderThickness), typeof(double), typeof(SimpleButton), 0d,
			propertyChanged: (b, o, n) => ((Button)b).BorderWidth = (double)n);
		public static readonly BindableProperty HorizontalContentAlignmentProperty = BindableProperty.Create(nameof(HorizontalContentAlignment), typeof(TextAlignment), typeof(SimpleButton), TextAlignment.Center);

		public ImageSource Icon
		{
			get => (ImageSource)GetValue(IconProperty);
			set => SetValue(IconProperty, value);
		}

		public Color IconColor
		{
			get => (Color)GetValue(IconColorProperty);
			set => SetValue(IconColorProperty, value);
		}

		public new CornerRadius CornerRadius
		{
			get => (CornerRadius)GetValue(CornerRadiusProperty);
			set => SetValue(CornerRadiusProperty, value);
		}

		public Color DisabledBackgroundColor
		{
			get => (Color)GetValue(DisabledBackgroundColorProperty);
			set => SetValue(DisabledBackgroundColorProperty, value);
		}

		public Color DisabledTextColor
		{
			get => (Color)GetValue(DisabledTextColorProperty);
			set => SetValue(DisabledTextColorProperty, value);
		}

		public double BorderThickness
		{
			get => (double)GetValue(BorderThicknessProperty);
			set => SetValue(BorderThicknessProperty, value);
		}

		public TextAlignment HorizontalContentAlignment
		{
			get => (TextAlignment)GetValue(HorizontalContentAlignmentProperty);
			set => SetValue(HorizontalContentAlignmentProperty, value);
		}
	}
}
