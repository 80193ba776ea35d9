/*
 * Holds the path to a SQLite geoid database and manages one lazily opened connection to it.
 * Constructing an instance, directly or through the static Open(string), only stores the path. The
 * instance Open() creates the connection and the TblGeoid table object, and CloseAsync closes the
 * connection and clears both, so TabelleGeoId is null before Open and after CloseAsync.
 */
using NorbeTia.Datenbank.GeoId.Tabellen;
using SQLite;
using System;
using System.Threading.Tasks;

namespace NorbeTia.Datenbank.GeoId
{
    /// <summary>
    /// Geoid-Datenbank zum Lesen.
    /// </summary>
    public class GeoidDatenbank
    {
        /// <summary>
        /// Null while closed; internal so that other classes of this assembly can reach the
        /// connection.
        /// </summary>
        internal SQLiteAsyncConnection cn;

        private string _Pfad;

        private TblGeoid _geoid;

        public GeoidDatenbank(string Pfad)
        {
            _Pfad = Pfad;
        }

        /// <summary>
        /// Pfad zur Datenbank
        /// </summary>
        public string Pfad
        {
            get => _Pfad;
        }

        /// <summary>
        /// Only constructs; the connection stays closed until the instance method Open() is called.
        /// </summary>
        public static GeoidDatenbank Open(string Pfad)
        {
            return new GeoidDatenbank(Pfad);
        }

        public string Name
        {
            get => System.IO.Path.GetFileNameWithoutExtension(Pfad);
        }

        public void Open()
        {
            try
            {
                if (cn == null)
                {
                    cn = new SQLiteAsyncConnection(_Pfad, false);
                    _geoid = new TblGeoid(this);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task CloseAsync()
        {
            if (cn != null)
            {
                await cn.CloseAsync();
                cn = null;
                _geoid = null;
            }
        }

        #region Tabellen

        /// <summary>
        /// Tabelle Geoid
        /// </summary>
        public TblGeoid TabelleGeoId
        {
            get => _geoid;
        }

        #endregion Tabellen
    }
}
