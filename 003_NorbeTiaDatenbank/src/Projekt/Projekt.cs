/*
 * Represents one project stored as a SQLite file and serves as the entry point to its tables.
 * Construction only records the path and the file's write time. OpenAsync opens the connection,
 * creates every table and then builds one table wrapper per entity, and each wrapper copies the
 * connection field cn when it is built. CloseAsync closes the connection again. Besides the
 * database, the class reads file metadata and a PNG photo stored next to the project file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Konstanten;
using SQLite;

namespace NorbeTia.Datenbank.Projekt
{
    public class Projekt {

        /// <summary>
        /// Null while the project is closed; IsOpen tests exactly this field, and the table
        /// wrappers read it in their constructors.
        /// </summary>
        internal SQLiteAsyncConnection cn = null;

        #region Events
        public event EventHandler AufklappenEvent;
        public event EventHandler ZuklappenEvent;
        #endregion

        #region Logging
        public Serilog.ILogger Log = Konstanten.Logger.ForContext<Projekt>();
        #endregion

        #region private-Felder
        /// <summary>
        /// Stays DateTime.MinValue when the file does not exist at construction; IstBearbeitet
        /// compares against it.
        /// </summary>
        private DateTime _LetzteBearbeitung = DateTime.MinValue;
        private string _Pfad;
        private TblBerechnungen _Berechnungen;
        private TblBerechnungsschritte _Berechnungsschritte;
        private TblParameter _Parameter;
        private TblPunkte _Punkte;
        private TblLagen _Lagen;
        private TblHoehen _Hoehen;
        private TblGrafikObjekte _GrafikObjekte;
        private TblGrafikKoordinaten _GrafikKoordinaten;
        private TblGrafikEingenschaften _GrafikEigenschaften;
        private TblBlobs _Blobs;

        #endregion

        #region Konstruktoren

        public Projekt(string Pfad)
        {
            _Pfad = Pfad;
            if (File.Exists(Pfad)) _LetzteBearbeitung = File.GetLastWriteTime(Pfad);
        }
        #endregion


        #region Public-Methoden

        public void Aufklappen()
        {
            AufklappenEvent?.Invoke(this, new EventArgs());
        }

        public void Zuklappen()
        {
            ZuklappenEvent?.Invoke(this, new EventArgs());
        }
        #endregion

        #region Properties
        public SQLiteAsyncConnection DbConnection { get => cn; }
        public string Pfad { get => _Pfad; }
        public bool IsOpen => cn != null;

        /// <summary>
        /// Returns an unopened project; callers must await OpenAsync before using DbConnection or
        /// any table property.
        /// </summary>
        public static Projekt Open(string Pfad)
        {
            return new Projekt(Pfad);
        }
        /// <summary>
        /// A second call while the project is open does nothing. The wrappers are built only after
        /// cn is set and the tables exist, because their constructors copy cn and TblBerechnungen
        /// creates its table once more.
        /// </summary>
        public async Task OpenAsync()
        {
            try
            {
                if (IsOpen == false)
                {
                    cn = new SQLiteAsyncConnection(_Pfad, storeDateTimeAsTicks: false);
                    await cn.CreateTableAsync<Berechnungsschritt>();
                    await cn.CreateTableAsync<Berechnung>();
                    await cn.CreateTableAsync<Parameter>();
                    await cn.CreateTableAsync<Punkt>();
                    await cn.CreateTableAsync<Lage>();
                    await cn.CreateTableAsync<Hoehe>();
                    await cn.CreateTableAsync<GrafikObjekt>();
                    await cn.CreateTableAsync<Grafikkoordinate>();
                    await cn.CreateTableAsync<GrafikEigenschaft>();
                    await cn.CreateTableAsync<Blob>();
                    _Berechnungen = new TblBerechnungen(this);
                    _Berechnungsschritte = new TblBerechnungsschritte(this);
                    _Parameter = new TblParameter(this);
                    _Punkte = new TblPunkte(this);
                    _Lagen = new TblLagen(this);
                    _Hoehen = new TblHoehen(this);
                    _GrafikObjekte = new TblGrafikObjekte(this);
                    _GrafikKoordinaten = new TblGrafikKoordinaten(this);
                    _GrafikEigenschaften = new TblGrafikEingenschaften(this);
                    _Blobs = new TblBlobs(this);
                }
            }
            catch (Exception ex)
            {
                // cn is cleared before closing, so IsOpen reports false even if CloseAsync fails,
                // and a later OpenAsync starts over.
                if (cn != null)
                {
                    var fehlgeschlagen = cn;
                    cn = null;
                    await fehlgeschlagen.CloseAsync();
                }
                throw ex;
            }
        }

        public async Task CloseAsync()
        {
            if (cn != null)
            {
                // Closing twice is harmless, because the second call finds cn null.
                await cn.CloseAsync();
                cn = null;
                _Berechnungen = null;
                _Berechnungsschritte = null;
                _Parameter = null;
            }
        }

        /// <summary>
        /// Returns true when the file's current write time differs from the one read at
        /// construction, whether it is earlier or later.
        /// </summary>
        public bool IstBearbeitet()
        {
            if (BearbeitetAm != _LetzteBearbeitung) return true;
            return false;
        }

        public string Bezeichnung
        {
            get { return Path.GetFileNameWithoutExtension(_Pfad); }
        }
        /// <summary>
        /// Read from the file system on every access, so the value changes as soon as the file is
        /// written.
        /// </summary>
        public DateTime BearbeitetAm { get { return File.GetLastWriteTime(_Pfad); } }

        public byte[] Projektfoto {
            get {
                // The photo shares its directory and base name with the project file; for example,
                // projekte/Bau.db gives projekte/Bau.png. A missing photo yields null.
                string fotoPath = Path.Combine(Path.GetDirectoryName(_Pfad), Path.GetFileNameWithoutExtension(_Pfad) + ".png");
                if (File.Exists(fotoPath)) return File.ReadAllBytes(fotoPath);
                return null; 
                }
        }

        /// <summary>
        /// These wrappers stay null until OpenAsync has succeeded.
        /// </summary>
        public TblBerechnungen Berechnungen { get { return _Berechnungen; } }
        public TblBerechnungsschritte Berechnungsschritte { get { return _Berechnungsschritte; } }
        public TblParameter Parameter { get { return _Parameter; } }
        public TblPunkte Punkte { get { return _Punkte; } }
        public TblLagen Lagen { get { return _Lagen; } }
        public TblHoehen Hoehen { get { return _Hoehen; } }
        public TblGrafikObjekte Grafikobjekte { get { return _GrafikObjekte; } }
        public TblGrafikKoordinaten GrafikKoordinaten { get { return _GrafikKoordinaten; } }
        public TblGrafikEingenschaften GrafikEingenschaften { get { return _GrafikEigenschaften; } }
        public TblBlobs Blobs { get { return _Blobs; } }

        #endregion
    }
}
