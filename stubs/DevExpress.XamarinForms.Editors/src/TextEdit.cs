// Stands in for DevExpress.XamarinForms.Editors.TextEdit (base of 006 GsMobileLiteTextEdit, frmLizenzEingabe):
// an Entry (see EditBase) with the DevExpress Mask property. Mask is kept for the caller; the text is taken as
// typed (frmLizenzEingabe accepts the key with or without the mask's dashes).
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
	public class TextEdit : EditBase
	{
		public static readonly BindableProperty MaskProperty = BindableProperty.Create(nameof(Mask), typeof(string), typeof(TextEdit), null);

		public string Mask
		{
			get => (string)GetValue(MaskProperty);
			set => SetValue(MaskProperty, value);
		}
	}
}
