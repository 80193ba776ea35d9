/*
 * Looks up geoid heights from the GEOID table. The grid spacing is determined from the table on
 * the first lookup and cached in the two spacing fields. Each lookup then reads the grid points
 * inside a box extending one spacing around the queried position. It returns the height of a point
 * hit exactly, or else an inverse-distance-weighted mean of the points found, rounded to three
 * decimals.
 */
using NorbeTia.Datenbank.GeoId.Modell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NorbeTia.Datenbank.GeoId.Tabellen
{
    public class TblGeoid
    {
        #region privat
        private GeoidDatenbank db;
        /// <summary>
        /// Taken from the database at construction, so that database's connection must exist before
        /// this table object is made.
        /// </summary>
        private SQLite.SQLiteAsyncConnection cn;
        /// <summary>
        /// The grid spacing of this table; 0 until the first lookup queries it.
        /// </summary>
        private double _Gitterabstand_X;
        private double _Gitterabstand_Y;
        /// <summary>
        /// A grid point read for one lookup; Strecke_tmp holds its planar distance to the queried
        /// position in coordinate units.
        /// </summary>
        private class Gitterpunkt
        {
            public double Breite;
            public double Länge;
            public double Höhe;
            public bool Höhe_ist_Pseudowert;
            public double Strecke_tmp;
        }

        #endregion privat

        #region internal
        internal TblGeoid(GeoidDatenbank projekt)
        {
            this.db = projekt;
            this.cn = projekt.cn;
            _Gitterabstand_X = 0;
            _Gitterabstand_Y = 0;
        }
        #endregion internal


        /// <summary>
        /// Runs only while the X spacing is still 0. For each axis, up to two distinct values are
        /// read: the first is stored, and the second replaces it with their absolute difference
        /// rounded to 8 decimals. For example, Y values 47 and 47.25 give 0.25.
        /// </summary>
        private async Task GitterabstandBerechnen()
        {
            //Geoid Gitterpunkte
            if(_Gitterabstand_X == 0)
            {
                string abfrage = "SELECT DISTINCT(Y) as Value FROM GEOID LIMIT 2";
                foreach (var item in await cn.QueryAsync<clsValue>(abfrage))
                {
                    if (_Gitterabstand_Y == 0)
                    {
                        _Gitterabstand_Y = item.Value;
                    }
                    else
                    {
                        _Gitterabstand_Y = Math.Round(Math.Abs(_Gitterabstand_Y - item.Value), 8);
                    }
                }

                abfrage = "SELECT DISTINCT(X) as Value FROM GEOID LIMIT 2";
                foreach (var item in await cn.QueryAsync<clsValue>(abfrage))
                {
                    if (_Gitterabstand_X == 0)
                    {
                        _Gitterabstand_X = item.Value;
                    }
                    else
                    {
                        _Gitterabstand_X = Math.Round(Math.Abs(_Gitterabstand_X - item.Value), 8);
                    }
                }
            }

        }
        public async Task<double> GetHöheAsync(double Y, double X)
        {
            double Höhe_berechnet = 0;

            await GitterabstandBerechnen();

            string abfrage = "SELECT * FROM GEOID WHERE Y BETWEEN ? AND ? AND X BETWEEN ? AND ?";


            List<Gitterpunkt> lstGitterPunkte = new List<Gitterpunkt>();
            // The box reaches one spacing in each direction, so for a position inside a grid cell
            // it holds that cell's four corners, plus any grid points lying exactly on the box
            // border.
            foreach (var item in await cn.QueryAsync<Geoid>(abfrage, Y - _Gitterabstand_Y, Y + _Gitterabstand_Y, X - _Gitterabstand_X, X + _Gitterabstand_X)) //Coordinaten und Höhen aller 4 Gitterpunkte auslesen...
            {
                var gitterpunkt = new Gitterpunkt();
                gitterpunkt.Breite = item.Y;
                gitterpunkt.Länge = item.X;
                gitterpunkt.Höhe = item.Z;
                gitterpunkt.Strecke_tmp = Math.Sqrt(Math.Pow(gitterpunkt.Länge - X, 2) + Math.Pow(gitterpunkt.Breite - Y, 2));

                // A grid point at distance 0 gives its height directly and ends the loop.
                if (gitterpunkt.Strecke_tmp == 0) //Höhe exakt vorhanden?
                {
                    Höhe_berechnet = gitterpunkt.Höhe;
                    break;
                }
                lstGitterPunkte.Add(gitterpunkt);
            }

            // 0 stands for "no height yet"; with no grid point in the box, the method returns 0.
            if (Höhe_berechnet == 0)
            {
                if (lstGitterPunkte.Count > 1)
                {
                    double Summe = 0;
                    double TMP1 = 0;
                    double mSummeZaehler = 0; //damit man bei Geodäten, die mehr als einmal den gleichen Punkt messen nicht eine doppelte Gewichtung erhält.

                    foreach (Gitterpunkt gitterpunkt in lstGitterPunkte)
                    {
                        // Weights fall with distance to the power 1.5. Heights 10 at distance 1
                        // and 20 at distance 4 get weights 1 and 0.125, giving 12.5 / 1.125 =
                        // 11.111.
                        TMP1 = 1 / (gitterpunkt.Strecke_tmp * Math.Sqrt(gitterpunkt.Strecke_tmp));
                        Summe = Summe + gitterpunkt.Höhe * TMP1;
                        mSummeZaehler = mSummeZaehler + TMP1;
                    }

                    Höhe_berechnet = Math.Round(Summe / mSummeZaehler, 3);
                }
                else if (lstGitterPunkte.Count == 1) //Das kommt vor, wenn der ungünstigste Fall auftritt. Der Satelit ist genau TIEF
                {
                    Höhe_berechnet = lstGitterPunkte.First().Höhe;
                }
            }

            return Höhe_berechnet;
        }

        /// <summary>
        /// Row type for single-column queries; the column alias Value maps onto its property.
        /// </summary>
        public class clsValue
        {
            public clsValue()
            {
            }
            public double Value { get; set; }


        }
    }
}
