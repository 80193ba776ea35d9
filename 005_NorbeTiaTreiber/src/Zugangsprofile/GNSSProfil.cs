/*
 * Describes one configured GNSS receiver: its driver as an eGNSSTreiber value, serial number,
 * Bluetooth device name, IP address and two integer references to an APN and an RTK profile. From
 * the driver value it derives whether APN and RTK profiles apply and which connection type to
 * preselect. The driver classes themselves are found by reflection. GetAlleTreiber creates one
 * instance of every concrete BasisGNSS subclass in that class's assembly. GetTreiber,
 * GetGNSSTreiberBezeichnung and GetGNSSTreiberValue then search those instances by enum value or
 * by name.
 */
using NorbeTia.Treiber.GNSS;
using IXRITRA.Funktionen.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace NorbeTia.Treiber.Zugangsprofile
{
    public  class GNSSProfil : gsBindableBase
    {
        private int _ID;
        public int ID { get => _ID; set => SetProperty<int>(ref _ID, value); }
       
        private string _Bezeichnung = "";      
        public string Bezeichnung { get => _Bezeichnung; set => SetProperty<string>(ref _Bezeichnung, value); } 
        
        private int _Index;
        public int Index { get => _Index; set  {  SetProperty<int>(ref _Index, value);}}
   
        
        private string _Seriennummer = "";
        public string Seriennummer { get => _Seriennummer; set => SetProperty<string>(ref _Seriennummer, value); }

        private eGNSSTreiber _Treiber;
        public eGNSSTreiber Treiber { get => _Treiber; set => SetProperty<eGNSSTreiber>(ref _Treiber, value);}


        /// <summary>
        /// Returns false for the two WiFi drivers, BTNMEA, GNSSDummy and Intern, and true for every
        /// other driver.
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
        /// Vorselektion der Verbindungsart
        /// </summary>
        public eVerbindungsart Verbindungsart
        {
            get
            {
                // Any driver not named here, for example BTNMEA or GNSSDummy, ends in Bluetooth;
                // only GLRM maps to BluetoothSmart.
                if (this.Treiber == eGNSSTreiber.EMLID_RS2_WIFI) return eVerbindungsart.TCPIP;
                if (this.Treiber == eGNSSTreiber.EMLID_RS3_WIFI) return eVerbindungsart.TCPIP;

                if (this.Treiber == eGNSSTreiber.Intern) return eVerbindungsart.GeräteGPS;


                if (this.Treiber == eGNSSTreiber.EMLID_RX_BT_SMART) return eVerbindungsart.Bluetooth;

                if (this.Treiber == eGNSSTreiber.GLRM) return eVerbindungsart.BluetoothSmart;

                return eVerbindungsart.Bluetooth;
            }
        }

        /// <summary>
        /// Erstellt eine Kopie dieses Profils
        /// </summary>
        public GNSSProfil Kopieren()
        {
            // Keeps ID and Index, so the result stands for the same profile. IPAdresse is trimmed;
            // the other values are taken over unchanged.
            return new GNSSProfil()
            {
                APNProfil = this.APNProfil,
                Bezeichnung = this.Bezeichnung,
                BluetoothGerät = this.BluetoothGerät,
                IPAdresse = this.IPAdresse.Trim(),
                RTKProfil = this.RTKProfil,
                Seriennummer = this.Seriennummer,
                Treiber = this.Treiber,
                ID = this.ID,
                Index = this.Index,
            };
        }

        public GNSSProfil Kopie()
        {
            // Unlike Kopieren, ID and Index stay at 0 and " Kopie" is appended to the name, so the
            // result is a new profile. For example, "Rover" becomes "Rover Kopie".
            return new GNSSProfil()
            {
                APNProfil = this.APNProfil,
                Bezeichnung = this.Bezeichnung + " Kopie",
                BluetoothGerät = this.BluetoothGerät,
                IPAdresse = this.IPAdresse.Trim(),
                RTKProfil = this.RTKProfil,
                Seriennummer = this.Seriennummer,
                Treiber = this.Treiber,
            };
        }

        /// <summary>
        /// Alle Treiber dieser Assembly ausliefern
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<BasisGNSS> GetAlleTreiber()
        {
            List<BasisGNSS> Treiber = new List<BasisGNSS>();
            Assembly assembly = Assembly.GetAssembly(typeof(BasisGNSS));

            // Only non-abstract classes derived from BasisGNSS qualify. Activator.CreateInstance
            // needs a public parameterless constructor on each and throws otherwise. Every call
            // creates fresh instances.
            foreach (var Typ in assembly.GetTypes().Where(myType => myType.IsClass
                    && !myType.IsAbstract
                    && myType.IsSubclassOf(typeof(BasisGNSS))))
            {
                Treiber.Add((BasisGNSS)Activator.CreateInstance(Typ));
            }

            return Treiber;
        }

        /// <summary>
        /// Hole den Treiber
        /// </summary>
        /// <returns></returns>
        public BasisGNSS GetTreiber()
        {
            // Scans all drivers anew on each call and returns the first whose Treiber equals this
            // profile's, or null if none matches.
            foreach(var Treiber in GetAlleTreiber())
            {
                if(Treiber.Treiber == this.Treiber)
                {
                    return Treiber;
                }
            }

            return null;
        }

        /// <summary>
        /// Hole die Bezeichnung des Treibers
        /// </summary>
        /// <returns></returns>
        public string GetGNSSTreiberBezeichnung()
        {
            var Treiber = GetTreiber();

            if(Treiber != null)
            {
                return Treiber.Bezeichnung;
            }

            // Fallback text used when no driver class carries this profile's enum value.
            return "Antennendummy (Datei)";
        }

        /// <summary>
        /// Hole die eGNSSTreiber-Enum der Bezeichnung aus dem Klassentreiber
        /// </summary>
        /// <param name="bezeichnung"></param>
        /// <returns></returns>
        public static eGNSSTreiber GetGNSSTreiberValue(string bezeichnung)
        {
            foreach (var Treiber in GetAlleTreiber())
            {
                if (Treiber.Bezeichnung == bezeichnung)
                {
                    return Treiber.Treiber;
                }
            }

            // A name that matches no driver class yields GNSSDummy.
            return eGNSSTreiber.GNSSDummy;
        }

        private string _BluetoothGerät ="";
        public string BluetoothGerät { get => _BluetoothGerät; set => SetProperty<string>(ref _BluetoothGerät, value); }

        private string _IPAdresse = "";
        public string IPAdresse { get => _IPAdresse; set => SetProperty(ref _IPAdresse, value); }

        private int _APNProfil;
        /// <summary>
        /// Plain integers; Kopieren and Kopie copy them as they are.
        /// </summary>
        public int APNProfil { get => _APNProfil; set { SetProperty<int>(ref _APNProfil, value); } } 
        
        private int _RTKProfil;
        public int RTKProfil { get => _RTKProfil; set { SetProperty<int>(ref _RTKProfil, value); } }


        /// <summary>
        /// Lists and pickers that call ToString show the profile name.
        /// </summary>
        public override string ToString()
        {
            return Bezeichnung;
        }
    }
}
