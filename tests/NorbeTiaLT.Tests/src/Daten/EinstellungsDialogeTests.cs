using System.Linq;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using static NorbeTiaLT.Tests.Start.AppStart;
using Xamarin.Forms;
using Xunit;

namespace NorbeTiaLT.Tests.Daten
{
	// The settings page's shared setting dialogs (also offered on the antenna connection page): antenna height and
	// height status, chosen by typed input and stored in the settings.
	[Collection("Xamarin.Forms headless")]
	public class EinstellungsDialogeTests
	{
		[Fact]
		public void Antennenhoehe_und_Hoehenstatus_werden_gewaehlt_und_gespeichert()
		{
			using var sitzung = AppStart.Starten();
			var einstellung = sitzung.AufUi(() => Projektmanager.Instanz.Einstellung);
			double altHöhe = sitzung.AufUi(() => einstellung.Globalparameter.GNSS.GPS_AH);
			string altHst = sitzung.AufUi(() => einstellung.LokaleEinstellungen.Standard_HST);
			sitzung.AufUi(() => Shell.Current.Navigation.PushAsync(new FormularEinstellungen(), false));
			sitzung.AufRuheWarten();
			try
			{
				sitzung.Eingabe("tap " + Nummer(sitzung.Bildschirm(), "] Antennenhöhe"));
				sitzung.Eingabe("tap " + Nummer(sitzung.Bildschirm(), "] 2.2m"));
				Assert.Equal(2.2, sitzung.AufUi(() => einstellung.Globalparameter.GNSS.GPS_AH), 6);

				// manual input: the prompt takes a height in metres
				sitzung.Eingabe("tap " + Nummer(sitzung.Bildschirm(), "] Antennenhöhe"));
				sitzung.Eingabe("tap " + Nummer(sitzung.Bildschirm(), "] manuell"));
				sitzung.Eingabe("answer 1,65");
				Assert.Equal(1.65, sitzung.AufUi(() => einstellung.Globalparameter.GNSS.GPS_AH), 6);

				sitzung.Eingabe("tap " + Nummer(sitzung.Bildschirm(), "aktuelles Höhensystem"));
				string liste = sitzung.Bildschirm();
				sitzung.Eingabe("tap " + Nummer(liste, "NHN (DHHN2016) - 170"));
				Assert.Equal("170", sitzung.AufUi(() => einstellung.LokaleEinstellungen.Standard_HST));
				Assert.Contains("aktuelles Höhensystem | 170", sitzung.Bildschirm());
			}
			finally
			{
				sitzung.AufUi(() =>
				{
					einstellung.Globalparameter.GNSS.GPS_AH = altHöhe;
					einstellung.LokaleEinstellungen.Standard_HST = altHst;
					return true;
				});
			}
		}
	}
}
