/*
 * Holds the dial-in data of one mobile provider as a bindable object, with each setter going
 * through SetProperty of gsBindableBase. Two constant APN values act as markers instead of real
 * access point names. One stands for using the mobile device's own connection and the other for
 * data stored in the antenna; IstLocal and IstFestInAntenneHinterlegt test for them.
 */
using IXRITRA.Funktionen.MVVM;
using System.Collections.Generic;

namespace NorbeTia.Treiber.Zugangsprofile
{
    /// <summary>
    /// Ein APN Profil definiert die Einwahlinformationen für einen Mobilfunkprovider
    /// </summary>
    public class APNProfil : gsBindableBase
    {
        const string localhost = "localhost";
        const string festInAnntenHinterlegt = "festInAnntenHinterlegt";

        private int _ID;
        public int ID { get => _ID; set => SetProperty<int>(ref _ID, value); }

        /// <summary>
        /// Builds a new list on every call. All entries keep ID 0 and an empty PIN, and only one
        /// has a user name and password.
        /// </summary>
        public static List<APNProfil> StandardProfile()
        {
            return new List<APNProfil>() 
            { 
                new APNProfil() { Bezeichnung = "MOBILGERÄT", APN = localhost },
                new APNProfil() { Bezeichnung = "Über Antenne", APN = festInAnntenHinterlegt},
                new APNProfil() { Bezeichnung = "Vodafone", APN = "web.vodafone.de" },
                new APNProfil() { Bezeichnung = "T-Mobile", APN = "internet.telekom", Benutzername="t-mobile",Kennwort="tm" },
                new APNProfil() { Bezeichnung = "O2 Postpaid", APN = "internet" },
                new APNProfil() { Bezeichnung = "O2 Prepaid", APN = "pinternet.interkom.de" }
            };
        }

        /// <summary>
        /// Returns a new instance on every access, so changes to it do not affect later calls.
        /// </summary>
        public static APNProfil Localhost => new APNProfil() { Bezeichnung = "MOBILGERÄT", APN = localhost };
        public bool IstLocal => APN == localhost;
        public bool IstFestInAntenneHinterlegt => APN == festInAnntenHinterlegt;

        /// <summary>
        /// Afterwards IstLocal is true; the other fields keep their values.
        /// </summary>
        public void SetLocalhost()
        {
            APN = localhost;
        }

        private string _Bezeichnung = "";

        public string Bezeichnung { get => _Bezeichnung; set => SetProperty<string>(ref _Bezeichnung, value); }

        private string _APN = "";

        public string APN { get => _APN; set => SetProperty<string>(ref _APN, value); }

        private string _PIN = "";

        public string PIN { get => _PIN; set => SetProperty<string>(ref _PIN, value); }

        private string _Benutzername = "";

        public string Benutzername { get => _Benutzername; set => SetProperty<string>(ref _Benutzername, value); }

        private string _Kennwort = "";

        public string Kennwort { get => _Kennwort; set => SetProperty<string>(ref _Kennwort, value); }
        public override string ToString()
        {
            return Bezeichnung;
        }

        /// <summary>
        /// Copies all six properties into a new instance, so the copy can be edited without
        /// changing the original.
        /// </summary>
        public APNProfil Kopieren()
        {
            return new APNProfil()
            {
                ID = this.ID,
                Bezeichnung = this.Bezeichnung,
                APN = this.APN,
                PIN = this.PIN,
                Benutzername = this.Benutzername,
                Kennwort = this.Kennwort,
            };
        }
    }
}
