using System.Threading.Tasks;

namespace IXRITRA.XF.Klassen.Updater
{
	/// <summary>
	/// Platform installer of an app package (a file path or a download URL).
	/// </summary>
	public interface IApkInstaller
	{
		void Init(string fileProviderAuthorities);
		bool KannApkInstallieren();
		Task<bool> NachBerechtigungenFragenAsync();
		bool BerechtigungInstallationUnbekannterAppsErteilen();
		Task InstallAppAsync(string PfadOderUrl, InstallationsModus Modus);
	}

	public interface IUpdater
	{
		Task UpdateprüfenUndAutomatischInstallierenAsync(bool ManuellesUpdate = false);
	}

	public enum InstallationsModus
	{
		WebBrowser,
		APK,
		Automatisch,
		Automatik_MitBestätigung,
	}
}
