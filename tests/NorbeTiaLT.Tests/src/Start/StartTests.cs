using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Klassen;
using Xunit;

namespace NorbeTiaLT.Tests.Start
{
	[Collection("Xamarin.Forms headless")]
	public class StartTests
	{
		[Fact]
		public void Start_ohne_Lizenz_zeigt_die_Lizenzeingabe_über_der_Projektliste()
		{
			using var sitzung = AppStart.Starten();
			string schirm = sitzung.Bildschirm();
			Assert.Contains(Konstanten.Texte.Lizenzschlüssel, schirm);
			Assert.True(File.Exists(Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "NorbeTiaEinstellungen.liteDb")));

			Assert.NotNull(FormularProjektauswahl.Current);

			// back does not pass the check: without an active licence the app ends
			sitzung.Eingabe("back");
			Assert.True(sitzung.Beendet);
		}
	}
}
