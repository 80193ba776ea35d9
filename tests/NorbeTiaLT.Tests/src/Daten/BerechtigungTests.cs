using System.Linq;
using System.Threading.Tasks;
using Android.Runtime;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using Xamarin.Forms;
using Xunit;

namespace NorbeTiaLT.Tests.Daten
{
	// The all-files access (Android 11 MANAGE_EXTERNAL_STORAGE) the backups need: without it the settings page
	// offers to grant it; the popup (ctrlZugriffAlleDateien) sends the user to the system's settings page and
	// checks again when the app resumes. A refusal is remembered, so the start's check asks no more.
	[Collection("Xamarin.Forms headless")]
	public class BerechtigungTests
	{
		static int Nummer(string schirm, string text) =>
			int.Parse(schirm.Split('\n').First(z => z.Contains(text)).Split(':')[0]);

		[Fact]
		public void Zugriff_auf_alle_Dateien_abgelehnt_dann_in_den_Einstellungen_erteilt()
		{
			using var sitzung = AppStart.Starten();
			HostSchnittstelle.AlleDateienZugriff = false;
			try
			{
				sitzung.AufUi(() => Shell.Current.Navigation.PushAsync(new FormularEinstellungen(), false));
				sitzung.AufRuheWarten();
				sitzung.Eingabe("tap " + Nummer(sitzung.Bildschirm(), Konstanten.Texte.EinstellungenBerechtigungDateisystemErteilen));
				sitzung.Eingabe("tap " + Nummer(sitzung.Bildschirm(), "Berechtigung nicht erteilen"));
				Assert.Contains(Konstanten.Texte.EinstellungenBerechtigungDateisystemErteilen, sitzung.Bildschirm());
				// the start's check (App.OnStart) does not ask again
				Task<bool> start = sitzung.AufUi(() => new CheckAllFilesBerechtigung().CheckAllFilesAccessAsync());
				sitzung.AufRuheWarten();
				Assert.False(start.Result);

				// the settings page asks again; the system's settings page grants it, back in the app the popup closes
				sitzung.Eingabe("tap " + Nummer(sitzung.Bildschirm(), Konstanten.Texte.EinstellungenBerechtigungDateisystemErteilen));
				sitzung.Eingabe("tap " + Nummer(sitzung.Bildschirm(), "Berechtigung erteilen"));
				string schirm = sitzung.Bildschirm();
				Assert.Contains("> Startet: android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION", schirm);
				Assert.DoesNotContain("Dateisystem-Zugriff", schirm);
				Assert.DoesNotContain(Konstanten.Texte.EinstellungenBerechtigungDateisystemErteilen, schirm);
				Assert.True(HostSchnittstelle.AlleDateienZugriff);
			}
			finally
			{
				HostSchnittstelle.AlleDateienZugriff = true;
				Xamarin.Essentials.Preferences.Set("BerechtigungAllFilesAccessGefragt", false);
			}
		}
	}
}
