/*
 * A plain Switch whose Row, Colum, RowSpan and ColumnSpan properties, used for
 * IGsControlExtensionGrid, each read or write the matching Grid attached property on the switch
 * itself, which takes effect when its parent is a Grid.
 */
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    public class GsSwitch : Switch, IGsControlExtensionGrid
    {
        public int ColumnSpan
        {
            get { return Grid.GetColumnSpan(this); }
            set { Grid.SetColumnSpan(this, value); }
        }

        public int Colum
        {
            get { return Grid.GetColumn(this); }
            set { Grid.SetColumn(this, value); }
        }

        public int Row
        {
            get { return Grid.GetRow(this); }
            set { Grid.SetRow(this, value); }
        }

        public int RowSpan
        {
            get { return Grid.GetRowSpan(this); }
            set { Grid.SetRowSpan(this, value); }
        }
    }
}
