// Part of the NTRIP caster stand-in: RTCM 3 messages 1005/1006 (station ARP in ECEF) in frames with CRC-24Q.
using System;

namespace NtripCaster
{
    public static class Rtcm
    {
        /// <summary>1005: Stations-ARP, 152 Bit.</summary>
        public static byte[] Nachricht1005(int station, double breite, double laenge, double hoehe)
        {
            var b = new byte[19];
            Stationsteil(b, 1005, station, breite, laenge, hoehe);
            return b;
        }

        /// <summary>1006: wie 1005 und die Antennenhöhe (16 Bit, 0,1 mm), 168 Bit.</summary>
        public static byte[] Nachricht1006(int station, double breite, double laenge, double hoehe, double antenne)
        {
            var b = new byte[21];
            Stationsteil(b, 1006, station, breite, laenge, hoehe);
            Setzen(b, 152, 16, (long)Math.Round(antenne * 10000));
            return b;
        }

        static void Stationsteil(byte[] b, int nachricht, int station, double breite, double laenge, double hoehe)
        {
            // GRS80/WGS84: geografisch nach ECEF.
            const double a = 6378137.0, f = 1 / 298.257222101;
            double e2 = f * (2 - f), phi = breite * Math.PI / 180, lam = laenge * Math.PI / 180;
            double n = a / Math.Sqrt(1 - e2 * Math.Sin(phi) * Math.Sin(phi));
            double x = (n + hoehe) * Math.Cos(phi) * Math.Cos(lam);
            double y = (n + hoehe) * Math.Cos(phi) * Math.Sin(lam);
            double z = (n * (1 - e2) + hoehe) * Math.Sin(phi);
            int p = 0;
            p = Setzen(b, p, 12, nachricht);
            p = Setzen(b, p, 12, station);
            p = Setzen(b, p, 6, 0);        // ITRF-Jahr
            p = Setzen(b, p, 1, 1);        // GPS
            p = Setzen(b, p, 1, 1);        // GLONASS
            p = Setzen(b, p, 1, 0);        // Galileo
            p = Setzen(b, p, 1, 0);        // Referenzstation
            p = Setzen(b, p, 38, (long)Math.Round(x * 10000));
            p = Setzen(b, p, 1, 0);        // ein Oszillator
            p = Setzen(b, p, 1, 0);        // reserviert
            p = Setzen(b, p, 38, (long)Math.Round(y * 10000));
            p = Setzen(b, p, 2, 0);        // Viertelzyklus
            Setzen(b, p, 38, (long)Math.Round(z * 10000));
        }

        /// <summary>Schreibt len Bit ab Bitposition pos (Zweierkomplement für negative Werte).</summary>
        static int Setzen(byte[] b, int pos, int len, long wert)
        {
            for (int i = 0; i < len; i++)
            {
                int bit = (int)((wert >> (len - 1 - i)) & 1);
                int k = pos + i;
                b[k / 8] = (byte)(b[k / 8] & ~(0x80 >> (k % 8)) | (bit << (7 - k % 8)));
            }
            return pos + len;
        }

        /// <summary>Rahmen: 0xD3, 6 Bit reserviert, 10 Bit Länge, Nachricht, CRC-24Q.</summary>
        public static byte[] Rahmen(byte[] nachricht)
        {
            var r = new byte[nachricht.Length + 6];
            r[0] = 0xD3;
            r[1] = (byte)((nachricht.Length >> 8) & 0x03);
            r[2] = (byte)(nachricht.Length & 0xFF);
            Array.Copy(nachricht, 0, r, 3, nachricht.Length);
            uint crc = Crc24q(r, nachricht.Length + 3);
            r[nachricht.Length + 3] = (byte)(crc >> 16);
            r[nachricht.Length + 4] = (byte)(crc >> 8);
            r[nachricht.Length + 5] = (byte)crc;
            return r;
        }

        static uint Crc24q(byte[] b, int len)
        {
            uint crc = 0;
            for (int i = 0; i < len; i++)
            {
                crc ^= (uint)b[i] << 16;
                for (int j = 0; j < 8; j++)
                {
                    crc <<= 1;
                    if ((crc & 0x1000000) != 0) crc ^= 0x1864CFB;
                }
            }
            return crc & 0xFFFFFF;
        }
    }
}
