/*
 * Reads the point store of a G8A archive from a SQLite file and keeps points whose position
 * matches its own system, optionally with a matching height. Open must be called before
 * ReadDBAsync, and CloseAsync afterwards. The two constructor flags decide what is attached.
 */
using Serilog;

using IXRITRA.Logging;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NorbeTia.Datenbank.Datenaustausch.G8A {
    internal class GEO8PunktspeicherDB {
        private string _Pfad;
        internal SQLiteAsyncConnection? _cn;
        public List<GEO8PKT> GEO8Punkte { get; set; } = new List<GEO8PKT>();

        bool _LageImport;
        bool _HoeheImport;

        public GEO8PunktspeicherDB(string Pfad, bool LageImport, bool HoehenImport) {
            _Pfad = Pfad;
            _LageImport = LageImport;
            _HoeheImport = HoehenImport;
        }

        /// <summary>
        /// Verbinde zur Datenbank
        /// </summary>
        public void Open() {
            try {
                if (_cn == null)
                    _cn = new SQLiteAsyncConnection(_Pfad, false);
            } catch (Exception ex) { throw ex; }
        }

        public async Task CloseAsync() {
            if (_cn != null) {
                await _cn.CloseAsync();
                _cn = null;
            }
        }

        public async Task ReadDBAsync() {
            GEO8Punkte.Clear();

            // Only rows with Neu equal to Int32.MaxValue count as points, and all positions and
            // heights are loaded once and matched in memory.
            List<GEO8PKT> Punkte = await _cn.Table<GEO8PKT>().Where(x => x.Neu == Int32.MaxValue).ToListAsync();
            List<GEO8PKT.GEO8Lage> Lagen = await _cn.Table<GEO8PKT.GEO8Lage>().ToListAsync();
            List<GEO8PKT.GEO8Hoehe> Hoehen = await _cn.Table<GEO8PKT.GEO8Hoehe>().ToListAsync();

            // Without LageImport the list stays empty.
            if (_LageImport) {
                // Ziel: Nur Punktnummern und Koordinaten exportieren die in LST und HST definliert wurden
                foreach (GEO8PKT Data in Punkte) {
                    // A row counts only when LST equals LSTSystem, or HST equals HSTSystem for
                    // heights, and the first such row per point ID is used.
                    Data.Lage = Lagen.Where(x => x.PKTID == Data.ID && x.LST == x.LSTSystem).FirstOrDefault();
                    if (_HoeheImport)
                        Data.Hoehe = Hoehen.Where(X => X.PKTID == Data.ID && X.HST == X.HSTSystem).FirstOrDefault();

                    // Koordinaten vorhanden
                    if (Data.Lage != null) {
                        GEO8Punkte.Add(Data);
                    }
                }
            }
        }
    }
}
