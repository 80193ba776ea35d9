using System.Threading.Tasks;
using Android.Content;
using IXRITRA.XF.Klassen.Updater;
using Xamarin.Essentials;
using Xamarin.Forms;
using static IXRITRA.Logging.SerilogExtension;
using Uri = Android.Net.Uri;

[assembly: Dependency(typeof(IXRITRA.XF.Platform.GoogleAndroid.IxritraApkInstaller))]

namespace IXRITRA.XF.Platform.GoogleAndroid
{
	/// <summary>
	/// Android installer of app packages: a downloaded APK goes to the system's package installer, a URL
	/// to the browser.
	/// </summary>
	public class IxritraApkInstaller : IApkInstaller
	{
		private static string _fileProviderAuthorities;

		public void Init(string fileProviderAuthorities)
		{
			_fileProviderAuthorities = fileProviderAuthorities;
		}

		public bool KannApkInstallieren()
		{
			return Android.App.Application.Context.PackageManager.CanRequestPackageInstalls();
		}

		public Task<bool> NachBerechtigungenFragenAsync()
		{
			BerechtigungInstallationUnbekannterAppsErteilen();
			return Task.FromResult(KannApkInstallieren());
		}

		public bool BerechtigungInstallationUnbekannterAppsErteilen()
		{
			var intent = new Intent(Android.Provider.Settings.ActionManageUnknownAppSources, Uri.Parse("package:" + AppInfo.PackageName));
			Xamarin.Essentials.Platform.CurrentActivity.StartActivity(intent);
			return true;
		}

		public Task InstallAppAsync(string PfadOderUrl, InstallationsModus Modus)
		{
			Intent intent;
			if (Modus == InstallationsModus.WebBrowser || PfadOderUrl.StartsWith("http"))
			{
				intent = new Intent(Intent.ActionView, Uri.Parse(PfadOderUrl));
			}
			else
			{
				intent = new Intent(Intent.ActionView, Uri.FromFile(new Java.IO.File(PfadOderUrl)));
				intent.Type = "application/vnd.android.package-archive";
				intent.AddFlags(ActivityFlags.GrantReadUriPermission);
			}
			intent.AddFlags(ActivityFlags.NewTask);
			Logger.Information("Installation über {0}", intent);
			Xamarin.Essentials.Platform.CurrentActivity.StartActivity(intent);
			return Task.CompletedTask;
		}

		/// <summary>
		/// The package installer reports back through a new intent to the main activity.
		/// </summary>
		public static void OnNewIntent(Intent intent)
		{
			if (intent != null && intent.HasExtra("android.content.pm.extra.STATUS"))
			{
				Logger.Information("Installationsstatus {0}", intent.GetStringExtra("android.content.pm.extra.STATUS_MESSAGE"));
			}
		}
	}
}
