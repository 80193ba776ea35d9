/*
 * Holds the outcome of one epoch measurement: validity, abort flag and reason, the worst DOP,
 * accuracy and satellite figures, the averaged coordinate, and the largest distance of an epoch
 * from it. Every setter except GemesseneKoordinate is internal, and every property except
 * Begründung and DAT passes through SetProperty.
 */
using NorbeTia.Treiber.NMEA;
using IXRITRA.Funktionen;
using IXRITRA.Funktionen.MVVM;
using System;
using static NorbeTia.Treiber.NMEA.EpochenAbschluss;

namespace NorbeTia.Treiber.Messverfahren
{
    public class Messergebnis : gsBindableBase
    {
        private bool _Gültig;
        private bool _Abbruch;
        private string _Begründung;
        private double _PDOP;
        private double _VDOP;
        private double _HDOP;
        /// <summary>
        /// Overwritten by the constructor, which sets SV to 99.
        /// </summary>
        private int _SV = -1;
        private double _Altitude = -100;
        private EpochenUtmKoordinate3D _koordinate;
        private double _kq2d;
        private double _kq3d;
        private string _VRS;
        private int _AnzahlEP;
        private double _GrenzwertMaxDistanz;
        private bool _GrenzwertÜberschreitung;

        public Messergebnis()
        {
            IstAbgebrochen = false;
            IstGültig = false;
            Begründung = "";
            // -1 lies below any real DOP or accuracy value, so the first epoch replaces it under
            // the measurement's rule of keeping the largest value.
            PDOP = -1;
            HDOP = -1;
            VDOP = -1;
            // A high start value, so the smallest satellite count seen is kept.
            SV = 99;
            KQ2D = -1;
            KQ3D = -1;
            VRS = "";
            // -1 until the evaluation stores the number of epochs used.
            AnzahlEP = -1;
        }

        public int AnzahlEP
        {
            get => _AnzahlEP;
            internal set
            {
                SetProperty(ref _AnzahlEP, value);
            }
        }

        public int SV
        {
            get => _SV;
            internal set
            {
                SetProperty(ref _SV, value);
            }
        }

        public double VDOP
        {
            get => _VDOP;
            internal set
            {
                SetProperty(ref _VDOP, value);
            }
        }

        public double PDOP
        {
            get => _PDOP;
            internal set
            {
                SetProperty(ref _PDOP, value);
            }
        }

        public double HDOP
        {
            get => _HDOP;
            internal set
            {
                SetProperty(ref _HDOP, value);
            }
        }

        public double KQ3D
        {
            get => _kq3d;
            internal set
            {
                SetProperty(ref _kq3d, value);
            }
        }

        public double KQ2D
        {
            get => _kq2d;
            internal set
            {
                SetProperty(ref _kq2d, value);
            }
        }

        /// <summary>
        /// Gibt an welche VRS für die Messung benutzt wurde.
        /// </summary>
        public string VRS
        {
            // Empty until the first epoch arrives; after a station change it holds a message text
            // instead of a station.
            get => _VRS;
            internal set
            {
                SetProperty(ref _VRS, value);
            }
        }

        /// <summary>
        /// Returns the current time on every read, not a time stored with the result.
        /// </summary>
        public DateTime DAT => DateTime.Now;

        public EpochenUtmKoordinate3D GemesseneKoordinate
        {
            get => _koordinate;
            // The mean UTM coordinate; its geographic mean is set on this object after it is
            // stored here.
            set => SetProperty(ref _koordinate, value);
        }

        /// <summary>
        /// Gibt an ob die maximale Entfernung zum Schwerpunkt den Grenzwert überschreitet.
        /// </summary>
        public bool GrenzwertÜberschreitung
        {
            get => _GrenzwertÜberschreitung;
            internal set
            {
                SetProperty(ref _GrenzwertÜberschreitung, value);
            }
        }

        /// <summary>
        /// Gibt die maximale entfernung zum schwerpunkt an
        /// </summary>
        public double GrenzwertMaxDistanz
        {
            // Set to 1000 when no epoch was left for the evaluation.
            get => _GrenzwertMaxDistanz;
            internal set
            {
                SetProperty(ref _GrenzwertMaxDistanz, value);
            }
        }

        public bool IstAbgebrochen
        {
            get => _Abbruch;
            internal set
            {
                SetProperty(ref _Abbruch, value);
            }
        }

        public bool IstGültig
        {
            get => _Gültig;
            internal set
            {
                SetProperty(ref _Gültig, value);
            }
        }

        /// <summary>
        /// Unlike the other setters, this one bypasses SetProperty.
        /// </summary>
        public string Begründung { get => _Begründung; internal set => _Begründung = value; }
    }
}
