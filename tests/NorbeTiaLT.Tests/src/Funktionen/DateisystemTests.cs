using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using IXRITRA.Funktionen;
using IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb;
using Xunit;

namespace NorbeTiaLT.Tests.Funktionen
{
	public class DateisystemTests : IDisposable
	{
		private readonly string ordner = Path.Combine(Path.GetTempPath(), "nt-dateisystem-" + Guid.NewGuid().ToString("N"));

		public DateisystemTests() => Directory.CreateDirectory(ordner);

		public void Dispose() => Directory.Delete(ordner, true);

		[Fact]
		public void Dateiformat_erkennt_LiteDB_und_ZIP()
		{
			string db = Path.Combine(ordner, "e.liteDb");
			using (var d = new GsLiteDatabase(db)) { new GsLiteSchlüsselWertSpeicher(d, "x").Set("a", 1); }
			byte[] lite = File.ReadAllBytes(db);

			var ms = new MemoryStream();
			using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true)) zip.CreateEntry("NorbeTia.ini");
			byte[] zipDaten = ms.ToArray();

			Assert.True(Dateiformat.IstLiteDB(ref lite));
			Assert.False(Dateiformat.IstZIP(ref lite));
			Assert.True(Dateiformat.IstZIP(ref zipDaten));
			Assert.False(Dateiformat.IstLiteDB(ref zipDaten));
		}

		[Fact]
		public void NaechsterFreierDateiname_zaehlt_hoch()
		{
			string p = Path.Combine(ordner, "Projekt.db2");
			Assert.Equal(p, Dateisystem.GetNächstenFreienDateiNamen(p));
			File.WriteAllText(p, "");
			File.WriteAllText(Path.Combine(ordner, "Projekt (1).db2"), "");
			Assert.Equal(Path.Combine(ordner, "Projekt (2).db2"), Dateisystem.GetNächstenFreienDateiNamen(p));
		}

		[Fact]
		public async Task OrdnerKopieren_mit_Unterordnern_und_ohne_Ueberschreiben()
		{
			string q = Path.Combine(ordner, "q"), z = Path.Combine(ordner, "z");
			Directory.CreateDirectory(Path.Combine(q, "Log"));
			File.WriteAllText(Path.Combine(q, "Log", "a.txt"), "neu");
			Directory.CreateDirectory(Path.Combine(z, "Log"));
			File.WriteAllText(Path.Combine(z, "Log", "a.txt"), "alt");

			await Dateisystem.OrdnerKopierenAsync(q, z, false);
			Assert.Equal("alt", File.ReadAllText(Path.Combine(z, "Log", "a.txt")));
			await Dateisystem.OrdnerKopierenAsync(q, z, true);
			Assert.Equal("neu", File.ReadAllText(Path.Combine(z, "Log", "a.txt")));

			Assert.True(Dateisystem.ZugriffVorhanden(z, true));
			Assert.False(Dateisystem.ZugriffVorhanden(Path.Combine(ordner, "fehlt"), false));
		}
	}
}
