/*
 * Shows a lock screen notification with a title and text through the platform's
 * ILockscreenBenachrichtigung implementation.
 */
using Xamarin.Forms;

namespace IXRITRA.XF.Klassen.Lockscreen_Benachrichtigung
{
	public class LockscreenBenachrichtigung
	{
		public static void ZeigeBenachrichtigung(string Title, string content)
		{
			var x = DependencyService.Get<ILockscreenBenachrichtigung>();
			x.ZeigeBenachrichtigung(Title, content);
		}
	}
}
