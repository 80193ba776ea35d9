using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Runtime;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using static NorbeTiaLT.Tests.Start.AppStart;
using Xamarin.Forms;
using Xunit;

namespace NorbeTiaLT.Tests.Daten
{
	// The all-files access (Android 11 MANAGE_EXTERNAL_STORAGE) the backups need: without it the set-up of a fresh
	// settings folder asks with a popup (ctrlZugriffAlleDateien) on the project list; a refusal is remembered. The
	// settings page then offers to grant it: the popup sends the user to the system's settings page and checks
	// again when the app resumes.
	[Collection("Xamarin.Forms headless")]
	public class BerechtigungTests
	{
		[Fact]
		public void Zugriff_auf_alle_Dateien_beim_Einrichten_abgelehnt_dann_in_den_Einstellungen_erteilt()
		{
			// a fresh settings folder (the one of the test run is put aside), no all-files access
			string parameter = Konstanten.Pfade.ParameterVerzeichnis;
			string beiseite = Path.Combine(Path.GetTempPath(), "nt-param-" + Guid.NewGuid().ToString("N"));
			NorbeTiaLT.Einstellungen.Programmeinstellungen.CnKonfig?.Dispose();
			NorbeTiaLT.Einstellungen.Programmeinstellungen.CnKonfig = null;
			Directory.Move(parameter, beiseite);
			Directory.CreateDirectory(parameter);
			HostSchnittstelle.AlleDateienZugriff = false;
			try
			{
				using var sitzung = AppStart.Starten();
				// the popup is hosted in the project list (it threw there: the list was no layout panel)
				string schirm = StartTests.WartenAuf(sitzung, "Dateisystem-Zugriff");
				Assert.Contains("Projekt auswählen", schirm);
				sitzung.Eingabe("tap " + Nummer(schirm, "Berechtigung nicht erteilen"));
				// refused: no backup is looked for, the start goes on; the start's next check does not ask again
				Assert.DoesNotContain("Lokale Datensicherung gefunden", StartTests.WartenAuf(sitzung, Konstanten.Texte.Lizenzschlüssel));
				Task<bool> start = sitzung.AufUi(() => new CheckAllFilesBerechtigung().CheckAllFilesAccessAsync());
				sitzung.AufRuheWarten();
				Assert.False(start.Result);

				// the settings page asks again; the system's settings page grants it, back in the app the popup closes
				sitzung.AufUi(() => Shell.Current.Navigation.PushAsync(new FormularEinstellungen(), false));
				sitzung.AufRuheWarten();
				sitzung.Eingabe("tap " + Nummer(sitzung.Bildschirm(), Konstanten.Texte.EinstellungenBerechtigungDateisystemErteilen));
				sitzung.Eingabe("tap " + Nummer(sitzung.Bildschirm(), "Berechtigung erteilen"));
				schirm = sitzung.Bildschirm();
				Assert.Contains("> Startet: android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION", schirm);
				Assert.DoesNotContain("Dateisystem-Zugriff", schirm);
				Assert.DoesNotContain(Konstanten.Texte.EinstellungenBerechtigungDateisystemErteilen, schirm);
				Assert.True(HostSchnittstelle.AlleDateienZugriff);
			}
			finally
			{
				HostSchnittstelle.AlleDateienZugriff = true;
				Xamarin.Essentials.Preferences.Set("BerechtigungAllFilesAccessGefragt", false);
				NorbeTiaLT.Einstellungen.Programmeinstellungen.CnKonfig?.Dispose();
				NorbeTiaLT.Einstellungen.Programmeinstellungen.CnKonfig = null;
				Directory.Delete(parameter, true);
				Directory.Move(beiseite, parameter);
			}
		}
	}
}
