/*
 * Holds an older-format GNSS device profile as a bindable object whose setters all go through
 * SetProperty of gsBindableBase, and derives device behaviour from the chosen driver. Treiber
 * drives three derived answers: whether APN and RTK profiles apply, which connection kind is used,
 * and a display label that GetGNSSTreiberValue maps back to the enum. Kopieren, Kopie and
 * AlsNeuProfil build new objects from the current fields and trim IPAdresse on the way. Only
 * Kopieren carries the Id over, and AlsNeuProfil moves the data into the current GNSSProfil type.
 */
using NorbeTia.Treiber.GNSS;
using IXRITRA.Funktionen.MVVM;
using System;

namespace NorbeTia.Treiber.Zugangsprofile.ALT
{
    public class GNSSProfil_Alt : gsBindableBase
    {
        private Guid _Id;

        public Guid Id
        {
            get => _Id;
            set => SetProperty(ref _Id, value);
        }


        private string _Bezeichnung = "";

        public string Bezeichnung
        {
            get => _Bezeichnung;
            set => SetProperty(ref _Bezeichnung, value);
        }

        /// <summary>
        /// Defaults to 0, and none of Kopieren, Kopie or AlsNeuProfil sets Index, so copies made
        /// here start at 0.
        /// </summary>
        private int _Index = 0;

        public int Index
        {
            get => _Index;
            set => SetProperty(ref _Index, value);
        }


        private string _Seriennummer = "";

        public string Seriennummer
        {
            get => _Seriennummer;
            set => SetProperty(ref _Seriennummer, value);
        }


        private eGNSSTreiber _Treiber;

        public eGNSSTreiber Treiber
        {
            get => _Treiber;
            set => SetProperty(ref _Treiber, value);
        }




        /// <summary>
        /// Returns false for the two EMLID WIFI drivers, Bluetooth NMEA, the dummy and Intern, and
        /// true for every other driver; for example, SOUTHG1 or LeicaGS14 give true.
        /// </summary>
        public bool APNRTKProfilPrüfen()
        {
            if (this.Treiber == eGNSSTreiber.EMLID_RS2_WIFI) return false;
            if (this.Treiber == eGNSSTreiber.EMLID_RS3_WIFI) return false;
            if (this.Treiber == eGNSSTreiber.BTNMEA) return false;
            if (this.Treiber == eGNSSTreiber.GNSSDummy) return false;
            if (this.Treiber == eGNSSTreiber.Intern) return false;
            return true;
        }

        /// <summary>
        /// Derived on each read from Treiber, with no backing field. Both EMLID WIFI drivers give
        /// TCPIP and Intern gives GeräteGPS. Everything else, including GNSSDummy and BTNMEA, falls
        /// through to Bluetooth.
        /// </summary>
        public eVerbindungsart Verbindungsart
        {
            get
            {
                if (this.Treiber == eGNSSTreiber.EMLID_RS2_WIFI) return eVerbindungsart.TCPIP;
                if (this.Treiber == eGNSSTreiber.EMLID_RS3_WIFI) return eVerbindungsart.TCPIP;
                if (this.Treiber == eGNSSTreiber.Intern) return eVerbindungsart.GeräteGPS;
                return eVerbindungsart.Bluetooth;
            }
        }


        /// <summary>
        /// Keeps Id, so the result carries the same identity as the source. IPAdresse is trimmed,
        /// and Index is not copied.
        /// </summary>
        public GNSSProfil_Alt Kopieren()
        {
            return new GNSSProfil_Alt()
            {
                APNProfil = this.APNProfil,
                Bezeichnung = Bezeichnung,
                BluetoothGerät = BluetoothGerät,
                IPAdresse = IPAdresse.Trim(),
                RTKProfil = this.RTKProfil,
                Seriennummer = Seriennummer,
                Treiber = this.Treiber,
                Id = Id,
            };
        }

        /// <summary>
        /// Id is left unset and the label gets " Kopie" appended, so "Rover" becomes "Rover Kopie";
        /// IPAdresse is trimmed as in Kopieren.
        /// </summary>
        public GNSSProfil_Alt Kopie()
        {
            return new GNSSProfil_Alt()
            {
                APNProfil = this.APNProfil,
                Bezeichnung = Bezeichnung + " Kopie",
                BluetoothGerät = BluetoothGerät,
                IPAdresse = IPAdresse.Trim(),
                RTKProfil = this.RTKProfil,
                Seriennummer = Seriennummer,
                Treiber = this.Treiber,
            };
        }

        /// <summary>
        /// Moves only the label, Bluetooth device, trimmed address, serial number and driver into
        /// GNSSProfil. Id, Index, APNProfil and RTKProfil are not passed on.
        /// </summary>
        public GNSSProfil AlsNeuProfil()
        {
            return new GNSSProfil()
            {
                Bezeichnung = Bezeichnung,
                BluetoothGerät = BluetoothGerät,
                IPAdresse = IPAdresse.Trim(),
                Seriennummer = Seriennummer,
                Treiber = this.Treiber,
            };
        }

        /// <summary>
        /// An enum value not listed in the switch falls through to the dummy label. Each label is
        /// the exact string that GetGNSSTreiberValue matches, so label to value round-trips for all
        /// 13 listed drivers.
        /// </summary>
        public string GetGNSSTreiberBezeichnung()
        {
            switch (this.Treiber)
            {
                case eGNSSTreiber.GNSSDummy: return "Antennendummy (Datei)";
                case eGNSSTreiber.SOUTHG1: return "SOUTH GALAXY G1";
                case eGNSSTreiber.SOUTHS82V: return "SOUTH S82-V";
                case eGNSSTreiber.ALTUSNR3: return "ALTUS NR2/NR3";
                case eGNSSTreiber.Intern: return "Telefon GPS";
                case eGNSSTreiber.BTNMEA: return "NMEA über Bluetooth";
                case eGNSSTreiber.EMLID_RS2_WIFI: return "EMLID RS2 WIFI";
                case eGNSSTreiber.EMLID_RS3_WIFI: return "EMLID RS3 WIFI";
                case eGNSSTreiber.EMLID_RX: return "EMLID RX CLASSIC";
                case eGNSSTreiber.EMLID_RS3_BT: return "EMLID RS3 BT";
                case eGNSSTreiber.LeicaGS14: return "Leica GS 14/16/18";
                case eGNSSTreiber.LeicaGS18: return "Leica GS 18";
                case eGNSSTreiber.PNR21: return "proNIVO PNR21";
            }
            return "Antennendummy (Datei)";
        }

        /// <summary>
        /// Matching is an exact, case-sensitive string comparison against the labels from
        /// GetGNSSTreiberBezeichnung. Null or any other text, such as "Leica GS 16", yields
        /// GNSSDummy.
        /// </summary>
        public static eGNSSTreiber GetGNSSTreiberValue(string bezeichnung)
        {
            switch (bezeichnung)
            {
                case "Antennendummy (Datei)": return eGNSSTreiber.GNSSDummy;
                case "SOUTH GALAXY G1": return eGNSSTreiber.SOUTHG1;
                case "SOUTH S82-V": return eGNSSTreiber.SOUTHS82V;
                case "ALTUS NR2/NR3": return eGNSSTreiber.ALTUSNR3;
                case "Telefon GPS": return eGNSSTreiber.Intern;
                case "NMEA über Bluetooth": return eGNSSTreiber.BTNMEA;
                case "EMLID RS2 WIFI": return eGNSSTreiber.EMLID_RS2_WIFI;
                case "EMLID RS3 WIFI": return eGNSSTreiber.EMLID_RS3_WIFI;
                case "EMLID RS3 BT": return eGNSSTreiber.EMLID_RS3_BT;
                case "EMLID RX CLASSIC": return eGNSSTreiber.EMLID_RX;
                case "Leica GS 14/16/18": return eGNSSTreiber.LeicaGS14;
                case "Leica GS 18": return eGNSSTreiber.LeicaGS18;
                case "proNIVO PNR21": return eGNSSTreiber.PNR21;
            }
            return eGNSSTreiber.GNSSDummy;
        }

        private string _BluetoothGerät = "";

        public string BluetoothGerät
        {
            get => _BluetoothGerät;
            set => SetProperty(ref _BluetoothGerät, value);
        }

        private string _IPAdresse = "";
        public string IPAdresse
        {
            get => _IPAdresse;
            set => SetProperty(ref _IPAdresse, value);
        }

        /// <summary>
        /// Guid links to separate APN and RTK profiles; Kopieren and Kopie copy both, and
        /// AlsNeuProfil copies neither.
        /// </summary>
        private Guid _APNProfil;
        public Guid APNProfil
        {
            get => _APNProfil;
            set => SetProperty(ref _APNProfil, value);
        }

        private Guid _RTKProfil;
        public Guid RTKProfil
        {
            get => _RTKProfil;
            set => SetProperty(ref _RTKProfil, value);
        }


        /// <summary>
        /// String conversion yields the label, not the driver or Id.
        /// </summary>
        public override string ToString()
        {
            return Bezeichnung;
        }
    }
}
