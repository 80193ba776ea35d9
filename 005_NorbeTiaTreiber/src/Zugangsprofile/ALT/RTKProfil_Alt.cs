/*
 * Holds an older-format RTK correction-source profile (address, port, mountpoint, login and signal
 * type) as a bindable object. Most properties go through SetProperty of gsBindableBase, while ID
 * and RTKSignal are plain auto-properties with defaults: a fresh Guid per instance and RTCM_V3.
 * StandardProfile builds a preset list, and AlsNeuProfil moves a profile into the current
 * RTKProfil type. Kopieren and Kopie duplicate a profile and differ in whether ID is kept. The
 * static import of RTKProfil lets its members be named without qualification here.
 */
using IXRITRA.Funktionen.MVVM;
using System;
using System.Collections.Generic;
using static NorbeTia.Treiber.Zugangsprofile.RTKProfil;

namespace NorbeTia.Treiber.Zugangsprofile.ALT
{
    public class RTKProfil_Alt : gsBindableBase
    {
        /// <summary>
        /// String fields have no initializer, so they read as null until assigned; the GNSS profile
        /// instead starts its strings as "".
        /// </summary>
        private string _Bezeichnung;

        public string Bezeichnung
        {
            get => _Bezeichnung;
            set => SetProperty(ref _Bezeichnung, value);
        }

        private string _Benutzername;

        public string Benutzername
        {
            get => _Benutzername;
            set => SetProperty(ref _Benutzername, value);
        }

        private string _Kennwort;
        public string Kennwort
        {
            get => _Kennwort;
            set => SetProperty(ref _Kennwort, value);
        }

        private string _Mountpoint;

        public string Mountpoint
        {
            get => _Mountpoint;
            set => SetProperty(ref _Mountpoint, value);
        }

        private string _IPAdresse;

        public string IPAdresse
        {
            get => _IPAdresse;
            set => SetProperty(ref _IPAdresse, value);
        }

        private int _Port;

        public int Port
        {
            get => _Port;
            set => SetProperty(ref _Port, value);
        }

        /// <summary>
        /// Each construction draws a new Guid. An object initializer that assigns ID replaces it,
        /// and one that doesn't leaves a unique one.
        /// </summary>
        public Guid ID { get; set; } = Guid.NewGuid();
        /// <summary>
        /// Stays RTCM_V3 unless a caller or initializer assigns another signal.
        /// </summary>
        public eRTKSignal RTKSignal { get; set; } = eRTKSignal.RTCM_V3;

        /// <summary>
        /// Builds a new list of 16 entries on every call, all on port 2101 with RTCM_V3 and the
        /// same Benutzername and Kennwort texts. Each entry is a new instance, so presets from two
        /// calls get different IDs.
        /// </summary>
        public static List<RTKProfil_Alt> StandardProfile()
        {
            return new List<RTKProfil_Alt>
            {
               new RTKProfil_Alt { Bezeichnung = "Zentrale Ntrip - Caster", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G", IPAdresse = "185.48.117.55", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS BB", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_BB", IPAdresse = "217.7.119.118", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS BE", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_BW_", IPAdresse = "157.97.109.112", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS BW", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_BW", IPAdresse = "80.154.101.74 ", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS BY", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_BY", IPAdresse = "195.200.70.199", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS HE", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_HE", IPAdresse = "160.44.207.225", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS HH", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_HH", IPAdresse = "141.91.173.116 ", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS MV", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_MV", IPAdresse = "194.25.109.70", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS NI+HB", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_NI", IPAdresse = "80.228.55.217", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS NW", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_NW", IPAdresse = "80.158.61.104", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS RP", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_RP", IPAdresse = "83.243.48.22", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS SH", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_SH", IPAdresse = "141.91.173.116", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS SL", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_SL", IPAdresse = "212.88.146.23", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS SN", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_SN", IPAdresse = "31.12.57.11", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS ST", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_ST", IPAdresse = "85.239.103.65", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
               new RTKProfil_Alt { Bezeichnung = "SAPOS TH", Benutzername = "Benutzername", Kennwort = "Kennwort", Mountpoint = "VRS_3_4G_TH", IPAdresse = "195.191.15.131", Port = 2101, RTKSignal = eRTKSignal.RTCM_V3 },
            };
        }

        /// <summary>
        /// Copies every field except ID into the current RTKProfil. Trim strips any leading or
        /// trailing whitespace from the address, including that in the preset entries.
        /// </summary>
        public RTKProfil AlsNeuProfil()
        {
            return new NorbeTia.Treiber.Zugangsprofile.RTKProfil
            {
                IPAdresse = IPAdresse.Trim(),
                Benutzername = Benutzername,
                Bezeichnung = Bezeichnung,
                Kennwort = Kennwort,
                Mountpoint = Mountpoint,
                Port = Port,
                RTKSignal = RTKSignal,
            };
        }


        /// <summary>
        /// String conversion yields the label only.
        /// </summary>
        public override string ToString()
        {
            return Bezeichnung;
        }

        /// <summary>
        /// Copy that keeps the same ID and trims the address. RTKSignal is carried over from the
        /// source profile.
        /// </summary>
        public RTKProfil_Alt Kopieren()
        {
            // ID is assigned in the object initializer, which runs after the Guid.NewGuid()
            // default, so the copy ends up with the source ID.
            return new RTKProfil_Alt()
            {
                ID = ID,
                Bezeichnung = Bezeichnung,
                IPAdresse = IPAdresse.Trim(),
                Port = Port,
                Benutzername = Benutzername,
                Kennwort = Kennwort,
                Mountpoint = Mountpoint,
                RTKSignal = RTKSignal,
            };
        }

        /// <summary>
        /// Unlike Kopieren, ID is not assigned, so the copy keeps its own new Guid, and IPAdresse
        /// is copied as it stands without trimming. The label gets " - Kopie" appended, so "SAPOS
        /// BY" becomes "SAPOS BY - Kopie".
        /// </summary>
        public RTKProfil_Alt Kopie()
        {
            return new RTKProfil_Alt()
            {
                Bezeichnung = Bezeichnung + " - Kopie",
                Benutzername = Benutzername,
                Kennwort = Kennwort,
                IPAdresse = IPAdresse,
                Mountpoint = Mountpoint,
                Port = Port,
                RTKSignal = RTKSignal,
            };
        }

    }
}
