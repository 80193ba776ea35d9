// Stands in for the common part of DevExpress.XamarinForms.Editors' text editors (TextEdit, NumericEdit): a plain
// Xamarin.Forms Entry, so the text screen lists it and `text N VALUE` types into it; the DevExpress look
// properties (label, affix, border, clear icon colours and fonts) are carried as bindable properties.
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
	public abstract class EditBase : Entry
	{
		public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(nameof(LabelText), typeof(string), typeof(EditBase), null);
		public static readonly BindableProperty LabelColorProperty = BindableProperty.Create(nameof(LabelColor), typeof(Color), typeof(EditBase), Color.Default);
		public static readonly BindableProperty FocusedLabelColorProperty = BindableProperty.Create(nameof(FocusedLabelColor), typeof(Color), typeof(EditBase), Color.Default);
		public static readonly BindableProperty AffixColorProperty = BindableProperty.Create(nameof(AffixColor), typeof(Color), typeof(EditBase), Color.Default);
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(EditBase), Color.Default);
		public static readonly BindableProperty FocusedBorderColorProperty = BindableProperty.Create(nameof(FocusedBorderColor), typeof(Color), typeof(EditBase), Color.Default);
		public static readonly BindableProperty ClearIconColorProperty = BindableProperty.Create(nameof(ClearIconColor), typeof(Color), typeof(EditBase), Color.Default);
		public static readonly BindableProperty TextFontFamilyProperty = BindableProperty.Create(nameof(TextFontFamily), typeof(string), typeof(EditBase), null,
			propertyChanged: (b, o, n) => ((Entry)b).FontFamily = (string)n);
		public static readonly BindableProperty AffixFontFamilyProperty = BindableProperty.Create(nameof(AffixFontFamily), typeof(string), typeof(EditBase), null);
		public static readonly BindableProperty TextFontSizeProperty = BindableProperty.Create(nameof(TextFontSize), typeof(double), typeof(EditBase), -1d,
			propertyChanged: (b, o, n) => ((Entry)b).FontSize = (double)n);

		public string LabelText
		{
			get => (string)GetValue(LabelTextProperty);
			set => SetValue(LabelTextProperty, value);
		}

		public Color LabelColor
		{
			get => (Color)GetValue(LabelColorProperty);
			set => SetValue(LabelColorProperty, value);
		}

		public Color FocusedLabelColor
		{
			get => (Color)GetValue(FocusedLabelColorProperty);
			set => SetValue(FocusedLabelColorProperty, value);
		}

		public Color AffixColor
		{
			get => (Color)GetValue(AffixColorProperty);
			set => SetValue(AffixColorProperty, value);
		}

		public Color BorderColor
		{
			get => (Color)GetValue(BorderColorProperty);
			set => SetValue(BorderColorProperty, value);
		}

		public Color FocusedBorderColor
		{
			get => (Color)GetValue(FocusedBorderColorProperty);
			set => SetValue(FocusedBorderColorProperty, value);
		}

		public Color ClearIconColor
		{
			get => (Color)GetValue(ClearIconColorProperty);
			set => SetValue(ClearIconColorProperty, value);
		}

		public string TextFontFamily
		{
			get => (string)GetValue(TextFontFamilyProperty);
			set => SetValue(TextFontFamilyProperty, value);
		}

		public string AffixFontFamily
		{
			get => (string)GetValue(AffixFontFamilyProperty);
			set => SetValue(AffixFontFamilyProperty, value);
		}

		public double TextFontSize
		{
			get => (double)GetValue(TextFontSizeProperty);
			set => SetValue(TextFontSizeProperty, value);
		}
	}
}
