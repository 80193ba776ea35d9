using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NorbeTia.Datenbank;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.SicherungUndWiederherstellung;
using NorbeTiaLT.Tests.Start;
using Xunit;

namespace NorbeTiaLT.Tests.Daten
{
	// Leaving the app (quit: OnPause, OnStop, OnDestroy) runs App.OnSleep, which backs up the edited projects and the
	// changed settings (Sicherung/<Name>/<Zeit>.bak); a settings folder set up afresh offers the newest "Parameter"
	// backup and restores it.
	[Collection("Xamarin.Forms headless")]
	public class SicherungTests
	{
		[Fact]
		public void Quit_sichert_Projekt_und_Einstellungen_die_beim_Einrichten_zurueckkommen()
		{
			string name = "sich" + Guid.NewGuid().ToString("N").Substring(0, 6);
			string sy = new Random().Next(50000, 59999).ToString();
			int vorher;
			using (var erste = AppStart.Starten())
			{
				erste.Ausführen(async () =>
				{
					Projekt p = await Projektmanager.Instanz.ErstelleNeuesProjektAsync(name);
					await p.OpenAsync();
					await p.Punkte.InsertAsync(new Punkt { PNR = "1", SY = "1000", OA = "1" });
					Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.SY.Insert(new NorbeTiaLT.Einstellungen.Eingabehilfen.Eingabehilfe_SY { SY = sy, Bezeichnung = "Sicherungstest" });
					return true;
				});
				vorher = Directory.GetFiles(Sicherung.Instance.GetSicherungsPfad("Parameter"), "*.bak").Length;
				erste.Eingabe("quit");
				Assert.True(erste.Beendet);
			}
			Assert.Single(Directory.GetFiles(Sicherung.Instance.GetSicherungsPfad(name), "*.bak"));
			Assert.Equal(vorher + 1, Directory.GetFiles(Sicherung.Instance.GetSicherungsPfad("Parameter"), "*.bak").Length);

			// a fresh settings folder in a later start: its set-up offers the newest backup
			using var sitzung = AppStart.Starten();
			string neu = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nt-param-" + Guid.NewGuid().ToString("N"))).FullName;
			Task t = sitzung.AufUi(() => new Programmeinstellungen().LadenAsync(neu));
			sitzung.AufRuheWarten();
			string schirm = sitzung.Bildschirm();
			Assert.True(schirm.Contains("Lokale Datensicherung gefunden"), schirm + t.Status + t.Exception);
			sitzung.Eingabe("answer Ja, Sicherung wiederherstellen");
			Assert.True(t.IsCompleted, sitzung.Bildschirm());
			using var db = new LiteDB.LiteDatabase(new LiteDB.ConnectionString { Filename = Path.Combine(neu, "NorbeTiaEinstellungen.liteDb"), ReadOnly = true });
			Assert.Contains(db.GetCollection("Eingabehilfe_SY").FindAll(), d => d["SY"].AsString == sy);
		}
	}
}
