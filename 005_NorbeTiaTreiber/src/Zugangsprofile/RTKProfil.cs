using IXRITRA.Funktionen.MVVM;
using NorbeTia.Treiber.Zugangsprofile.ALT;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace NorbeTia.Treiber.Zugangsprofile
{
    /// <summary>
    /// Zugang zu einem Korrekturdienst (NTRIP-Caster): Adresse, Port, Mountpoint und Anmeldung.
    /// Nachfolger von RTKProfil_Alt, mit int-ID für die LiteDB-Sammlung.
    /// </summary>
    public class RTKProfil : gsBindableBase
    {
        public enum eRTKSignal
        {
            CMR,
            CMRplus,
            RTCM_V23,
            RTCM_V3,
        }

        private int _ID;
        public int ID { get => _ID; set => SetProperty(ref _ID, value); }

        private string _Bezeichnung;
        public string Bezeichnung { get => _Bezeichnung; set => SetProperty(ref _Bezeichnung, value); }

        private string _Benutzername;
        public string Benutzername { get => _Benutzername; set => SetProperty(ref _Benutzername, value); }

        private string _Kennwort;
        public string Kennwort { get => _Kennwort; set => SetProperty(ref _Kennwort, value); }

        private string _Mountpoint;
        public string Mountpoint { get => _Mountpoint; set => SetProperty(ref _Mountpoint, value); }

        private string _IPAdresse;
        public string IPAdresse { get => _IPAdresse; set => SetProperty(ref _IPAdresse, value); }

        private int _Port;
        public int Port { get => _Port; set => SetProperty(ref _Port, value); }

        public eRTKSignal RTKSignal { get; set; } = eRTKSignal.RTCM_V3;

        /// <summary>
        /// Die Standardprofile der Landesdienste, aus den alten Profilen übernommen.
        /// </summary>
        public static List<RTKProfil> StandardProfile()
        {
            return RTKProfil_Alt.StandardProfile().Select(x => x.AlsNeuProfil()).ToList();
        }

        /// <summary>
        /// Löst die Adresse (IP oder Hostname) zum Endpunkt des Casters auf; IPv4 wird bevorzugt.
        /// </summary>
        public async Task<IPEndPoint> GetIPEndPointAsync()
        {
            string adresse = IPAdresse.Trim();
            if (!IPAddress.TryParse(adresse, out IPAddress ip))
            {
                var alle = await Dns.GetHostAddressesAsync(adresse);
                ip = alle.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork) ?? alle.First();
            }
            return new IPEndPoint(ip, Port);
        }

        public override string ToString()
        {
            return Bezeichnung;
        }

        /// <summary>
        /// Kopie mit derselben ID, zum Bearbeiten.
        /// </summary>
        public RTKProfil Kopieren()
        {
            return new RTKProfil()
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
        /// Eigenständiges Duplikat ohne ID; der Name bekommt " - Kopie" angehängt.
        /// </summary>
        public RTKProfil Kopie()
        {
            return new RTKProfil()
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
