using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Projekt;
using Xunit;

namespace NorbeTiaLT.Tests.Datenbank
{
    public class ProjektTests
    {
        [Fact]
        public async Task Projekt_anlegen_schreibt_Datei_mit_Tabellen()
        {
            await using var t = await TestProjekt.OffenAsync("Neu");
            Assert.True(File.Exists(t.Projekt.Pfad));
            Assert.Equal("Neu", t.Projekt.Bezeichnung);
            var tabellen = await t.Projekt.DbConnection.QueryScalarsAsync<string>("SELECT name FROM sqlite_master WHERE type='table'");
            foreach (var n in new[] { "PUNKTE", "LAGEN", "HOEHEN", "PARAMETER", "Berechnung", "Berechnungsschritt", "GrafikObjekt", "Grafikkoordinate", "GrafikEigenschaft", "Blob" })
                Assert.Contains(n, tabellen);
        }

        [Fact]
        public async Task Punkt_mit_Lage_und_Hoehe_kommt_mit_Lagen_zurueck()
        {
            await using var t = await TestProjekt.OffenAsync();
            await t.PunktAsync("a1", 5600000.123m, 32500000.456m, 101.5m);

            var p = await t.Projekt.Punkte.GetAsync("A1");
            Assert.NotNull(p);
            var l = Assert.Single(p.Lagen);
            Assert.Equal(5600000.123m, l.X);
            Assert.Equal(32500000.456m, l.Y);
            var h = Assert.Single(await t.Projekt.Hoehen.GetAsync(p));
            Assert.Equal(101.5m, h.Z);
            Assert.True(await t.Projekt.Punkte.IstPunktnummerVergeben("A1"));
        }

        [Fact]
        public async Task Berechnung_mit_Schritten_wird_gespeichert_und_gelesen()
        {
            var t = await TestProjekt.OffenAsync();
            var b = await t.BerechnungAsync();
            var s1 = await t.SchrittAsync(b, "1", 1.5m, 2.25m, 3m);
            s1.Werte.GNSS_DAT = new DateTime(2024, 1, 2, 3, 4, 5);
            s1.Werte.GNSS_ANZEP = 10;
            s1.Werte.SCHRAEG = true;
            s1.Werte.lstSachdaten.Add(new System.Collections.Generic.KeyValuePair<string, string>("Baumart", "Eiche=alt"));
            await t.Projekt.Berechnungsschritte.UpdateAsync(s1);
            var s2 = await t.SchrittAsync(b, "2", 4m, 5m, 6m);
            s2.GELOESCHT = "1";
            await t.Projekt.Berechnungsschritte.UpdateAsync(s2);

            // read back through a new connection
            await t.Projekt.CloseAsync();
            await t.Projekt.OpenAsync();
            var b2 = Assert.Single(await t.Projekt.Berechnungen.GetAllAsync());
            Assert.Equal(Typdefinitionen.BERECHNUNG, b2.TYP);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), b2.DATUM);
            var schritte = await t.Projekt.Berechnungsschritte.GetAll(b2);
            var s = Assert.Single(schritte);
            Assert.Equal(Typdefinitionen_BS.Messung, s.TYP);
            Assert.Equal("1", s.Werte.P1);
            Assert.Equal(2.25m, s.Werte.Y);
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), s.Werte.GNSS_DAT);
            Assert.True(s.Werte.SCHRAEG);
            Assert.Equal("Eiche=alt", s.Werte.lstSachdaten.Single(x => x.Key == "Baumart").Value);
            Assert.Equal(ePunktcode.PUNKT_NEU, s.Punktcode);
            Assert.StartsWith("FIX 10 EP", s.FIXText);
            Assert.Single(await t.Projekt.Berechnungsschritte.GetAllByPNR(b2, "1"));
            await t.DisposeAsync();
        }

        [Fact]
        public async Task Datei_ohne_Datenbank_laesst_das_Projekt_geschlossen_und_neuer_Versuch_oeffnet()
        {
            await using var t = new TestProjekt();
            File.WriteAllText(t.Projekt.Pfad, new string('x', 4096));
            await Assert.ThrowsAnyAsync<Exception>(() => t.Projekt.OpenAsync());
            Assert.False(t.Projekt.IsOpen);

            File.WriteAllBytes(t.Projekt.Pfad, new byte[0]);
            await t.Projekt.OpenAsync();
            Assert.True(t.Projekt.IsOpen);
            Assert.NotNull(t.Projekt.Berechnungen);
            await t.BerechnungAsync();
            Assert.Single(await t.Projekt.Berechnungen.GetAllAsync());
        }

        [Fact]
        public async Task Suche_nach_Punktnummer_uebergeht_Schritte_ohne_P1()
        {
            await using var t = await TestProjekt.OffenAsync();
            var b = await t.BerechnungAsync();
            var s1 = await t.SchrittAsync(b, "1", 1m, 2m, 3m);
            await t.SchrittAsync(b, null, 4m, 5m, 6m);

            Assert.Equal(s1.ID, Assert.Single(await t.Projekt.Berechnungsschritte.GetAllByPNR(b, "1")).ID);
            Assert.Empty(await t.Projekt.Berechnungsschritte.GetAllByPNR(b, null));
        }

        [Fact]
        public async Task Werte_melden_Aenderungen_mit_Feldnamen_und_Abbruch_stellt_Werte_wieder_her()
        {
            var s = new Berechnungsschritt();
            s.Werte.P1 = "7";
            var namen = new System.Collections.Generic.List<string>();
            s.Werte.PropertyChanged += (o, e) => namen.Add(e.PropertyName);
            var fix = 0;
            s.PropertyChanged += (o, e) => { if (e.PropertyName == nameof(Berechnungsschritt.FIXText)) fix++; };

            var raw = s._RAW_Werte;
            s.Werte.GNSS_AH = 1.8m;
            s.Werte.GNSS_ANZEP = 5;
            s.Werte.SY = "200";
            Assert.Equal(new[] { "GNSS_AH", "GNSS_ANZEP", "SY" }, namen);
            Assert.Equal(1, fix);

            s._RAW_Werte = raw;
            Assert.Equal("7", s.Werte.P1);
            Assert.Null(s.Werte.GNSS_AH);
        }

        [Fact]
        public async Task Grafikobjekte_ohne_Zeilen_haben_leere_Listen_und_werden_verbunden()
        {
            await using var t = await TestProjekt.OffenAsync();
            var leer = new GrafikObjekt { GEOMETRIE = 99, LST = "489" };
            await t.Projekt.Grafikobjekte.InsertAsync(leer);
            var linie = new GrafikObjekt { GEOMETRIE = (int)GrafikObjekt.eGEOMETRIE.LINIE };
            await t.Projekt.Grafikobjekte.InsertAsync(linie);
            await t.Projekt.DbConnection.InsertAsync(new Grafikkoordinate { OBJEKT_ID = linie.ID, X = 1m, Y = 2m });
            await t.Projekt.GrafikEingenschaften.InsertAsync(new GrafikEigenschaft { OBJEKT_ID = linie.ID, Name = "Bezeichnung", Wert = "Zaun" });

            var alle = await t.Projekt.Grafikobjekte.GetAllAsync();
            Assert.Empty(alle.Single(x => x.ID == leer.ID).lstKoordinaten);
            Assert.Empty(alle.Single(x => x.ID == leer.ID).lstGrafikEigenschaften);
            var l = alle.Single(x => x.ID == linie.ID);
            Assert.Equal(2m, Assert.Single(l.lstKoordinaten).Y);

            await t.Projekt.GrafikEingenschaften.DeleteAsync(l.lstGrafikEigenschaften[0]);
            await t.Projekt.GrafikKoordinaten.DeleteAsync(l.lstKoordinaten[0]);
            l = (await t.Projekt.Grafikobjekte.GetAllAsync(new System.Collections.Generic.List<int> { linie.ID })).Single();
            Assert.Empty(l.lstKoordinaten);
            Assert.Empty(l.lstGrafikEigenschaften);
        }
    }
}
