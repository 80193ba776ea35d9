using System.Threading;

namespace IXRITRA.XF
{
	/// <summary>
	/// Platform progress dialog. Show again updates title and progress; progress -1 means
	/// indeterminate. The token source is cancelled when the user cancels the dialog.
	/// </summary>
	public interface iProgressDialog
	{
		void Show(CancellationTokenSource cancellationTokenSource, string Titel, int Progress);
		void Dismiss();
	}
}
