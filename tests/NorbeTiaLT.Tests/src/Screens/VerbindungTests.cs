using System.Linq;
using System.Threading.Tasks;
using GnssEmpfaenger;
using NorbeTia.Treiber.GNSS;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Klassen;
using NtripCaster;
using Xamarin.Forms;
using Xunit;

namespace NorbeTiaLT.Tests.Screens
{
	[Collection("Xamarin.Forms headless")]
	public class VerbindungTests
	{
		[Fact]
		public void GNSS_Profil_mit_Bluetooth_und_RTK_anlegen_verbinden_und_Skyplot_zeigen()
		{
			var empfaenger = new Empfaenger();
			var caster = new Caster();
			int port = empfaenger.Start(0);
			int casterPort = caster.Start(0);
			Schirm.BluetoothGerät("RS3 Verbindungstest", port);
			using var s = Schirm.ProjektÖffnen("scr-verbindung");
			try
			{
				// the GNSS profile: driver, bonded device, a new RTK profile with the caster's source table
				string schirm = s.Tippe("tap 2");
				if (schirm.Contains("Profil anlegen")) s.Tippe("tap {Profil anlegen}");
				s.Tippe("tap {Antennentreiber wählen}");
				s.Tippe("tap {EMLID RX CLASSIC}");
				s.Tippe("tap {Bluetooth-Gerät wählen}");
				s.Tippe("tap {RS3 Verbindungstest}");
				s.Tippe("tap {RTK-Profil wählen}");
				s.Tippe("tap {neu}");
				s.Tippe($"text {s.Nr("Bezeichnung") + 1} Eigener Caster");
				s.Tippe($"text {s.Nr("IP-Adresse") + 1} 127.0.0.1");
				s.Tippe($"text {s.Nr("Port") + 1} {casterPort}");
				s.Tippe($"text {s.Nr("Benutzername") + 1} nutzer");
				s.Tippe($"text {s.Nr("Kennwort") + 1} geheim");
				s.Tippe("tap {Mountpoint wählen}");
				s.Bis("Mountpoint wählen ==");
				s.Tippe("answer NORB00");
				Assert.Contains("NORB00", s.Text());
				s.Tippe("tap {icon_haken_hell}");
				s.Tippe("tap {Eigener Caster}");
				s.Tippe("tap {auswählen}");
				Assert.Contains("RTK-Profil: Eigener Caster", s.Text());
				s.Tippe($"text {s.Nr("Bezeichnung") + 1} Rover Verbindungstest");
				s.Tippe("tap {icon_haken_hell}");
				s.Tippe("tap {Rover Verbindungstest}");
				s.Tippe("tap {auswählen}");
				Assert.Contains("Rover Verbindungstest", s.Text());

				var profil = s.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.GNSSProfile.FindOne(p => p.Bezeichnung == "Rover Verbindungstest"));
				Assert.Equal(eGNSSTreiber.EMLID_RX, profil.Treiber);
				var rtk = s.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.RTKProfile.FindOne(p => p.ID == profil.RTKProfil));
				Assert.Equal(("127.0.0.1", casterPort, "NORB00", "nutzer", "geheim"), (rtk.IPAdresse, rtk.Port, rtk.Mountpoint, rtk.Benutzername, rtk.Kennwort));

				// connect: receiver over the Bluetooth stand-in, corrections from the caster, then the map
				s.Tippe("tap {Antenne verbinden}");
				s.Bis("Fehlende Tabelle");
				s.Tippe("answer Fortfahren");
				s.Bis("== Karte ==");
				Schirm.Bis(() => empfaenger.RtcmRahmen > 0 && caster.EmpfangeneGga > 0);
				Assert.True(s.AufUi(() => App.Instance.GNSSAntenne.AntenneVerbunden && App.Instance.GNSSAntenne.KorrekturDatenVerbunden));

				// the skyplot shows the epochs: satellites in use, fix
				s.AufUi(() => Shell.Current.Navigation.PushAsync(new FormularSkyplot()));
				schirm = s.Bis("Satelliten in Verwendung\n15: " + Empfaenger.Satelliten.Length + "\n");
				Assert.Contains("Fix-Qualität\n24: RTK\n", schirm);
				Assert.Contains("Y-Wert\n32: 323934", schirm);
			}
			finally
			{
				s.Warte(async () => { if (App.Instance.GNSSAntenne != null) await App.Instance.GNSSAntenne.AntenneTrennenAsync(); return true; });
				caster.Stop();
				empfaenger.Stop();
			}
		}
	}
}
