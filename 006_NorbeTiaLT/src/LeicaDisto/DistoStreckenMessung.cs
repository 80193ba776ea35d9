using IXRITRA.Funktionen.MVVM;
using System;

namespace NorbeTiaLT.LeicaDisto
{
    /// <summary>
    /// Zwei Streckenmessungen mit dem Leica Disto zu einem Ziel, ihr Mittel und ihr Status gegen die
    /// zulässige Abweichung vom Mittel.
    /// </summary>
    public class DistoStreckenMessung : gsBindableBase
    {
        public enum StatusOption
        {
            Strecke1Leer,
            Strecke2Leer,
            AbweichungZuHoch,
            Gültig
        }

        /// <summary>
        /// Zulässige Abweichung einer Messung vom Mittel in Metern (Auswahlliste)
        /// </summary>
        public class Abweichung
        {
            public Abweichung(double Wert)
            {
                this.Wert = Wert;
            }

            public double Wert { get; }

            public override bool Equals(object obj) => obj is Abweichung a && a.Wert == Wert;

            public override int GetHashCode() => Wert.GetHashCode();

            public override string ToString() => $"± {Wert:0.00} Meter";
        }

        private double _strecke1 = 0;
        public double Strecke1
        {
            get => _strecke1;
            set
            {
                if (SetProperty(ref _strecke1, value)) RaisePropertyChanged(nameof(GemittelteStrecke));
            }
        }

        private double _strecke2 = 0;
        public double Strecke2
        {
            get => _strecke2;
            set
            {
                if (SetProperty(ref _strecke2, value)) RaisePropertyChanged(nameof(GemittelteStrecke));
            }
        }

        private Abweichung _standardAbweichnung = new Abweichung(0.05);
        public Abweichung StandardAbweichnung
        {
            get => _standardAbweichnung;
            set => SetProperty(ref _standardAbweichnung, value);
        }

        /// <summary>
        /// Mittel beider Strecken; solange nur die erste gemessen ist, die erste.
        /// </summary>
        public double GemittelteStrecke
        {
            get
            {
                if (Strecke1 > 0 && Strecke2 > 0) return Math.Round((Strecke1 + Strecke2) / 2, 3);
                return Strecke1 > 0 ? Strecke1 : 0;
            }
        }

        public StatusOption GetStatus()
        {
            if (Strecke1 <= 0) return StatusOption.Strecke1Leer;
            if (Strecke2 <= 0) return StatusOption.Strecke2Leer;
            if (StandardAbweichnung != null && Math.Abs(Strecke1 - GemittelteStrecke) > StandardAbweichnung.Wert) return StatusOption.AbweichungZuHoch;
            return StatusOption.Gültig;
        }

        public void Clear()
        {
            Strecke1 = 0;
            Strecke2 = 0;
        }

        public DistoStreckenMessung Kopie()
        {
            var k = new DistoStreckenMessung();
            k.Update(this);
            return k;
        }

        public void Update(DistoStreckenMessung m)
        {
            StandardAbweichnung = m.StandardAbweichnung;
            Strecke1 = m.Strecke1;
            Strecke2 = m.Strecke2;
        }
    }
}
