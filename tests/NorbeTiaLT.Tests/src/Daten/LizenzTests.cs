using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using Xunit;

namespace NorbeTiaLT.Tests.Daten
{
	// The licence page the start opens: activation and demo request go to the web API stand-in, which
	// refuses both; the pages show the refusal and the licence page stays.
	[Collection("Xamarin.Forms headless")]
	public class LizenzTests
	{
		[Fact]
		public void Aktivierung_wird_abgelehnt_und_gezeigt()
		{
			using var sitzung = AppStart.Starten();
			Assert.Contains(Konstanten.Texte.Lizenzschlüssel, sitzung.Bildschirm());
			sitzung.Eingabe("text 2 ABCD1234EFGH5678");
			sitzung.Eingabe("tap 3");
			Assert.Contains(Konstanten.Texte.LizenzUngültig, sitzung.Bildschirm());
			sitzung.Eingabe("answer 1");
			Assert.Contains(Konstanten.Texte.Lizenzschlüssel, sitzung.Bildschirm());
		}

		[Fact]
		public void Demo_Anfrage_wird_abgelehnt_und_gezeigt()
		{
			using var sitzung = AppStart.Starten();
			sitzung.Eingabe("tap 4");
			Assert.Contains("Demo anfordern", sitzung.Bildschirm());
			sitzung.Eingabe("text 2 Vermessungsbüro Test");
			sitzung.Eingabe("text 3 test@example.org");
			sitzung.Eingabe("tap 4");
			string schirm = sitzung.Bildschirm();
			Assert.Contains(Konstanten.Texte.LizenzDemoAktivierungsfehler, schirm);
			Assert.Contains("Demo-Anfrage abgelehnt", schirm);
			sitzung.Eingabe("answer 1");
			Assert.Contains("Demo anfordern", sitzung.Bildschirm());
		}
	}
}
