// Stands in for DevExpress.XamarinForms.Editors.NumericEdit (base of 006 GsMobileLiteNumericEdit, bound through
// ValueProperty): an Entry (see EditBase) whose Value (decimal?) and Text follow each other. Typed text is read in
// the current culture (a point is taken as well); Value is shown with DisplayFormat and Suffix, kept at or above
// MinValue and rounded to MaxDecimalDigitCount.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
	public class NumericEdit : EditBase
	{
		public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(decimal?), typeof(NumericEdit), null, BindingMode.TwoWay,
			coerceValue: (b, v) => ((NumericEdit)b).CoerceValue((decimal?)v),
			propertyChanged: (b, o, n) => ((NumericEdit)b).ShowValue());
		public static readonly BindableProperty MinValueProperty = BindableProperty.Create(nameof(MinValue), typeof(decimal?), typeof(NumericEdit), null);
		public static readonly BindableProperty MaxDecimalDigitCountProperty = BindableProperty.Create(nameof(MaxDecimalDigitCount), typeof(int), typeof(NumericEdit), -1);
		public static readonly BindableProperty DisplayFormatProperty = BindableProperty.Create(nameof(DisplayFormat), typeof(string), typeof(NumericEdit), null,
			propertyChanged: (b, o, n) => ((NumericEdit)b).ShowValue());
		public static readonly BindableProperty SuffixProperty = BindableProperty.Create(nameof(Suffix), typeof(string), typeof(NumericEdit), null,
			propertyChanged: (b, o, n) => ((NumericEdit)b).ShowValue());

		private bool aktualisiert;

		public NumericEdit()
		{
			Keyboard = Keyboard.Numeric;
			TextChanged += (s, e) => ReadText();
		}

		public decimal? Value
		{
			get => (decimal?)GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		public decimal? MinValue
		{
			get => (decimal?)GetValue(MinValueProperty);
			set => SetValue(MinValueProperty, value);
		}

		public int MaxDecimalDigitCount
		{
			get => (int)GetValue(MaxDecimalDigitCountProperty);
			set => SetValue(MaxDecimalDigitCountProperty, value);
		}

		public string DisplayFormat
		{
			get => (string)GetValue(DisplayFormatProperty);
			set => SetValue(DisplayFormatProperty, value);
		}

		public string Suffix
		{
			get => (string)GetValue(SuffixProperty);
			set => SetValue(SuffixProperty, value);
		}

		private decimal? CoerceValue(decimal? value)
		{
			if (value == null)
				return null;
			decimal v = value.Value;
			if (MinValue.HasValue && v < MinValue.Value) v = MinValue.Value;
			if (MaxDecimalDigitCount >= 0) v = Math.Round(v, MaxDecimalDigitCount);
			return v;
		}

		private void ShowValue()
		{
			if (aktualisiert)
				return;
			aktualisiert = true;
			try
			{
				if (Value == null)
					Text = string.Empty;
				else
				{
					string format = DisplayFormat;
					string text = string.IsNullOrEmpty(format) ? Value.Value.ToString(CultureInfo.CurrentCulture)
						: format.Contains("{") ? string.Format(CultureInfo.CurrentCulture, format, Value.Value) : Value.Value.ToString(format, CultureInfo.CurrentCulture);
					Text = string.IsNullOrEmpty(Suffix) ? text : text + " " + Suffix;
				}
			}
			finally
			{
				aktualisiert = false;
			}
		}

		private void ReadText()
		{
			if (aktualisiert)
				return;
			string text = (Text ?? string.Empty).Trim();
			if (!string.IsNullOrEmpty(Suffix) && text.EndsWith(Suffix))
				text = text.Substring(0, text.Length - Suffix.Length).Trim();
			aktualisiert = true;
			try
			{
				if (text.Length == 0)
					Value = null;
				else if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal v)
					|| decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out v))
					Value = v;
			}
			finally
			{
				aktualisiert = false;
			}
		}
	}
}
