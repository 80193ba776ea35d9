using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXRITRA.Funktionen.Datenbank.SQLite;
using IXRITRA.Funktionen.Geokodierer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Xunit;

namespace NorbeTiaLT.Tests.Funktionen
{
	// Faults mended in 001: the SQLite JSON collection, the SQLite file lookup, the geocoder's country.
	public class SqliteUndGeokodiererTests : IDisposable
	{
		public class Eintrag
		{
			public long Id { get; set; }
			public string Name { get; set; }
			public double Wert { get; set; }
			public DateTime Datum { get; set; }
		}

		private readonly string datei = Path.Combine(Path.GetTempPath(), "nt-nosqlite-" + Guid.NewGuid().ToString("N") + ".db");
		private readonly GsSQLiteDatabase db;

		public SqliteUndGeokodiererTests() => db = GsSQLiteDatabase.OpenFromFile(datei);

		public void Dispose()
		{
			db.Dispose();
			Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
			File.Delete(datei);
		}

		[Fact]
		public void Insert_nach_Loeschen_der_hoechsten_Zeile_haelt_Id_gleich()
		{
			var c = db.Cn.GetCollection<Eintrag>("Eintraege");
			c.InsertBulk(new[] { new Eintrag { Name = "A" }, new Eintrag { Name = "B" }, new Eintrag { Name = "C" } }.ToList());
			Assert.True(c.Delete(3));

			var d = new Eintrag { Name = "D" };
			long id = c.Insert(d);
			Assert.Equal(id, d.Id);
			d.Name = "D2";
			Assert.True(c.Update(d));
			Assert.Equal("D2", c.FindById(d.Id).Name);
		}

		[Fact]
		public void Find_mit_lokaler_Variable_vergleicht_den_Wert()
		{
			var c = db.Cn.GetCollection<Eintrag>("Eintraege");
			c.InsertBulk(new[] { new Eintrag { Name = "A", Wert = 1.25 }, new Eintrag { Name = "B", Wert = 2.5 } }.ToList());
			string name = "B";
			Assert.Equal("B", Assert.Single(c.Find(x => x.Name == name)).Name);

			// a number on a German device
			double grenze = 1.5;
			var kultur = System.Globalization.CultureInfo.CurrentCulture;
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try { Assert.Equal("B", Assert.Single(c.Find(x => x.Wert > grenze)).Name); }
			finally { System.Globalization.CultureInfo.CurrentCulture = kultur; }

			// null, a date, and a number compared through its index column
			c.Insert(new Eintrag { Wert = 10, Datum = new DateTime(2026, 12, 17, 9, 30, 0) });
			Assert.Equal(10, Assert.Single(c.Find(x => x.Name == null)).Wert);
			DateTime stichtag = new DateTime(2026, 1, 1);
			Assert.Equal(10, Assert.Single(c.Find(x => x.Datum > stichtag)).Wert);
			c.EnsureIndex(x => x.Wert);
			Assert.Equal(10, Assert.Single(c.Find(x => x.Wert > 5)).Wert);
		}

		[Fact]
		public async Task GetFile_nimmt_Unterstrich_woertlich()
		{
			await db.FileStorage.UploadAsync("/Symbole/axb.svg", new byte[] { 1 });
			Assert.Null(await db.FileStorage.GetFileAsync("/Symbole/a_b.svg"));
			Assert.NotNull(await db.FileStorage.GetFileAsync("/Symbole/axb.svg"));
		}

		[Fact]
		public async Task Geokodierer_fragt_mit_dem_Land()
		{
			string adresse = null;
			var builder = WebApplication.CreateSlimBuilder();
			builder.Logging.ClearProviders();
			builder.WebHost.UseUrls("http://127.0.0.1:0");
			await using var app = builder.Build();
			app.MapGet("/geocode/json", (HttpRequest r) => { adresse = r.Query["address"]; return Results.Text("{\"results\":[]}", "application/json"); });
			await app.StartAsync();

			GoogleGeokodierer.Dienstadresse = app.Urls.First() + "/geocode/json";
			var ergebnis = await Task.Run(() => new GoogleGeokodierer("key").GetData("Wien", "Ring", "1", "AUT"));

			Assert.Empty(ergebnis);
			Assert.Equal("Ring 1 Wien,AUT", adresse);
		}
	}
}
