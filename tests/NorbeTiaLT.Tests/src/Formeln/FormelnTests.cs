using System;
using NorbeTia.Formeln;
using NorbeTia.Formeln.Formeln;
using Xunit;

namespace NorbeTiaLT.Tests.Formeln
{
    // 004 NorbeTiaFormeln. Coordinates: Y east, X north, directions in radians from X towards Y
    // (gon via Helfer). Qstr stays 1 (its default); no test changes it.
    public class FormelnTests
    {
        [Fact]
        public void Polar_aus_Koordinatendifferenz()
        {
            // ΔY = -3, ΔX = -4: distance 5, direction 200 gon + atan(3/4) = 200 + 40.9666 gon
            Polar p = new Polar(new Ortho(100, 200, 0).get_Delta(new Ortho(97, 196, 0)));
            Assert.Equal(5, p.Strecke, 6);
            Assert.Equal(240.9666, Helfer.Bogenmaß_zu_Gradmaß(p.Richtung), 4);
        }

        [Fact]
        public void Ortho_aus_Polar_mit_Zenit()
        {
            // slope 10 at zenith 50 gon: horizontal 10·sin45° = 7.0711, at 50 gon split into Y = X = 5; Z = 10·cos45°
            Polar p = new Polar { Strecke = 10, Richtung = Helfer.Gradmaß_zu_Bogenmaß(50), Zenit = Helfer.Gradmaß_zu_Bogenmaß(50) };
            Ortho o = new Ortho(p, true);
            Assert.Equal(5, o.Y, 6);
            Assert.Equal(5, o.X, 6);
            Assert.Equal(7.0711, o.Z, 4);
        }

        [Fact]
        public void Ortho_aus_Polar_ohne_Zenit_hat_Z_0()
        {
            // Zenit 0 means a horizontal distance: the point lies 10 east, and has no height difference
            Ortho o = new Ortho(new Polar { Strecke = 10, Richtung = Helfer.Gradmaß_zu_Bogenmaß(100) }, true);
            Assert.Equal(10, o.Y, 6);
            Assert.Equal(0, o.X, 6);
            Assert.Equal(0, o.Z);
        }

        static KreisGeradenschnitt KreisGerade(double radius, double par)
        {
            // line PA(0,0) → PE(Y 3, X 4), direction (0.6, 0.8); circle around PM(Y 5.4, X 2.2)
            return new KreisGeradenschnitt { PA = new Ortho(0, 0, 0), PE = new Ortho(3, 4, 0), PM = new Ortho(5.4, 2.2, 0), Radius = radius, Par = par };
        }

        [Fact]
        public void KreisGeradenschnitt_zwei_Schnittpunkte()
        {
            // PM lies 3 right of the line, foot F(3, 4); half chord sqrt(25 - 9) = 4: F ∓ 4·(0.6, 0.8)
            KreisGeradenschnitt k = KreisGerade(5, 0);
            k.Init();
            Assert.Equal(KreisGeradenschnitt.StatusCodes.OK, k.Status);
            Assert.Equal(0.6, k.PS1.Y, 6);
            Assert.Equal(0.8, k.PS1.X, 6);
            Assert.Equal(5.4, k.PS2.Y, 6);
            Assert.Equal(7.2, k.PS2.X, 6);
            Assert.Equal(Math.Acos(0.6), k.Tau, 6);   // angle between line and circle: PI/2 - asin(3/5)
        }

        [Fact]
        public void KreisGeradenschnitt_Parallelversatz()
        {
            // the line moved 3 to the right runs through (Y 2.4, X -1.8) and through PM itself:
            // PM ∓ 5·(0.6, 0.8), at right angles to the circle
            KreisGeradenschnitt k = KreisGerade(5, 3);
            k.Init();
            Assert.Equal(2.4, k.PS1.Y, 6);
            Assert.Equal(-1.8, k.PS1.X, 6);
            Assert.Equal(8.4, k.PS2.Y, 6);
            Assert.Equal(6.2, k.PS2.X, 6);
            Assert.Equal(Math.PI / 2, k.Tau, 6);

            // a line running west (PE.X = PA.X): 3 to its right is north, through PM(Y -4, X 3)
            k = new KreisGeradenschnitt { PA = new Ortho(0, 0, 0), PE = new Ortho(-10, 0, 0), PM = new Ortho(-4, 3, 0), Radius = 5, Par = 3 };
            k.Init();
            Assert.Equal(1, k.PS1.Y, 4);
            Assert.Equal(3, k.PS1.X, 4);
            Assert.Equal(-9, k.PS2.Y, 4);
            Assert.Equal(3, k.PS2.X, 4);
        }

        [Fact]
        public void KreisGeradenschnitt_Fehler_halten_die_Berechnung_an()
        {
            KreisGeradenschnitt k = KreisGerade(-5, 0);
            k.Init();
            Assert.Equal(KreisGeradenschnitt.StatusCodes.RadiusKleinerNull, k.Status);
            k.Radius = 5;
            k.PE = new Ortho(0, 0, 0);
            k.Init();
            Assert.Equal(KreisGeradenschnitt.StatusCodes.AnfEndpktGleich, k.Status);
            k.PE = new Ortho(3, 4, 0);
            k.Init();
            Assert.Equal(KreisGeradenschnitt.StatusCodes.OK, k.Status);
        }

        [Fact]
        public void TangentenSchnitt_rechtwinklig()
        {
            // tangent 1 (0,0)→(10,10), tangent 2 (Y 20, X 0)→(10,10): they meet at S(10,10) at right
            // angles, so the tangent length equals the radius 5; BA/BE lie 5 from S towards PA1/PA2,
            // BM 5 from BA towards the south: 10 - 5/sqrt2 = 6.4645, 10 + 5/sqrt2 = 13.5355
            TangentenSchnitt t = new TangentenSchnitt { PA1 = new Ortho(0, 0, 0), PE1 = new Ortho(10, 10, 0), PA2 = new Ortho(20, 0, 0), PE2 = new Ortho(10, 10, 0), Radius = 5 };
            t.Rechnen();
            Assert.Equal(Math.PI / 2, t.SchnittWinkel, 6);
            Assert.Equal(1, t.SchnittGüte, 6);
            Assert.Equal(5, t.Tangentenlänge, 6);
            Assert.Equal(6.4645, t.BA.Y, 4);
            Assert.Equal(6.4645, t.BA.X, 4);
            Assert.Equal(13.5355, t.BE.Y, 4);
            Assert.Equal(6.4645, t.BE.X, 4);
            Assert.Equal(10, t.BM.Y, 4);
            Assert.Equal(2.9289, t.BM.X, 4);
            Assert.Equal(0, t.BM.Z);
        }

        [Fact]
        public void KreisBogenschnitt_rechts_von_MP1_MP2()
        {
            // MP1→MP2 runs 10 east; radii 6 and 8 form a 6-8-10 triangle: foot 3.6 along, 4.8 to the
            // right (south); the circles cut at 100 gon
            KreisBogenschnitt kb = new KreisBogenschnitt { MP1 = new Ortho(100, 200, 0), MP2 = new Ortho(110, 200, 0), R1 = 6, R2 = 8 };
            kb.Init();
            kb.Rechnen();
            Assert.Equal(KreisBogenschnitt.InitCodes.Ok, kb.Status);
            Assert.Equal(103.6, kb.Werte.Y, 6);
            Assert.Equal(195.2, kb.Werte.X, 6);
            Assert.Equal(100, Helfer.Bogenmaß_zu_Gradmaß(kb.SchnittWinkel), 6);
        }

        [Theory]
        [InlineData(6, 8, 100, KreisBogenschnitt.InitCodes.P1P2Ident)]
        [InlineData(2, 3, 110, KreisBogenschnitt.InitCodes.RinnenNORadSummeZuKlein)]     // 2 + 3 < 10
        [InlineData(2, 13, 110, KreisBogenschnitt.InitCodes.RinnenNORadSummeZuKlein)]    // circle 1 inside circle 2
        [InlineData(4, 6, 110, KreisBogenschnitt.InitCodes.RaderSchneidetP1)]            // 4 + 6 = 10: they touch
        [InlineData(5, 5.02, 110, KreisBogenschnitt.InitCodes.RaderSchneidetP2)]         // sin γ = 0.126 < sin 9°
        [InlineData(12, 5, 110, KreisBogenschnitt.InitCodes.UnregelE)]                   // foot 10.95 beyond MP2
        public void KreisBogenschnitt_Status(double r1, double r2, double y2, KreisBogenschnitt.InitCodes status)
        {
            KreisBogenschnitt kb = new KreisBogenschnitt { MP1 = new Ortho(100, 200, 0), MP2 = new Ortho(y2, 200, 0), R1 = r1, R2 = r2 };
            kb.Init();
            kb.Rechnen();
            Assert.Equal(status, kb.Status);
        }
    }
}
