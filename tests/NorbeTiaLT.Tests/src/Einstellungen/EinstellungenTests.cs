using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using NorbeTia.Datenbank;
using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.Einstellungen.Eingabehilfen;
using NorbeTiaLT.Einstellungen.Eingabehilfen.Models;

using Xunit;

namespace NorbeTiaLT.Tests.Einstellungen
{
	public class EinstellungenTests : IDisposable
	{
		readonly string _ordner = Path.Combine(Path.GetTempPath(), "xf-einst-" + Guid.NewGuid().ToString("N"));

		public EinstellungenTests() { Directory.CreateDirectory(_ordner); }

		public void Dispose() { try { Directory.Delete(_ordner, true); } catch (IOException) { } }

		string Datei(string name) => Path.Combine(_ordner, name);

		[Fact]
		public async Task Einstellungen_speichern_und_wieder_laden()
		{
			using (var cn = new NorbeTiaEinstellungenLiteDB(Datei("NorbeTiaEinstellungen.liteDb")))
			{
				var gnss = new GNSS_AllgemeineEinstellungen();
				await gnss.LadenAsync(cn);
				Assert.Equal(0.03, gnss.KQ_max);
				gnss.KQ_max = 0.05;
				new LokaleEinstellungen(cn).GeoTagging = true;
			}

			using (var cn = new NorbeTiaEinstellungenLiteDB(Datei("NorbeTiaEinstellungen.liteDb")))
			{
				var gnss = new GNSS_AllgemeineEinstellungen();
				await gnss.LadenAsync(cn);
				Assert.Equal(0.05, gnss.KQ_max);
				Assert.True(new LokaleEinstellungen(cn).GeoTagging);
			}
		}

		[Fact]
		public async Task Ini_Abweichung_Epochen_Max_landet_in_Abweichung_Epochen_max()
		{
			File.WriteAllText(Datei("NorbeTia.ini"), "[GPS]\nGPS_KQ_Max = 0,02\nGPS_Abweichung_Epochen_Max = 0,07\n");
			using (var cn = new NorbeTiaEinstellungenLiteDB(Datei("NorbeTiaEinstellungen.liteDb")))
			{
				var gnss = new GNSS_AllgemeineEinstellungen();
				await gnss.LadenAsync(cn);
				await gnss.DoIniUpdateAsync();

				Assert.Equal(0.02, gnss.KQ_max);
				Assert.Equal(0.07, gnss.Abweichung_Epochen_max);
				Assert.Equal(0.03, gnss.NachmessungGrenzwert);
				Assert.False(File.Exists(Datei("NorbeTia.ini")));
			}
		}

		[Fact]
		public void Symbolcodes_aus_XML_Bytes_mit_einem_Argument()
		{
			// As Programmeinstellungen.SymbolCodeLadenAsync and CheckDbDefaultsKlasse call it.
			string xml = "<?xml version=\"1.0\"?><ArrayOfEingabehilfe_SY>"
				+ "<Eingabehilfe_SY><SY>b1</SY><Bezeichnung>Laubbaum</Bezeichnung>"
				+ "<Sachdatenfelder><Sachdatenfeld><Name>Umfang</Name><Feldfunktion>Stammdurchmesser</Feldfunktion></Sachdatenfeld></Sachdatenfelder></Eingabehilfe_SY>"
				+ "<Eingabehilfe_SY><SY>gp</SY><Bezeichnung>Grenzpunkt</Bezeichnung></Eingabehilfe_SY>"
				+ "</ArrayOfEingabehilfe_SY>";

			var liste = Eingabehilfen.EingabehilfeWertSy(Encoding.UTF8.GetBytes(xml));

			Assert.Equal(2, liste.Count);
			Assert.Equal("b1 - Laubbaum", liste[0].ToString());
			Assert.True(liste[0].HatBaumfunktion());
			Assert.False(liste[1].HatBaumfunktion());
		}

		[Fact]
		public void Verschmelzen_übernimmt_Reflektorhöhen_mit_RH()
		{
			using (var cnQuelle = new NorbeTiaEinstellungenLiteDB(Datei("Quelle.liteDb")))
			using (var cnZiel = new NorbeTiaEinstellungenLiteDB(Datei("Ziel.liteDb")))
			{
				var quelle = new Eingabehilfen();
				quelle.Laden(cnQuelle);
				var ziel = new Eingabehilfen();
				ziel.Laden(cnZiel);
				quelle.RH.Insert(new Eingabehilfe_RH_AH() { Art = Eingabehilfe_RH_AH.eArt.Reflektorhöhe, Höhe = 1.6m, Standard = true });
				ziel.RH.Insert(new Eingabehilfe_RH_AH() { Art = Eingabehilfe_RH_AH.eArt.Antennenhöhe, Höhe = 2.0m });

				new ParameterVerschmelzenOptionen() { RH = true }.Merge(quelle, ziel);

				var rh = ziel.RH.FindAll().Single();
				Assert.Equal(1.6m, rh.Höhe);
				Assert.Equal(Eingabehilfe_RH_AH.eArt.Reflektorhöhe, rh.Art);
			}
		}
	}
}
