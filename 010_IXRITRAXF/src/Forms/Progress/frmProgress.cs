/*
 * Wraps the platform iProgressDialog in a disposable object that tracks a title and a progress
 * value. The value runs from -1, meaning no step yet, up to MaxValue 100, and the dialog is shown
 * again whenever either changes. The CancellationTokenSource is either supplied by the caller or
 * created here, and in that case owned and disposed here. SetBlobStorage and DownloadDataAsync
 * turn transfer callbacks into PerformStep and title updates. Close or Dispose dismisses the
 * dialog.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;

using IXRITRA.Funktionen;
using IXRITRA.Funktionen.Extensions;
using IXRITRA.Funktionen.WebApi;

namespace IXRITRA.XF.Forms.Progress
{
	public class frmProgress : IDisposable
	{
		public CancellationTokenSource CancellationTokenSource { get; }
		
		/// <summary>
		/// True only when the parameterless constructor created the token source; a caller's token
		/// source is never disposed here.
		/// </summary>
		private bool _DisposeCTS = false;

		private string _Titel = string.Empty;

		private int _Progress = -1;
		public int Progress
		{
			get { return _Progress; }
		}

		public int MaxValue { get; } = 100;

		public int Step { get; } = 1;

		public string Titel
		{
			get
			{
				return _Titel;
			}
			set
			{
				if (value != _Titel)
				{
					_Titel = value;
				}
				// Show runs on every set, even when the title is unchanged.
				Show();
			}
		}


		public frmProgress(CancellationTokenSource CancellationTokenSource)
		{
			this.CancellationTokenSource = CancellationTokenSource;
		}

		public frmProgress()
		{
			CancellationTokenSource = new CancellationTokenSource();
			_DisposeCTS = true;
		}

		public void Show()
		{
			DependencyService.Get<iProgressDialog>().Show(CancellationTokenSource, Titel, Progress);
		}

		public void Show(string Titel)
		{
			this.Titel = Titel;
			Show();
		}

		public void PerformStep()
		{
			if (_Progress == -1)
				_Progress = 0;

			// Stops one step short of MaxValue: with Step 1 the value climbs to 99, and further
			// calls change nothing.
			if (Progress + this.Step < MaxValue)
			{
				_Progress += this.Step;
				DependencyService.Get<iProgressDialog>().Show(CancellationTokenSource, this.Titel, this.Progress);
			}
		}

		public void PerformStep(int value)
		{
			if (_Progress == -1)
				_Progress = 0;

			// Values above 100 are ignored. Lower values are accepted, including ones below the
			// current progress.
			if (value <= MaxValue)
			{
				_Progress = value;
				DependencyService.Get<iProgressDialog>().Show(CancellationTokenSource, this.Titel, this.Progress);
			}
		}

		public IXRITRA.Funktionen.WebApi.BlobStorage.ProgressDelegate SetBlobStorage(string Titel)
		{

			Show(Titel);
			IXRITRA.Funktionen.WebApi.BlobStorage.ProgressDelegate BlobStorageProgress = null;

			if (BlobStorageProgress == null)
				BlobStorageProgress = (long bytes, long totalBytes, long totalBytesExpected) =>
				{
					// Example: 30 of 120 bytes gives round(100 / 120 * 30) = 25.
					int s1 = (int)Math.Round(100d / totalBytesExpected * totalBytes, 0);
					PerformStep(s1);
					double d = Math.Round(Convert.ToDouble(totalBytesExpected) / 1024 / 1024, 1);
					double d1 = Math.Round(Convert.ToDouble(totalBytes) / 1024 / 1024, 1);
					// Uses the captured parameter, not the property, so each callback replaces the
					// size line instead of appending another one. Show(string) refreshes the
					// dialog twice, once through the Titel setter.
					Show(Titel + "\n" + d1.ToString() + " MB von " + d.ToString() + " MB");
				};

			return BlobStorageProgress;
		}

		public async Task DownloadDataAsync(string downloadUrl, System.IO.Stream stream)
		{
			var progress = new Progress<float>();
			var altProgress = -1;
			progress.ProgressChanged += (sender, progressValue) =>
			{
				// Only increases of the integer part are forwarded; 12.3 followed by 12.9 produces
				// a single step.
				if ((int)progressValue > altProgress)
				{
					altProgress = (int)progressValue;
					PerformStep(altProgress);
				}
			};

			using (var client = new HttpClient())
			{
				await client.DownloadDataAsync(
					downloadUrl,
					stream,
					progress,
					CancellationTokenSource.Token);
			}
		}

		public void Close()
		{
			Dispose();
		}

		public void Dispose()
		{
			DependencyService.Get<iProgressDialog>().Dismiss();
			// Dismisses the dialog first; the token source is disposed only when this object
			// created it.
			if (_DisposeCTS)
				CancellationTokenSource.Dispose();
		}
	}
}
