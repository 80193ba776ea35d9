/*
 * Edits one GNSS profile in place: the constructor builds a scrolling column of buttons and
 * entries and sets the given profile as BindingContext. Two entries bind to the name and serial
 * number, and the click handlers write the other fields. After each change, GNSSBeschreiben and
 * CheckBtVerbindungsText set the button texts, visibility and enabled state from the chosen driver
 * and connection type. Driver, Bluetooth device, TCP address, APN profile and RTK profile are
 * picked in FormularUniversalAuswahl dialogs, and most handlers end with SpeichernAsync, which
 * writes the profile to the GNSSProfile store. The checkmark closes the page only once a driver is
 * chosen, and the test button saves, connects the receiver and opens the sky plot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using NorbeTia.Treiber;
using NorbeTia.Treiber.GNSS;
using NorbeTia.Treiber.GNSS.EMLID;
using NorbeTia.Treiber.Socket;
using NorbeTia.Treiber.Zugangsprofile;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Formular.Profil.APN;
using NorbeTiaLT.Formular.Profil.RTK;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.Funktionen.MVVM;
using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Forms.Progress;
using static IXRITRA.XF.Funktionen.Netzwerk;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace NorbeTiaLT.Formular.Profil
{
	/// <summary>
	/// Every handler reads and writes the edited profile through BindingContext, cast to GNSSProfil
	/// at each use, so all of them act on the object passed to the constructor.
	/// </summary>
	internal class frmProfilbearbeiten : GsMobileLitePage
	{
		/// <summary>
		/// Logger scoped to this page type; it is set first in the constructor, before any control
		/// or handler exists.
		/// </summary>
		private ILogger logger;

		public frmProfilbearbeiten(GNSSProfil p)
		{
			logger = App.Log.ForContext<frmProfilbearbeiten>();
			// BindingContext is set before the SetBinding calls below, so both entries resolve
			// their paths against p.
			BindingContext=p;
			logger.Information("Starte GNSS Profil bearbeiten.");
			Title=Konstanten.Texte.GNSSProfilBearbeitenTitel;

			// The ABC item rebuilds the profile name from the Bluetooth device or the driver
			// label, with the RTK profile name appended (see GenerateProfileName).
			ToolbarItems.Add(new ToolbarItem(string.Empty,Konstanten.Icons.ABC.Hell,()=> { GenerateProfileName(); }));
			// The checkmark sets DialogResult only when a driver is chosen. With KeinTreiber it
			// shows an alert and the page stays open.
			ToolbarItems.Add(new ToolbarItem(string.Empty,Konstanten.Icons.Haken.Hell,()=> 
			{
				if(((GNSSProfil)BindingContext).Treiber==eGNSSTreiber.KeinTreiber)
				{
					DisplayAlert("",Konstanten.Texte.ProfileKeinAntennetreiberAusgewählt,Texte.AllgemeinOK);
				}
				else
				{
					DialogResult=true;
				}
			}));

			//Bild der Profilverwaltung
			StackLayout stackLayout = new StackLayout
			{
				Margin=0,
				Children =
				{
					new Image
					{
						// The header image is shown only when HeaderGrafikVerwenden returns true.
						Source = Konstanten.Icons.HeaderProfilsammlung,
						IsVisible = Klassen.Funktionen.HeaderGrafikVerwenden()
					}
				}
			};

			//GNSS Treiber Profil Liste (Antenne)
			btnGNSS=new GsMobileButton
			{
				Margin = new Thickness(Größen.Spacing), TextColor = Farben.TextFarbeHell, HeightRequest = Größen.StandardButton
			};
			// The driver button has no text here; GNSSBeschreiben sets it at the end of the
			// constructor.
			btnGNSS.Clicked+=Btn_GNSS_Clicked;
			stackLayout.Children.Add(btnGNSS);


			//Bezeichnung Profil
			stackLayout.Children.Add(new GsLabel { TextColor=Farben.TextFarbeHell, Text = Konstanten.Texte.GNSSProfilBezeichnung, 
				VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium,typeof(Label)),Margin = new Thickness(Größen.Spacing,0,Größen.Spacing,0) });
            // The name entry binds to p.Bezeichnung. Entry.Text binds two-way by default, so typed
            // text goes back into the profile.
            txtProfilBezeichnung = new GsEntryBox { Margin = new Thickness(Größen.Spacing),TextColor=Farben.TextFarbeHell,
	            PlaceholderColor = Farben.TextFarbeHell};
            txtProfilBezeichnung.SetBinding(Entry.TextProperty, nameof(p.Bezeichnung));
            stackLayout.Children.Add(txtProfilBezeichnung);


            //Antennen SNR (Serien Nummer)
		    stackLayout.Children.Add(new GsLabel { TextColor=Farben.TextFarbeHell, Text = Konstanten.Texte.GNSSAntenneSeriennummer,
			    VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium,typeof(Label)),Margin = new Thickness(Größen.Spacing,0,Größen.Spacing,0),IsVisible = true });
		    // Keeps the label just added, the last child, so GNSSBeschreiben can switch it
		    // together with the serial entry.
		    lblSeriennummerTitel = stackLayout.Children.Last() as GsLabel;
			txtSeriennummer = new GsEntryBox { Margin = new Thickness(Größen.Spacing),TextColor=Farben.TextFarbeHell,
				PlaceholderColor = Farben.TextFarbeHell,Placeholder = "optional",IsVisible = true};
			// When the driver reports an automatic serial number, the entry is read-only and shows
			// 'automatisch'. With no driver (null) it stays editable and keeps the 'optional'
			// placeholder.
			var gnss = p.GetTreiber();
			if(gnss != null)
			{
				var istReadonly = gnss.UnterstütztAutomatischeSeriennummer;
				txtSeriennummer.IsReadOnly = istReadonly;
				if(istReadonly) txtSeriennummer.Placeholder = "automatisch";
			}
			txtSeriennummer.SetBinding(Entry.TextProperty, nameof(p.Seriennummer));
			stackLayout.Children.Add(txtSeriennummer);


			//BT Verbindung
			btnBTVerbindung = new GsMobileButton {  Margin = new Thickness(Größen.Spacing), TextColor=Farben.TextFarbeHell, HeightRequest = Größen.StandardButton  };
			// Both connection buttons are always added; CheckBtVerbindungsText shows only the one
			// that matches Verbindungsart, or neither for RS3WifiRTK.
			btnTCPVerbindung = new GsMobileButton {Margin = new Thickness(Größen.Spacing), TextColor=Farben.TextFarbeHell, HeightRequest = Größen.StandardButton  };
			btnBTVerbindung.Clicked += btnBTVerbindung_Clicked;
			btnTCPVerbindung.Clicked+=btnTCPVerbindungClicked;
			stackLayout.Children.Add(btnBTVerbindung);
			stackLayout.Children.Add(btnTCPVerbindung);


			//APN Profil
			btnAPNProfile = new GsMobileButton {  Margin = new Thickness(Größen.Spacing), HorizontalOptions = LayoutOptions.FillAndExpand, TextColor=Farben.TextFarbeHell, };
			// The button names the stored APN profile whose ID equals p.APNProfil; with no match
			// it shows the generic choose text.
			var item = Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.FindOne(x => x.ID==p.APNProfil);
			if(item == null) btnAPNProfile.Text=Texte.LabelAPNProfilWählen;
			else btnAPNProfile.Text=string.Format(Texte.LabelAPNProfilMitBezeichnung,item.Bezeichnung);
			btnAPNProfile.HeightRequest=Größen.StandardButton;
			btnAPNProfile.Clicked+=Btn_APN_Clicked;
			stackLayout.Children.Add(btnAPNProfile);


			//RTK Profil
			btnRTKProfile = new GsMobileButton {  Margin = new Thickness(Größen.Spacing), HorizontalOptions = LayoutOptions.FillAndExpand, TextColor=Farben.TextFarbeHell, };
			// Same lookup for the RTK profile, by p.RTKProfil.
			var item2 = Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.RTKProfile.FindOne(x => x.ID==p.RTKProfil);
			if(item2 == null) btnRTKProfile.Text=Texte.btnRTKProfilWählen;
			else btnRTKProfile.Text=string.Format(Texte.btnRTKProfilMitBezeichnung,item2.Bezeichnung);
			btnRTKProfile.HeightRequest=Größen.StandardButton;
			btnRTKProfile.Clicked+=Btn_RTK_Clicked;
			stackLayout.Children.Add(btnRTKProfile);

			//RS3 NMEA Konfiguration
			btnCustomKonfig3 = new GsMobileButton {  Margin = new Thickness(Größen.Spacing), 
				HorizontalOptions = LayoutOptions.FillAndExpand, TextColor=Farben.TextFarbeHell };
			// Starts empty and is given its text and visibility only by the RS3WifiRTK branch of
			// CheckBtVerbindungsText.
			btnCustomKonfig3.Text="";
			btnCustomKonfig3.HeightRequest=Größen.StandardButton;
			btnCustomKonfig3.Clicked+=BtnCustomKonfig3_Clicked;
			stackLayout.Children.Add(btnCustomKonfig3);

			//Testen
			btnTesten = new GsMobileButton {  Margin = new Thickness(Größen.Spacing) };
			btnTesten.HeightRequest=Größen.StandardButton;
			btnTesten.Text = "Verbindung testen";
			btnTesten.Clicked+=BtnTesten_Clicked;
			stackLayout.Children.Add(btnTesten);

			// The ScrollView lets the whole column scroll on small screens.
			Content = new ScrollView { Content = stackLayout };

			// Runs last because it reads every control field assigned above; its work is queued to
			// the main thread.
			GNSSBeschreiben();
		}

		/// <summary>
		/// Acts only for the RS3WifiRTK driver; for any other driver, or none, the click does
		/// nothing. An async void handler has no caller to receive exceptions, so they are caught
		/// and logged here.
		/// </summary>
		private async void BtnCustomKonfig3_Clicked(object sender, EventArgs e)
		{
			logger.TraceStart(nameof(BtnCustomKonfig3_Clicked));
			try
			{
				var treiber = ((GNSSProfil)BindingContext).GetTreiber();
				if(treiber != null)
				{
					if(treiber.Treiber==eGNSSTreiber.RS3WifiRTK)
					{
						await RS3WifiEinstellungen.NmeaKonfigurieren();
						return;
					}
				}

			}
			catch(Exception ex)
			{
				logger.Error(ex);
			}
		}


		/// <summary>
		/// Test sequence: save, build the receiver from the profile, connect, check its
		/// configuration, connect RTK if supported, copy the serial number, show the sky plot, then
		/// disconnect.
		/// </summary>
		private async void BtnTesten_Clicked(object sender, EventArgs e)
		{
			logger.TraceStart(nameof(BtnTesten_Clicked));

			// The profile is saved before testing, including any APN assignment that
			// SpeichernAsync makes.
			await SpeichernAsync();

			// The same token source goes to the progress form and to AntenneVerbindenAsync.
			using(var cts = new System.Threading.CancellationTokenSource())
			{
				using(var frmp = new frmProgress(cts))
				{
					var Antenne = await Klassen.Funktionen.GetGnssAntenne((GNSSProfil)BindingContext);

					if(Antenne != null)
					{
						// Progress messages from the receiver become the progress window's title.
						Antenne.ProgressInfo += (b,g) => { frmp.Titel = g.Meldung; };
						// If the connection fails, the configuration and RTK steps are skipped,
						// but the code still goes on to the sky plot below.
						if(await Antenne.AntenneVerbindenAsync(cts))
						{
							if(await Antenne.IstKorrektKonfiguriertAsync())
							{
								// Correction data is connected only when the receiver accepts
								// external corrections; the result of RTKVerbindenAsync is not
								// used.
								if(Antenne.UnterstütztExterneKorrekturDaten)
								{
									await Antenne.RTKVerbindenAsync();
								}
							}
							else
							{
								// A misconfigured receiver ends the test here, before the sky plot
								// opens, and the receiver is disconnected.
								frmp.Close();
								await this.DisplayAlert("Konfigurieren Sie Ihre Antenne.",Antenne.KonfigurationsMeldung,"OK");
								await Antenne.AntenneTrennenAsync();
								return;
							}


							// The read serial number is written into the entry on the main thread,
							// and the two-way binding passes it to Seriennummer. The save above
							// has already run, so only a later save stores it.
							if(Antenne.UnterstütztAutomatischeSeriennummer)
							{
								var snr = txtSeriennummer;
								Dispatcher.BeginInvokeOnMainThread(() =>
								{
									snr.Text=Antenne.Seriennummer;
								});

							}

						}

						// The receiver is stored app-wide in App.Instance.GNSSAntenne before the
						// sky plot opens.
						App.Instance.GNSSAntenne = Antenne;
						frmp.Close();
						var frm = new FormularSkyplot();
						await frm.ShowDialogAsync();

						// The receiver is disconnected once the sky plot dialog has closed.
						await Antenne.AntenneTrennenAsync();
						frmp.Close();
					}

				}
			}
		}

		/// <summary>
		/// Writes the bound profile to the GNSSProfile store. It may first change the APN
		/// assignment, and it logs any error instead of throwing, so callers can await it without
		/// try/catch.
		/// </summary>
		private async Task SpeichernAsync()
		{
			logger.TraceStart(nameof(SpeichernAsync));
			try
			{
				var gnss = ((GNSSProfil)BindingContext).GetTreiber();
				if(gnss != null)
				{
					// A driver without an internal modem that still uses correction data is given
					// the first stored APN profile marked IstLocal. If none is marked, APNProfil
					// stays as it is.
					if(gnss.ArtDesModems==eModemArt.keinInternesModem &&
					   gnss.UnterstütztKorrekturDaten)
					{
						var apn = Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.FindOne(x => x.IstLocal);
						if(apn!=null) ((GNSSProfil)BindingContext).APNProfil = apn.ID;
					}
				}
				// The profile is written on a worker thread so the database update does not block
				// the UI; any exception is caught and logged.
				await Task.Run(() => Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.GNSSProfile.Update((GNSSProfil)base.BindingContext));
			}
			catch(Exception ex)
			{
				logger.Error(ex);
				
			}
			// Reached after a failed save as well, because the exception is caught above.
			logger.TraceStop(nameof(SpeichernAsync));
		}


		/// <summary>
		/// Setzt Beschriftung, Sichtbarkeit und Aktivierung der Verbindungs- und Profilbuttons.
		/// </summary>
		void CheckBtVerbindungsText()
		{
			// Works in two passes. First it chooses the Bluetooth or TCP button by Verbindungsart,
			// then the driver checks below override enabled and visible states. The driver block
			// must stay second.
			if(((GNSSProfil) BindingContext).Verbindungsart==eVerbindungsart.TCPIP)
			{
				logger.Information("Verwende TCPIP Verbindung.");
				// The address is trimmed before the empty check, so an address of only spaces
				// shows the plain TCP text.
				if(string.IsNullOrEmpty(((GNSSProfil) base.BindingContext).IPAdresse.Trim()))
				{
					btnTCPVerbindung.Text=Texte.btnTCPVerbindung;
				}
				else
				{
					btnTCPVerbindung.Text=string.Format(Texte.btnTCPVerbindungMitBezeichnung,((GNSSProfil) base.BindingContext).IPAdresse.Trim());
				}

				btnBTVerbindung.IsVisible=false;
				btnTCPVerbindung.IsVisible=true;
			}
			else
			{
				logger.Information("Verwende Bluetooth Verbindung.");
				if(string.IsNullOrEmpty(((GNSSProfil) BindingContext).BluetoothGerät))
				{
					btnBTVerbindung.Text=Texte.btnBTVerbindung;
				}
				else
				{
					btnBTVerbindung.Text=string.Format(Texte.btnBTVerbindungMitBezeichnung,((GNSSProfil) BindingContext).BluetoothGerät);
				}

				btnBTVerbindung.IsVisible=true;
				btnTCPVerbindung.IsVisible=false;
			}

			var gnss = ((GNSSProfil) BindingContext).GetTreiber();
			// For the EMLID TS TCP and NMEA stream drivers, RTK and APN are disabled; the
			// Bluetooth button is disabled only for the NMEA stream.
			if(((GNSSProfil) BindingContext).Treiber==eGNSSTreiber.EMLIDRTKProTSTCP ||
			   ((GNSSProfil) BindingContext).Treiber==eGNSSTreiber.IXRITRA_NMEASTREAM)
			{
				if(btnRTKProfile!=null) btnRTKProfile.IsEnabled=false;
				if(btnAPNProfile!=null) btnAPNProfile.IsEnabled=false;
				if(((GNSSProfil) BindingContext).Treiber==eGNSSTreiber.IXRITRA_NMEASTREAM) btnBTVerbindung.IsEnabled=false;
				else btnBTVerbindung.IsEnabled=true;
			}
			else if(((GNSSProfil) BindingContext).Treiber==eGNSSTreiber.RS3WifiRTK)
			{
				if(btnRTKProfile!=null) btnRTKProfile.IsEnabled=true;
				if(btnAPNProfile!=null) btnAPNProfile.IsEnabled=true;

				if(btnBTVerbindung!=null) btnBTVerbindung.IsVisible=false;
				if(btnTCPVerbindung!=null) btnTCPVerbindung.IsVisible=false;
				if(btnCustomKonfig3!=null) btnCustomKonfig3.IsVisible=true;

				btnTCPVerbindung.Text="RS3 konfigurieren";
				btnAPNProfile.Text="APN konfigurieren";
				btnRTKProfile.Text="RTK konfigurieren";
				btnCustomKonfig3.Text="NMEA konfigurieren";
			}
			else if(
				((GNSSProfil) BindingContext).Treiber==eGNSSTreiber.EMLIDRTKProPlusTSTCP || 
				((GNSSProfil) BindingContext).Treiber==eGNSSTreiber.EMLIDRTKProPlusSSTCP)
			{
				if(btnAPNProfile!=null) btnAPNProfile.IsEnabled=false;
				if(btnBTVerbindung!=null) btnBTVerbindung.IsEnabled=false;
				if(btnRTKProfile!=null) btnRTKProfile.IsEnabled=true;
				if(btnCustomKonfig3!=null) btnCustomKonfig3.IsVisible=false;
			}
			else if(gnss!=null && gnss.ArtDesModems==eModemArt.keinInternesModem)
			{
				if(btnAPNProfile!=null) btnAPNProfile.IsEnabled=false;
				if(((GNSSProfil) BindingContext).Treiber==eGNSSTreiber.allRTKSTCPWlan) btnRTKProfile.IsEnabled=true;
				if(btnCustomKonfig3!=null) btnCustomKonfig3.IsVisible=false;
			}
			else
			{
				if(btnRTKProfile!=null) btnRTKProfile.IsEnabled=true;
				if(btnAPNProfile!=null) btnAPNProfile.IsEnabled=true;
				if(btnCustomKonfig3!=null) btnCustomKonfig3.IsVisible=false;
				btnBTVerbindung.IsEnabled=true;
			}
		}


		/// <summary>
		/// Only the EMLID TS TCP and RS3WifiRTK drivers respond; for any other driver the click
		/// does nothing. Steps: find candidate receivers, prompt for an address if needed, offer a
		/// test, update the button, save.
		/// </summary>
		private void btnTCPVerbindungClicked(object sender, EventArgs e)
		{
			Konstanten.JoinableTaskFactory.RunAsync(async () =>
			{
				if(((GNSSProfil)BindingContext).Treiber==eGNSSTreiber.EMLIDRTKProTSTCP ||
				   ((GNSSProfil)BindingContext).Treiber==eGNSSTreiber.RS3WifiRTK)
				{

					// The trimmed previous address is kept to prefill the prompt and to restore it
					// if the prompt is cancelled.
					string IP = ((GNSSProfil)BindingContext).IPAdresse.Trim();

					#region EMLID T18076_TCP

					List<EmlidAntenne> lstAntenne = null;
					if(((GNSSProfil)BindingContext).Treiber==eGNSSTreiber.EMLIDRTKProTSTCP)
					{
						using(frmProgress frmp = new frmProgress())
						{
							frmp.Titel=Texte.ProgressAntenneSuchen;
							logger.Information("Suche EMLID Antenne im Netzwerk");
							lstAntenne=new List<EmlidAntenne>();

						}
					}

					// One candidate: its IP is taken without asking. Several: the user picks one
					// by its ToString text, or picks Manual, which clears the address and forces
					// the prompt. Cancelling the pick returns with nothing saved. No candidates
					// also clears the address.
					if(lstAntenne!=null && lstAntenne.Any())
					{
						logger.Information("Antennen gefunden: "+string.Join(",",lstAntenne.Select(x => x.ToString()).ToArray()));
						if(lstAntenne.Count()==1)
						{
							((GNSSProfil)BindingContext).IPAdresse=lstAntenne.First().IP;
						}
						else
						{
							string wahl = await Klassen.Funktionen.DisplayUniversalAuswahlAsync(Texte.frmUniversalTitelAntenneWählen,Texte.ToolbarButtonTextManuell,lstAntenne.Select(x => x.ToString()).ToArray());
							if(wahl!=null)
							{
								if(wahl==Texte.ToolbarButtonTextManuell)
								{
									((GNSSProfil)BindingContext).IPAdresse=string.Empty;
								}
								else
								{
									// Matches by display text; if several receivers share a text,
									// the last match sets the address.
									foreach(var itm in lstAntenne)
									{
										if(itm.ToString()==wahl)
										{
											((GNSSProfil)BindingContext).IPAdresse=itm.IP;
										}
									}
								}
							}
							else
							{
								return;
							}
						}
					}
					else
					{
						((GNSSProfil)BindingContext).IPAdresse=string.Empty;
					}

					#endregion

					// An empty address opens a prompt prefilled with the previous address. OK
					// stores the trimmed input; Cancel puts the previous address back.
					if(((GNSSProfil)BindingContext).IPAdresse==string.Empty)
				{
					string erg = await DisplayPromptAsync(Texte.PromptIPAdresseTitel,Texte.PromptIPAdresseFrage,
						Texte.AllgemeinOK,Texte.AllgemeinAbbruch,Texte.PromptIPAdressePlaceholder,-1,Keyboard.Default,IP);
					if(erg!=null) 
						{
							((GNSSProfil)BindingContext).IPAdresse=erg.Trim();
						}
						else
							((GNSSProfil)BindingContext).IPAdresse=IP;
					}


					// The test is only offered when an address is set; cancelling the prompt
					// keeps the previous one.
					if(((GNSSProfil)BindingContext).IPAdresse.Any())
					{
						// On Yes, TCP.TestAsync runs against the trimmed address, and the progress
						// window closes before the result alert opens.
						if(await DisplayAlert(string.Empty,Texte.AlertVerbindungTestenFrage,Texte.AllgemeinJa,Texte.AllgemeinNein))
						{
							using(frmProgress frmp = new frmProgress())
							{


								TCP treiber = new TCP(((GNSSProfil)BindingContext).IPAdresse.Trim(),null);
								frmp.Titel=Texte.ProgressVerbindingAufbauen;
								if(await treiber.TestAsync())
								{
									frmp.Close();
									await DisplayAlert(string.Empty,Texte.AlertVerbindungTestErfolg,Texte.AllgemeinOK);
								}
								else
								{
									frmp.Close();
									await DisplayAlert(string.Empty,string.Format(Texte.AlertVerbindungFehlgeschlagen,treiber.Hostname,treiber.Port.ToString()),Texte.AllgemeinOK);

								}
							}
						}
					}
					
					// After the prompt, the button text is refreshed and the profile is saved,
					// whatever the test outcome.
					if(string.IsNullOrEmpty(((GNSSProfil)BindingContext).IPAdresse)) 
					{
						btnTCPVerbindung.Text=Texte.btnTCPVerbindung;
					}
					else
					{
						btnTCPVerbindung.Text=string.Format(Texte.btnTCPVerbindungMitBezeichnung,((GNSSProfil)BindingContext).IPAdresse.Trim());
					}

					await SpeichernAsync();
				}
			});
		}
        /// <summary>
        /// Verwaltung Bluetooth Verbindung
        /// </summary>
        private void btnBTVerbindung_Clicked(object sender, EventArgs e)
		{
			// Ignored for the EMLID TS TCP driver. With Bluetooth off, an alert is shown and the
			// profile is not changed.
			Konstanten.JoinableTaskFactory.RunAsync(async () =>
			{
				if(((GNSSProfil)BindingContext).Treiber==eGNSSTreiber.EMLIDRTKProTSTCP) return;

				if(!App.Bluetooth.IsEnabled())
				{
					await DisplayAlert(string.Empty,Texte.AlertBitteBluetoothAktivieren,Texte.AllgemeinOK);
					return;
				}
				else
				{
					FormularUniversalAuswahl frm = null;
					ObservableCollection<UniversalAuswahlItem> itms = new ObservableCollection<UniversalAuswahlItem>();
					// The list is built from device aliases, as is the refresh option below.
					foreach(var itm in App.Bluetooth.GetParedDevices().Select(x => x.Alias).OrderBy(x => x).ToArray())
					{
						itms.Add(new UniversalAuswahlItem(itm));
					}

					List<UniversalOptionItem> lstUniversalOptionItem = new List<UniversalOptionItem>();
					// The first option opens the system Bluetooth settings and does not close the
					// dialog.
					lstUniversalOptionItem.Add(new UniversalOptionItem(Texte.SystemEinstellungen) { 
						IconImageSource = Konstanten.Icons.BluetoothEinstellungen.Hell,
						Command = new Command(() => 
						{
							logger.Information("Öffne Bluetooth Systemeinstellungen");
							IXRITRA.XF.Funktionen.Netzwerk.Bluetooth.SystemEinstellungenÖffnen();
						})});
					// The refresh option clears and refills the same collection the dialog shows,
					// so the list updates without reopening.
					lstUniversalOptionItem.Add(new UniversalOptionItem(string.Empty) { IconImageSource = Konstanten.Icons.Aktualisieren.Hell, Command = new Command(() =>
					{
						logger.Information("Lade gekoppelte Bluetooth Geräte neu.");
						itms.Clear();
						foreach(var targetNames in App.Bluetooth.GetParedDevices().Select(x => x.Alias).OrderBy(x => x).ToArray())
                        {
							itms.Add(new UniversalAuswahlItem(targetNames));
                        }
					})});


					frm = new FormularUniversalAuswahl(Texte.frmUniversalTitelBluetoothGeräte,string.Empty,lstUniversalOptionItem,Konstanten.Icons.HeaderUniversalAuswahl,itms);


					logger.Information("Frage Bluetooth Gerät ab.");
					await frm.ShowDialogAsync();
					

					string erg = null;
					// The chosen item's Value is cast to string. No choice, blank text or the
					// settings entry clears BluetoothGerät to null.
					if(frm._itemAusgewählt != null) erg=(string)frm._itemAusgewählt.Value;
					if(string.IsNullOrWhiteSpace(erg) || erg == Texte.SystemEinstellungen)
					{
						logger.Information("Bluetooth Gerätauswahl Null.");
						((GNSSProfil)BindingContext).BluetoothGerät=null;
					}
					else
					{
						logger.Information("Bluetooth Gerätauswahl: "+erg);
						((GNSSProfil)BindingContext).BluetoothGerät=erg;
						// The name is rebuilt only while it still starts with one of the two
						// default prefixes, so a name the user typed is kept.
						if(((GNSSProfil)BindingContext).Bezeichnung.StartsWith("GNSS Profil") || ((GNSSProfil)BindingContext).Bezeichnung.StartsWith("ALTUS NR2/NR3")) GenerateProfileName();
					}

					// sender is the Bluetooth button. GNSSBeschreiben reruns only when a device
					// was chosen.
					if(string.IsNullOrEmpty(((GNSSProfil)BindingContext).BluetoothGerät)) ((GsMobileButton)sender).Text=Texte.btnBTVerbindung;
					else
					{
						((GsMobileButton)sender).Text=string.Format(Texte.btnBTVerbindungMitBezeichnung,((GNSSProfil)BindingContext).BluetoothGerät);
						GNSSBeschreiben();
					}
					// Saves even when the device was cleared.
					await SpeichernAsync();
				}
			});
		}
		
		/// <summary>
		/// Queued to the main thread, so it runs after the caller returns and reads the profile as
		/// it is then. It does nothing until btnGNSS exists.
		/// </summary>
		private void GNSSBeschreiben()
		{
			if(btnGNSS != null)
			{
				Dispatcher.BeginInvokeOnMainThread(() =>
					{
						var bc = ((GNSSProfil)base.BindingContext);
						var gnss = bc.Treiber;
						// This block only ever makes the serial label and entry visible. They are
						// made visible for every driver except EMLID Plus TS and none.
						if(gnss != eGNSSTreiber.EMLIDRTKProPlusTSTCP && gnss != eGNSSTreiber.KeinTreiber)
						{
							txtSeriennummer.IsVisible=true;
							lblSeriennummerTitel.IsVisible=true;
						}

						if(gnss==eGNSSTreiber.KeinTreiber)
						{
							logger.Information("Kein GNSS Treiber ausgewählt.");
							btnGNSS.Text=Texte.btnAntennenTreiber;
						}
						else
						{
							btnGNSS.Text=string.Format(Texte.btnAntennenTreiberMitBezeichnung,bc.GetGNSSTreiberBezeichnung());
							
							// The name is replaced by the new driver's label when it is empty, or
							// when it equals the label of some other driver. Example: with driver
							// A chosen and the name reading A's label, choosing B renames it to
							// B's label.
							if((txtProfilBezeichnung.Text!=bc.GetGNSSTreiberBezeichnung() && Klassen.Funktionen.GetGnssTreiber().Any(x => (x.Bezeichnung==txtProfilBezeichnung.Text))) || txtProfilBezeichnung.Text==string.Empty)
							{
								logger.Information(string.Format("Verwende GNSS Treiber: {0}",bc.GetGNSSTreiberBezeichnung())); 
								txtProfilBezeichnung.Text=bc.GetGNSSTreiberBezeichnung();
							}
						}

						// Runs last so the button states follow the driver just shown.
						CheckBtVerbindungsText();
					});
			}
		}

		/// <summary>
		/// Lists driver labels and maps the choice back to the first driver with that label.
		/// Cancelling (null) leaves the profile unchanged.
		/// </summary>
		private void Btn_GNSS_Clicked(object sender, EventArgs e)
		{
			logger.TraceStart(nameof(Btn_GNSS_Clicked));
			Konstanten.JoinableTaskFactory.RunAsync(async () =>
			{
				try
				{
					var itms = Klassen.Funktionen.GetGnssTreiber();
					logger.Information("Starte GNSS Treiber Abfrage");
					string antennenTreiberBezeichnung = await Klassen.Funktionen.DisplayUniversalAuswahlAsync(Texte.frmUniversalTitelGNSSTreiberWählen,itms.Select(x => x.Bezeichnung).ToList());
					var erg = antennenTreiberBezeichnung;
					if(erg!=null)
					{
						logger.Information("GNSS Treiber Abfrage: "+erg);
						((GNSSProfil)BindingContext).Treiber=itms.Where(x => x.Bezeichnung==erg).First().Treiber;

						// The serial entry's read-only state and placeholder follow the new
						// driver. An automatic serial clears the text, which the binding passes on
						// to Seriennummer.
						bool istSNReadonly = ((GNSSProfil)BindingContext).GetTreiber().UnterstütztAutomatischeSeriennummer;
						txtSeriennummer.IsReadOnly=istSNReadonly;
						txtSeriennummer.Placeholder=(istSNReadonly ? "automatisch" : "optional");
						if(istSNReadonly) txtSeriennummer.Text="";
						// This check uses the prefix with a trailing space and does not include
						// the second prefix used in the Bluetooth handler.
						if(((GNSSProfil)BindingContext).Bezeichnung.StartsWith("GNSS Profil ")) GenerateProfileName();			
						// the page shows the chosen driver and its buttons
						GNSSBeschreiben();
					}
				}
				catch(Exception)
				{
					// Any exception in the choice resets the driver to KeinTreiber and makes the
					// serial entry editable again.
					logger.Information("GNSS Treiber Abfrage: NULL");
					((GNSSProfil)BindingContext).Treiber=eGNSSTreiber.KeinTreiber;
					txtSeriennummer.IsReadOnly=false;
					txtSeriennummer.Placeholder="optional";
				}
			});
		}

		/// <summary>
		/// Builds a list of APN profiles filtered by the driver's modem type. Each list item
		/// carries select, edit and delete commands, and option items add new profiles.
		/// </summary>
		private void Btn_APN_Clicked(object sender, EventArgs xxx)
		{
			Konstanten.JoinableTaskFactory.RunAsync(async () =>
			{
				logger.TraceStart(nameof(Btn_APN_Clicked));

				var frmAPNWählen = (FormularUniversalAuswahl)null;
				var lst = new ObservableCollection<UniversalAuswahlItem>();
				// The factory is declared null first so its own lambdas can call it, replacing an
				// edited item with a fresh item built the same way.
				Func<APNProfil,UniversalAuswahlItem> GetAPNUniversalItem = null;
				GetAPNUniversalItem = (itm) =>
				{
					var tt = new UniversalAuswahlItem(itm)
					{
						Command = new Command(() =>
						{
							// Selecting an item assigns its ID, updates the button and closes the
							// dialog with true; nothing is saved at this point.
							Device.BeginInvokeOnMainThread(() =>
							{
								((GNSSProfil)BindingContext).APNProfil=itm.ID;
								btnAPNProfile.Text=string.Format(Texte.LabelAPNProfilMitBezeichnung,itm.Bezeichnung);
								frmAPNWählen.DialogResult=true;
							});
						}),
						BearbeitenCommand = new Action(() =>
						{
							Konstanten.JoinableTaskFactory.RunAsync(async () =>
							{
								// Editing works on a copy. The store is updated only on OK, and
								// the list entry holding the original object is swapped for a new
								// item.
								APNProfil apn = itm.Kopieren();
								logger.Information("Starte APN Profilbearbeitung");
								if(await new frmAPNProfilbearbeiten(apn).ShowDialogAsync())
								{
									if(((GNSSProfil)BindingContext).APNProfil==apn.ID) btnAPNProfile.Text=string.Format(Texte.LabelAPNProfilMitBezeichnung,apn.Bezeichnung);

									Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.Upsert(apn);

									for(int i = 0;i<=lst.Count()-1;i++)
									{
										if(lst[i].Value == itm) lst[i]=GetAPNUniversalItem(apn);
									}

									await SpeichernAsync();
									logger.Information("APN Profilbearbeitung erfolgreich.");
								}
								else
								{
									logger.Information("APN Profilbearbeitung abgebrochen.");
								}
							});
						}),
						LöschenCommand = new Action(() =>
						{
							Konstanten.JoinableTaskFactory.RunAsync(async () =>
							{
								logger.Information("Lösche APN Profil: "+itm.Bezeichnung);

								// Removes the first list item whose Value is the same object,
								// updates the button if this profile is assigned, then deletes it
								// from the store and saves.
								lst.Remove(lst.Where(x => x.Value == itm).First());

								if(((GNSSProfil) base.BindingContext).APNProfil==itm.ID) btnAPNProfile.Text=Texte.LabelAPNProfilWählen;

								Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.Delete(itm.ID);
								await SpeichernAsync();
								logger.Information("APN Profil gelöscht.");
							});
						})
					};
					return tt;
				};
				// With no driver, an alert is shown and no list opens.
				var treiber = ((GNSSProfil)BindingContext).GetTreiber();
				if(treiber == null)
				{
					DisplayAlert("","Bitte vorher einen Treiber auswählen.",Texte.AllgemeinOK);
					return;
				}
				else
				{
					// For RS3WifiRTK, APN setup is handed to RS3WifiEinstellungen instead of the
					// list.
					if(treiber.Treiber==eGNSSTreiber.RS3WifiRTK)
					{
						await RS3WifiEinstellungen.ApnKonfigurieren();
						return;
					}

					// Filter: no internal modem with external corrections lists only IstLocal
					// profiles. APN via the receiver lists IstLocal ones (if external corrections
					// are supported) and then IstFestInAntenneHinterlegt ones. Any other
					// combination lists all.
					IEnumerable<APNProfil> alleApns = Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.FindAll();
					var lstApns = new List<APNProfil>();
					


					//Wenn der Antennentreiber aus der ntrip Version stammt, also keine Modem (Treiber) in sich hat
					if(treiber.ArtDesModems==eModemArt.keinInternesModem && treiber.UnterstütztExterneKorrekturDaten) lstApns = alleApns.Where(x => x.IstLocal).ToList();
					//Das Modem wird mit separat angesteuert, aber der Treiber 'Modem über TCP' wird nicht verwendet.
					else if(treiber.ArtDesModems==eModemArt.ApnUeberAntenne)
					{
						if(treiber.UnterstütztExterneKorrekturDaten) lstApns.AddRange(alleApns.Where(x => x.IstLocal).ToList());
						lstApns.AddRange(alleApns.Where(x => x.IstFestInAntenneHinterlegt).ToList());
					}
					else
					{
						lstApns = alleApns.ToList();
					}

					foreach(var itm in lstApns)
					{
						lst.Add(GetAPNUniversalItem(itm));
					}
				}
				List<UniversalOptionItem> lstUniversalOptionItem = new List<UniversalOptionItem>();
				// A new profile is named from the stored count plus one; with 3 stored, the format
				// gets "4". It is stored and added to the list only on OK.
				lstUniversalOptionItem.Add(new UniversalOptionItem(Texte.ToolbarButtonTextNeu) { Command = new Command(() =>
				{
					MainThread.InvokeOnMainThreadAsync(async () =>
					{
						logger.Information("Neues APN Profil anlegen.");
						APNProfil profil = new APNProfil();
						profil.Bezeichnung=string.Format(Texte.APNProfilBezeichnung,(Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.Count()+1).ToString());
						if(await (new frmAPNProfilbearbeiten(profil)).ShowDialogAsync())
						{
							logger.Information("Neues APN Profil anlegen erfolgreich.");
							Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.Upsert(profil);
							lst.Add(GetAPNUniversalItem(profil));
							await SpeichernAsync();
						}
						else
						{
							logger.Information("Neues APN Profil anlegen abgebrochen.");
						}
					});
				})});

				frmAPNWählen = new FormularUniversalAuswahl(Texte.frmUniversalTitelAPN,Texte.frmUniversalTextAPN,lstUniversalOptionItem,Konstanten.Icons.HeaderUniversalAuswahl,lst);
				// The dialog returns true only when an item's select command sets DialogResult.
				if(await frmAPNWählen.ShowDialogAsync()) logger.Information("Dem GNSS Profil wurde ein APN Profil zugewiesen.");
				else logger.Information("Dem GNSS Profil wurde kein APN Profil zugewiesen.");
				logger.TraceStop(nameof(Btn_APN_Clicked));
			});
		}

		/// <summary>
		/// For RS3WifiRTK, RTK setup goes to RS3WifiEinstellungen. If that step throws, the error
		/// is logged and the normal RTK list opens instead.
		/// </summary>
		private async void Btn_RTK_Clicked(object sender, EventArgs xxxe)
		{
			logger.TraceStart(nameof(Btn_RTK_Clicked));



			try
			{
				var treiber = ((GNSSProfil)BindingContext).GetTreiber();
				if(treiber != null)
				{
					if(treiber.Treiber==eGNSSTreiber.RS3WifiRTK)
					{
						await RS3WifiEinstellungen.RtkKonfigurieren();
						return;
					}

				}
			}
			catch(Exception ex)
			{
				logger.Error(ex);
			}


			FormularUniversalAuswahl frmRTKWählen = null;
			var lst = new ObservableCollection<UniversalAuswahlItem>();
			Func<RTKProfil,UniversalAuswahlItem> GetRtkUniversalItem = null;
			GetRtkUniversalItem = (itm) =>
			{
				var tt = new UniversalAuswahlItem(itm)
				{
					Command = new Command(() =>
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								// Choosing such an item first opens the editor on a copy. On OK
								// the copy is stored, the list entry is replaced, the profile is
								// saved, and then the RTK assignment is set and the dialog closes.
								if(itm.Benutzername=="Benutzername")	//Testlogin, zuerst NTrip Zugangsdaten ergänzen.
								{
									Konstanten.JoinableTaskFactory.RunAsync(async () =>
								{
									logger.Information("Starte RTK Profilbearbeitung");
									RTKProfil profil = itm.Kopieren();
									if(await (new frmRTKProfilbearbeiten(profil)).ShowDialogAsync())
									{
										logger.Information("APN Profilbearbeitung erfolgreich.");
										if(((GNSSProfil)BindingContext).RTKProfil==profil.ID) btnRTKProfile.Text=string.Format(Texte.btnRTKProfilMitBezeichnung,profil.Bezeichnung);
										Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.RTKProfile.Upsert(profil);

										for(int i = 0;i<=lst.Count()-1;i++)
										{
											if(lst[i].Value == itm) lst[i]=GetRtkUniversalItem(profil);
										}

										// The save runs before RTKProfil is set on the next lines,
										// so the new assignment is stored only by a later save.
										await SpeichernAsync();

												 //Standardmäßig als korrektur Dienst festlegen.
										((GNSSProfil)BindingContext).RTKProfil=itm.ID;
										// After editing, the button shows the edited copy's name.
										btnRTKProfile.Text=string.Format(Texte.btnRTKProfilMitBezeichnung,profil.Bezeichnung);
										frmRTKWählen.DialogResult=true;
									}
									else
									{
										logger.Information("APN Profilbearbeitung abgebrochen.");
									}
								});
								}
								else
								{

									((GNSSProfil)BindingContext).RTKProfil=itm.ID;
									// A normal item is assigned at once and closes the dialog with
									// true.
									btnRTKProfile.Text=string.Format(Texte.btnRTKProfilMitBezeichnung,itm.Bezeichnung);
									frmRTKWählen.DialogResult=true;
								}
							});
						}),
						BearbeitenCommand = new Action(() =>
						{
							Konstanten.JoinableTaskFactory.RunAsync(async () =>
						{
							logger.Information("Starte RTK Profilbearbeitung");
							RTKProfil profil = itm.Kopieren();
							if(await (new frmRTKProfilbearbeiten(profil)).ShowDialogAsync())
							{
								logger.Information("APN Profilbearbeitung erfolgreich.");
								if(((GNSSProfil)BindingContext).RTKProfil==profil.ID) btnRTKProfile.Text=string.Format(Texte.btnRTKProfilMitBezeichnung,profil.Bezeichnung);
								Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.RTKProfile.Upsert(profil);


								for(int i = 0;i<=lst.Count()-1;i++)
								{
									if(lst[i].Value == itm) lst[i]=GetRtkUniversalItem(profil);
								}

								await SpeichernAsync();
							}
							else
							{
								logger.Information("APN Profilbearbeitung abgebrochen.");
							}
						});
						}),
						DuplizierenCommand = new Action(() =>
						{
							logger.Information("Dupliziere RTK Profil: "+itm.Bezeichnung);

							// The duplicate is stored and listed at once, without an editor. The
							// save starts without being awaited.
							var rtk = itm.Kopie();
							Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.RTKProfile.Upsert(rtk);
							lst.Add(GetRtkUniversalItem(rtk));
						Konstanten.JoinableTaskFactory.RunAsync(SpeichernAsync);
					}),
						LöschenCommand = new Action(() =>
						{
							// The item is removed from the list and the store right away; only the
							// save that follows runs asynchronously.
							logger.Information("Lösche RTK Profil: "+itm.Bezeichnung);
							lst.Remove(lst.Where(x => x.Value == itm).First());
							if(((GNSSProfil)BindingContext).RTKProfil==itm.ID) btnRTKProfile.Text=Texte.btnRTKProfilWählen;

							Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.RTKProfile.Delete(itm.ID);
							Konstanten.JoinableTaskFactory.RunAsync(async () =>
							{
								await SpeichernAsync();
								logger.Information("RTK Profil gelöscht.");
							});
						})
					};
					return tt;
				};
			// Every stored RTK profile is listed, with no driver filter as used for APN.
			foreach(RTKProfil itm in Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.RTKProfile.FindAll()) lst.Add(GetRtkUniversalItem(itm));

			List<UniversalOptionItem> lstUniversalOptionItem = new List<UniversalOptionItem>();
			lstUniversalOptionItem.Add(new UniversalOptionItem(Texte.ToolbarButtonTextNeu) { Command = new Command(() =>
			{
				Konstanten.JoinableTaskFactory.RunAsync(async () =>
				{
					await MainThread.InvokeOnMainThreadAsync(async () =>
					{
						logger.Information("Neues RTK Profil anlegen.");
						RTKProfil profil = new RTKProfil();
						// Same default naming as for APN: the stored count plus one goes into the
						// format.
						profil.Bezeichnung=string.Format(Texte.RTKProfilBezeichnung,(Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.RTKProfile.Count()+1).ToString());
						if(await (new frmRTKProfilbearbeiten(profil)).ShowDialogAsync())
						{
							logger.Information("Neues RTK Profil anlegen erfolgreich.");
							Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.RTKProfile.Upsert(profil);
							lst.Add(GetRtkUniversalItem(profil));
							await SpeichernAsync();
						}
						else
						{
							logger.Information("Neues RTK Profil anlegen abgebrochen.");
						}
					});
				});
				})
			});

			frmRTKWählen = new FormularUniversalAuswahl(Texte.frmUniversalTitelRTK,Texte.frmUniversalTextRTK,lstUniversalOptionItem,Konstanten.Icons.HeaderUniversalAuswahl,lst);


			// The dialog runs on the JoinableTaskFactory without being awaited here; TraceStop is
			// logged when it closes.
			Konstanten.JoinableTaskFactory.RunAsync(async () =>
			{
				if(await frmRTKWählen.ShowDialogAsync()) logger.Information("Dem GNSS Profil wurde ein APN Profil zugewiesen.");
				else logger.Information("Dem GNSS Profil wurde kein APN Profil zugewiesen.");
				logger.TraceStop(nameof(Btn_RTK_Clicked));
			});

		}

		/// <summary>
		/// Naming order: the Bluetooth device name, else the driver label, then "; " and the
		/// assigned RTK profile's name if one exists. Example: device "Rover1" with RTK profile
		/// "Net" gives "Rover1; Net". With neither a device nor a driver, the name is left
		/// unchanged.
		/// </summary>
		private void GenerateProfileName()
		{
			logger.TraceStart(nameof(GenerateProfileName));
			var Profil = base.BindingContext as GNSSProfil;
			bool IstGenerisch = false;
			if(string.IsNullOrWhiteSpace(Profil.BluetoothGerät) && Profil.Treiber == eGNSSTreiber.KeinTreiber) return;
			if(!string.IsNullOrWhiteSpace(Profil.BluetoothGerät))
			{
				Profil.Bezeichnung=Profil.BluetoothGerät;
				IstGenerisch=true;
			}
			else if(Profil.Treiber !=eGNSSTreiber.KeinTreiber)
			{
				Profil.Bezeichnung=Profil.GetGNSSTreiberBezeichnung();
				IstGenerisch=true;
			}

			if(IstGenerisch)
			{
				try
				{
					// Errors in the RTK lookup are swallowed, so the name keeps its first part.
					var item = Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.RTKProfile.FindOne(x => x.ID == Profil.RTKProfil);
					if(item!=null) 
					{
						Profil.Bezeichnung=$"{Profil.Bezeichnung}; {item.Bezeichnung}";
					}
				}
				catch(Exception ex)
				{

				}
			}
		}


		/// <summary>
		/// Control fields are assigned in the constructor and reused by the handlers and by the
		/// refresh methods.
		/// </summary>
		GsLabel lblSeriennummerTitel = null;
		GsMobileButton btnGNSS;
		GsMobileButton btnBTVerbindung;
		GsMobileButton btnTCPVerbindung;
		GsMobileButton btnRTKProfile;
		GsMobileButton btnAPNProfile;
		GsMobileButton btnCustomKonfig3;
		GsMobileButton btnTesten;
		GsEntryBox txtSeriennummer;
		GsEntryBox txtProfilBezeichnung;
	}
}
