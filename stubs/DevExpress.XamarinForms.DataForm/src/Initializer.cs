// Stands in for DevExpress.XamarinForms.DataForm.Initializer (App.xaml.cs calls Init() at start). On a device it
// links the data form's renderers; headless there are no renderers, and nothing else of the data form is used.
namespace DevExpress.XamarinForms.DataForm
{
	public static class Initializer
	{
		public static void Init()
		{
		}
	}
}
