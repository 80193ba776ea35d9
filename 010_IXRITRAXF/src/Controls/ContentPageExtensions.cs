/*
 * Obsolete extension methods on Page that show or hide the platform progress dialog obtained
 * through DependencyService. The two shorter overloads forward to the three-argument one, which
 * calls Show when Anzeigen is true and Dismiss otherwise.
 */
using System;
using System.Threading;
using Xamarin.Forms;

using IXRITRA.XF.Forms.Progress;

namespace IXRITRA.XF.Controls
{
	public static class ContentPageExtensions
	{
		[Obsolete("Bitte auf die Klasse IXRITRA.XF.Forms.Progress aktualisieren", false)]
		public static void DisplayProgress(this Page page, string Meldung)
		{
			DisplayProgress(page, true, Meldung);
		}

		[Obsolete("Bitte auf die Klasse IXRITRA.XF.Forms.Progress aktualisieren", false)]
		public static void DisplayProgress(this Page page, bool value, string Meldung = "")
		{
			DisplayProgress(page, value, null, Meldung);
		}

		[Obsolete("Bitte auf die Klasse IXRITRA.XF.Forms.Progress aktualisieren", false)]
		public static void DisplayProgress(this Page Page, bool Anzeigen, CancellationTokenSource cancellationTokenSource, string Meldung = "")
		{
			if (Anzeigen)
			{
				// Passes -1 as progress, the same value frmProgress holds before its first step.
				DependencyService.Get<iProgressDialog>().Show(cancellationTokenSource , Meldung, -1);
			}
			else
			{
				DependencyService.Get<iProgressDialog>().Dismiss();
			}
		}

	}
}
