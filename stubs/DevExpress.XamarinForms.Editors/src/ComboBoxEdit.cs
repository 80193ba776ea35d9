// Stands in for DevExpress.XamarinForms.Editors.ComboBoxEdit (ItemsSource, SelectedItem bound through
// SelectedItemProperty, colours): a plain Xamarin.Forms Picker, which the text screen lists and lets choose.
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
	public class ComboBoxEdit : Picker
	{
	}
}
