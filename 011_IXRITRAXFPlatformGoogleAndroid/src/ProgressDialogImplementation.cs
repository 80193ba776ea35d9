using System.Threading;
using Android.App;
using Xamarin.Forms;

[assembly: Dependency(typeof(IXRITRA.XF.Platform.GoogleAndroid.ProgressDialogImplementation))]

namespace IXRITRA.XF.Platform.GoogleAndroid
{
	/// <summary>
	/// Android progress dialog behind frmProgress; Show again updates title and progress, -1 is
	/// indeterminate.
	/// </summary>
	public class ProgressDialogImplementation : IXRITRA.XF.iProgressDialog
	{
		private ProgressDialog _dialog;

		public void Show(CancellationTokenSource cancellationTokenSource, string Titel, int Progress)
		{
			if (_dialog == null)
			{
				_dialog = new ProgressDialog(Xamarin.Essentials.Platform.CurrentActivity);
				_dialog.SetCancelable(false);
			}
			_dialog.SetTitle(Titel);
			_dialog.Indeterminate = Progress < 0;
			if (Progress >= 0)
				_dialog.Progress = Progress;
			_dialog.Show();
		}

		public void Dismiss()
		{
			_dialog?.Dismiss();
			_dialog = null;
		}
	}
}
