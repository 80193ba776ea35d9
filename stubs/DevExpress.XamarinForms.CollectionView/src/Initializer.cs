// Stands in for DevExpress.XamarinForms.CollectionView.Initializer (App.xaml.cs calls Init() at start). On a device
// it links the collection view's renderers; headless DXCollectionView builds its item views itself.
namespace DevExpress.XamarinForms.CollectionView
{
	public static class Initializer
	{
		public static void Init()
		{
		}
	}
}
