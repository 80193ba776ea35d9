/*
 * Checks the Play Store listing for a newer app version and asks the user, through Shell dialogs,
 * whether to open the store page. The version is scraped from the public store page, and automatic
 * prompts are throttled to once per day through a date that the Automatisch property keeps in
 * preferences. Anwendung.CheckForUpdateAsync picks this updater for store installations, and the
 * dialogs take their wording from the Texte constants.
 */
using IXRITRA.XF.Funktionen;
using Serilog;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using Texte = IXRITRA.XF.Klassen.Updater.Texte;


namespace IXRITRA.XF.Klassen.Updater
{
	public class PlayStoreUpdater : IUpdater
	{
		private ILogger Logger = Log.Logger.ForContext<PlayStoreUpdater>();
		private string PaketName { get; }
		public string AppStoreUrl => "https://play.google.com/store/apps/details?id=" + PaketName;
		/// <summary>
		/// Stores a date, not a flag: automatic prompts are due when today is after the stored
		/// date. Setting false stores today, so the check stays off for the rest of the day and is
		/// due again tomorrow; setting true stores yesterday. With nothing stored the default is
		/// yesterday, so the first check is due.
		/// </summary>
		public bool Automatisch
		{
			get
			{
				if (DateTime.Today > Xamarin.Essentials.Preferences.Get("AutomatischeUpdateprüfung", DateTime.Today.AddDays(-1)))
					return true;
				return false;
			}
			set
			{
				if (value)
					Xamarin.Essentials.Preferences.Set("AutomatischeUpdateprüfung", DateTime.Today.AddDays(-1));
				else
					Xamarin.Essentials.Preferences.Set("AutomatischeUpdateprüfung", DateTime.Today);
			}
		}

		public PlayStoreUpdater()
		{
			// Shell is required because every prompt goes through Shell.Current.DisplayAlert.
			if (Shell.Current == null)
				throw new NotSupportedException("Der IXRITRA PlayStoreUpdater kann nur in einem Xamarin.Forms.Shell Projekt verwendet werden");

			PaketName = AppInfo.PackageName;
		}

		private async Task<Version> GetAppStoreVersion()
		{
			try
			{
				Logger.Verbose("GetAppStoreVersion");

				if (Anwendung.IsPlayStoreInstallation() == false)
				{
					Logger.Warning("App ist nicht über den Playstore installiert");
					return new Version();
				}

				if (Netzwerk.IsNetworkConnectionAvailable)
				{
					using (System.Net.WebClient c = new System.Net.WebClient())
					{
						Logger.Information("Download PlayStore Seite");
						var html = await c.DownloadStringTaskAsync(AppStoreUrl);

						System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("\"\\d*\\d\\.\\d*\\d\\.\\d*\\d\\.\\d*\\d\"");
						System.Text.RegularExpressions.MatchCollection m = r.Matches(html);
						if (m.Count > 0)
						{
							if (System.Version.TryParse(m[0].Value.Trim('"'), out System.Version v))
							{
								Logger.Information("Return Version:" + v.ToString());
								return v;
							}
							else
							{
								Logger.Information("Gefundene Version: KEINE");
							}
						}
					}
				}
				else
				{
					Logger.Information("Internet nicht verfügbar");
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "");
			}
			Logger.Information("Return Version:" + new Version(1, 0, 0, 0)?.ToString());
			return new Version(1, 0, 0, 0);
		}

		public async Task UpdateprüfenUndAutomatischInstallierenAsync(bool ManuellesUpdate = false)
		{
			try
			{
				Logger.Verbose("CheckForUpdate");
				// The store is queried even when the check is skipped; only the prompt depends on
				// ManuellesUpdate or Automatisch.
				var LiveUpdateVersion = await GetAppStoreVersion();
				string CurrentVersion = VersionTracking.CurrentVersion;
				Logger.Debug("CurrentVersion: " + CurrentVersion);
				Logger.Debug($"LiveUpdateVersion: {LiveUpdateVersion}");

				if (ManuellesUpdate || Automatisch)
				{
					// new Version throws on an unparsable CurrentVersion; that lands in the catch
					// below and is only logged.
					if (LiveUpdateVersion > new Version(VersionTracking.CurrentVersion))
					{
						var x = await Shell.Current.DisplayAlert(
							"Softwareupdate",
							Texte.UpdateInstallierenFrageText,
							"Installieren",
							Texte.SpäterNachfragenText);
						// Either answer pushes the next automatic prompt to tomorrow.
						if (x)
						{
							Logger.Information("Playstore wird geöffnet");
							await Browser.OpenAsync(AppStoreUrl);
							Automatisch = false;
							return;
						}
						else
						{
							Logger.Information("Playstore wird NICHT geöffnet");
							Automatisch = false;
							return;
						}
					}
					else
					{
						Logger.Information("kein Update notwenig");
						if (ManuellesUpdate)
						{
							await Shell.Current.DisplayAlert(
								"",
								Texte.KeinUpdateVorhandenText,
								"OK");
							// A manual check that finds nothing new turns automatic checks back on
							// at once.
							Automatisch = true;
						}
					}
				}
				else
				{
					Logger.Information("kein Update notwenig");
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "");
			}
		}

		/// <summary>
		/// Silent variant: no dialogs, no change to Automatisch, and false on any failure or
		/// non-store install.
		/// </summary>
		public async Task<bool> IsUpdateAvailable()
		{
			try
			{
				Logger.Verbose("GetAppStoreVersion");

				if (Anwendung.IsPlayStoreInstallation() == false)
				{
					Logger.Warning("App ist nicht über den Playstore installiert");
					return false;
				}

				var LiveUpdateVersion = await GetAppStoreVersion();
				string CurrentVersion = VersionTracking.CurrentVersion;

				if (LiveUpdateVersion > new Version(CurrentVersion))
				{
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "");
				return false;
			}
		}

	}
	/// <summary>
	/// User-facing German texts for the updater dialogs.
	/// </summary>
	class Texte
	{
		public const string AppÜberPlaystorInstalliert = "Diese Funktion ist deaktiviert, da die App über den PlayStore installiert wurde.";
		public const string KeineInternetVerbindungText = "Bitte überprüfen Sie Ihre Internetverbindung.";
		public const string SpäterNachfragenText = "Später nachfragen...";
		public const string UpdateInstallierenFrageText = "Es ist ein Update vorhanden. Möchten Sie es herunterladen und installieren?";
		public const string UpdatesWerdenHeruntergeladenWarteText = "Update wird heruntergeladen";
		public const string KeinUpdateVorhandenText = "Sie verwenden bereits die aktuellste Version.";
	}
}
