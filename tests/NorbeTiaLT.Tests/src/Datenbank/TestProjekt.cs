using System;
using System.IO;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Projekt;

namespace NorbeTiaLT.Tests.Datenbank
{
    /// <summary>
    /// A project file in its own temp folder, removed at the end.
    /// </summary>
    internal sealed class TestProjekt : IAsyncDisposable
    {
        public string Ordner { get; } = Path.Combine(Path.GetTempPath(), "ntlt-db-" + Guid.NewGuid().ToString("N"));
        public Projekt Projekt { get; }

        public TestProjekt(string Name = "Test")
        {
            Directory.CreateDirectory(Ordner);
            Projekt = new Projekt(Path.Combine(Ordner, Name + ".db2"));
        }

        public static async Task<TestProjekt> OffenAsync(string Name = "Test")
        {
            var t = new TestProjekt(Name);
            await t.Projekt.OpenAsync();
            return t;
        }

        /// <summary>
        /// A point with a current position (ALT 0) in LST and a current height.
        /// </summary>
        public async Task<Punkt> PunktAsync(string PNR, decimal X, decimal Y, decimal Z, string LST = "489")
        {
            var p = new Punkt { PNR = PNR, SY = "100", OA = "1" };
            await Projekt.Punkte.InsertAsync(p);
            await Projekt.Lagen.InsertAsync(new Lage { PunktId = p.ID, X = X, Y = Y, LST = LST, ALT = 0 });
            await Projekt.Hoehen.InsertAsync(new Hoehe { PunktId = p.ID, Z = Z, HST = "170", ALT = 0 });
            return p;
        }

        public async Task<Berechnung> BerechnungAsync()
        {
            var b = new Berechnung { AKTIV = true, DATUM = new DateTime(2024, 5, 6, 7, 8, 9), TYP = Typdefinitionen.BERECHNUNG, GELOESCHT = false };
            await Projekt.Berechnungen.InsertAsync(b);
            return b;
        }

        public async Task<Berechnungsschritt> SchrittAsync(Berechnung b, string P1, decimal X, decimal Y, decimal Z)
        {
            var s = new Berechnungsschritt { BERECHNUNG_ID = b.ID, TYP = Typdefinitionen_BS.Messung };
            s.Werte.P1 = P1;
            s.Werte.X = X;
            s.Werte.Y = Y;
            s.Werte.Z = Z;
            await Projekt.Berechnungsschritte.InsertAsync(s);
            return s;
        }

        public async ValueTask DisposeAsync()
        {
            await Projekt.CloseAsync();
            try { Directory.Delete(Ordner, true); } catch (IOException) { }
        }
    }
}
