/*
 * A Frame with 5-unit rounded corners and zero inner padding, so its content reaches right to the
 * border.
 */
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
	public class GsFrame : Frame
	{
		public GsFrame()
		{
			CornerRadius = 5f;
			Padding = 0;
		}
	}
}
