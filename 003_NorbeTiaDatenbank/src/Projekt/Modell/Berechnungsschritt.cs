using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using IXRITRA.Funktionen.MVVM;
using SQLite;

namespace NorbeTia.Datenbank.Projekt
{
    /// <summary>
    /// Row of table Berechnungsschritt: one step (measurement, input) of a calculation. Its values
    /// are stored in one text column as a JSON list of "FIELD=value" strings. GELOESCHT "1"
    /// marks a deleted step.
    /// </summary>
    [Table("Berechnungsschritt")]
    public class Berechnungsschritt : gsBindableBase
    {
        private int _ID;
        private int _BERECHNUNG_ID;
        private string _GELOESCHT = "0";
        private Typdefinitionen_BS _TYP;
        private BerechnungsschrittWerte _Werte;

        public Berechnungsschritt()
        {
            Werte = new BerechnungsschrittWerte();
        }

        [PrimaryKey]
        [AutoIncrement]
        public int ID
        {
            get => _ID;
            set => SetProperty(ref _ID, value);
        }

        [Indexed]
        public int BERECHNUNG_ID
        {
            get => _BERECHNUNG_ID;
            set => SetProperty(ref _BERECHNUNG_ID, value);
        }

        public string GELOESCHT
        {
            get => _GELOESCHT;
            set => SetProperty(ref _GELOESCHT, value);
        }

        public Typdefinitionen_BS TYP
        {
            get => _TYP;
            set => SetProperty(ref _TYP, value);
        }

        /// <summary>
        /// The stored form of Werte; setting it replaces Werte by the values read from it.
        /// </summary>
        public string _RAW_Werte
        {
            get => JsonSerializer.Serialize(Werte?.GetWerte().ToList() ?? new List<string>());
            set
            {
                var w = new BerechnungsschrittWerte();
                if (!string.IsNullOrEmpty(value))
                    w.SetWerte(JsonSerializer.Deserialize<List<string>>(value));
                Werte = w;
            }
        }

        [Ignore]
        public bool Dirty { get; set; }

        [Ignore]
        public BerechnungsschrittWerte Werte
        {
            get => _Werte;
            set
            {
                if (_Werte != null) _Werte.PropertyChanged -= Werte_PropertyChanged;
                if (SetProperty(ref _Werte, value))
                    RaisePropertyChanged(nameof(FIXText));
                if (_Werte != null) _Werte.PropertyChanged += Werte_PropertyChanged;
            }
        }

        private void Werte_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BerechnungsschrittWerte.GNSS_ANZEP) || e.PropertyName == nameof(BerechnungsschrittWerte.GNSS_DAT))
                RaisePropertyChanged(nameof(FIXText));
            else if (e.PropertyName == nameof(BerechnungsschrittWerte.PCODE))
                RaisePropertyChanged(nameof(Punktcode));
        }

        /// <summary>
        /// The point code from Werte.PCODE; no code is 0 (a new point).
        /// </summary>
        [Ignore]
        public ePunktcode Punktcode => (ePunktcode)(Werte?.PCODE).GetValueOrDefault();

        /// <summary>
        /// Badge text: "FIX" with the number of epochs and the time of the measurement, or
        /// "kein FIX" before a measurement with epochs.
        /// </summary>
        [Ignore]
        public string FIXText
        {
            get
            {
                if (Werte == null || Werte.GNSS_ANZEP.GetValueOrDefault() <= 0) return "kein FIX";
                string ret = "FIX " + Werte.GNSS_ANZEP.Value + " EP";
                if (Werte.GNSS_DAT.HasValue) ret += " " + Werte.GNSS_DAT.Value.ToString("HH:mm:ss");
                return ret;
            }
        }
    }
}
