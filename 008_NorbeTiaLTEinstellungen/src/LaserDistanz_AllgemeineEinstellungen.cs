/*
 * Stores the laser distance settings, an offset and a limit for deviation from the mean, in the
 * shared settings database. It uses the same key-value pattern as the GNSS settings, under the
 * section "LaserDistanzAllgemein". LadenAsync must be called before either property is used, since
 * both dereference the store.
 */
using NorbeTia.Datenbank;
using IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb;
using IXRITRA.Funktionen.MVVM;

namespace NorbeTiaLT.Einstellungen
{
    public class LaserDistanz_AllgemeineEinstellungen : gsBindableBase
    {
        private GsLiteSchlüsselWertSpeicher db;

        private const double _offset = 0.0;
        private const double _abweichungMittel = 0.1;

        /// <summary>
        /// Falls back to 0.0 while nothing is stored; PropertyChanged is raised only when db.Set
        /// returns true.
        /// </summary>
        public double Offset
        {
            get { return db.Get("Offset", _offset); }
            set
            {
                if (db.Set("Offset", value)) RaisePropertyChanged(nameof(Offset));
            }
        }

        /// <summary>
        /// Falls back to 0.1 while nothing is stored.
        /// </summary>
        public double AbweichungMittel
        {
            get { return db.Get("AbweichungMittel", _abweichungMittel); }
            set
            {
                if (db.Set("AbweichungMittel", value)) RaisePropertyChanged(nameof(AbweichungMittel));
            }
        }

        private string Ordner;
        /// <summary>
        /// Creates the store only on the first call; later calls just refresh Ordner from cn.
        /// </summary>
        public async System.Threading.Tasks.Task LadenAsync(NorbeTiaEinstellungenLiteDB cn)
        {
            // OrdnerMitDatenbank errechnen
            Ordner = System.IO.Path.GetDirectoryName(cn.DatabasePath);
            // speicher initialisieren
            if (db == null)
            {
                db = new GsLiteSchlüsselWertSpeicher(cn, "LaserDistanzAllgemein");
            }
        }
    }
}
