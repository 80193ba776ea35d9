using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb;
using LiteDB;
using Xunit;

namespace NorbeTiaLT.Tests.Funktionen
{
	// The settings database of the app's start (Kompatibilitaet LiteDB variant).
	public class EinstellungsDatenbankTests : IDisposable
	{
		private readonly string ordner = Path.Combine(Path.GetTempPath(), "nt-einst-" + Guid.NewGuid().ToString("N"));

		public EinstellungsDatenbankTests() => Directory.CreateDirectory(ordner);

		public void Dispose() => Directory.Delete(ordner, true);

		private string Datei => Path.Combine(ordner, "NorbeTiaEinstellungen.liteDb");

		[Fact]
		public async Task SchluesselWertSpeicher_RoundTrip_UeberNeuesOeffnen()
		{
			using (var db = new GsLiteDatabase(Datei))
			{
				var speicher = new GsLiteSchlüsselWertSpeicher(db, "LokaleEinstellungen");
				Assert.True(speicher.Set("Antennenhoehe", 1.85));
				Assert.False(speicher.Set("Antennenhoehe", 1.85));
				Assert.True(await speicher.SetAsync("Name", "Rover"));
			}

			using (var db = new GsLiteDatabase(Datei))
			{
				var speicher = new GsLiteSchlüsselWertSpeicher(db, "LokaleEinstellungen");
				Assert.Equal(1.85, speicher.Get("Antennenhoehe", 0.0));
				Assert.Equal("Rover", await speicher.GetAsync<string>("Name"));
				Assert.True(await speicher.ExistsAsync("Name"));
				// another shared name is another key space
				Assert.False(await new GsLiteSchlüsselWertSpeicher(db, "Eingabehilfen").ExistsAsync("Name"));
				Assert.Equal(7, speicher.Get("Fehlt", 7));
				Assert.Equal(0, await speicher.GetAsync<int>("Fehlt"));
			}
		}

		[Fact]
		public async Task FileStorage_Upload_GetFiles_Delete()
		{
			using var db = new GsLiteDatabase(Datei);
			await db.FileStorage.UploadAsync("Symbole\\punkt.svg", new byte[] { 1, 2, 3 });
			db.FileStorage.Upload("/Andere/x.svg", new byte[] { 9 });

			var dateien = db.FileStorage.GetFiles("/Symbole/");
			var datei = Assert.Single(dateien);
			Assert.Equal("/Symbole/punkt.svg", datei.FullName);
			Assert.Equal(new byte[] { 1, 2, 3 }, datei.ToArray());

			Assert.True(db.FileStorage.Delete("/Symbole/punkt.svg"));
			Assert.Empty(db.FileStorage.GetFiles("/Symbole/"));
		}

		[Fact]
		public void Konstruktor_mit_Dateiname_gibt_Mapper_weiter()
		{
			var mapper = new BsonMapper();
			using var db = new GsLiteDatabase(Datei, mapper);
			Assert.Same(mapper, db.Mapper);
		}
	}
}
