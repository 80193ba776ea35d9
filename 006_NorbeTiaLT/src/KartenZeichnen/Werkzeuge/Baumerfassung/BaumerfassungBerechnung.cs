/*
 * Extends BogenschnittBerechnung with tree attributes and turns them into attribute text. Each
 * value passes through a GetSachdatenValue overload, so unset values come out as empty strings.
 * SachdatenFeldBemerkung puts the values into a remark template, and ErstelleSachdatenFelder
 * returns them as name/value pairs. The stem value is the inherited ObjektDurchmesser.
 */
using System;
using System.Collections.Generic;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Baumerfassung
{
    internal class BaumerfassungBerechnung : NorbeTiaLT.KartenZeichnen.Werkzeuge.Bogenschnitt.BogenschnittBerechnung
    {
        private double _kroneDurchmesser = 0;
        private double _traufHöhe = 0;
        private double _baumHöhe = 0;
        private string _baumArt = string.Empty;

        public double KroneDurchmesser { get => _kroneDurchmesser; set { SetProperty(ref _kroneDurchmesser, value); } }
        public double TraufHöhe { get => _traufHöhe; set { SetProperty(ref _traufHöhe, value); } }
        public double Baumhöhe { get => _baumHöhe; set { SetProperty(ref _baumHöhe, value); } }
        public string Baumart { get => _baumArt; set { SetProperty(ref _baumArt, value); } }

        private string GetSachdatenValue(double Wert)
        {
            // Zero or negative counts as unset and gives an empty string. Example: 3.456 formats
            // as "3.46" where the culture uses a dot, and the Replace turns it into "3,46".
            if (Wert > 0)
            {
                return Wert.ToString("F2").Replace(".", ",");
            }

            return string.Empty;
        }

        private string GetSachdatenValue(string Wert)
        {
            // Null, empty or whitespace-only species gives an empty string.
            if (!string.IsNullOrWhiteSpace(Wert))
            {
                return Wert;
            }

            return string.Empty;
        }

        public string SachdatenFeldBemerkung(string bemerkung)
        {
            // The bemerkung argument must not be null. A placeholder that is absent from the
            // template leaves it unchanged, and each placeholder found is replaced at every
            // occurrence.
            bemerkung = bemerkung.Replace("@Stamm", GetSachdatenValue(ObjektDurchmesser));
            bemerkung = bemerkung.Replace("@Traufe", GetSachdatenValue(TraufHöhe));
            bemerkung = bemerkung.Replace("@Krone", GetSachdatenValue(KroneDurchmesser));
            bemerkung = bemerkung.Replace("@Höhe", GetSachdatenValue(Baumhöhe));
            bemerkung = bemerkung.Replace("@Baumart", GetSachdatenValue(Baumart));

            return bemerkung;
        }

        public List<KeyValuePair<string, string>> ErstelleSachdatenFelder()
        {
            var list = new List<KeyValuePair<string, string>>();

            // The pair names are the placeholder tokens without "@", always five pairs in this
            // fixed order, with empty values kept.
            list.Add(new KeyValuePair<string, string>("Stamm", GetSachdatenValue(ObjektDurchmesser)));
            list.Add(new KeyValuePair<string, string>("Traufe", GetSachdatenValue(TraufHöhe)));
            list.Add(new KeyValuePair<string, string>("Krone", GetSachdatenValue(KroneDurchmesser)));
            list.Add(new KeyValuePair<string, string>("Höhe", GetSachdatenValue(Baumhöhe)));
            list.Add(new KeyValuePair<string, string>("Baumart", GetSachdatenValue(Baumart)));

            return list;
        }

    }
}
