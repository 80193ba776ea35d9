/*
 * Holds the display settings that GrafikPunkt reads while drawing: point-number shortening,
 * display mode, overview scale factor and whether symbols are shown. Only the symbol switch is
 * persisted, as a project parameter stored as "1" or "0". LadenAsync loads that switch and resets
 * the other options, and it must run before SymboleFürPunkteZeigen is read or written.
 */
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Klassen;
using IXRITRA.Funktionen.MVVM;
using IXRITRA.Logging;
using Serilog;
using System;
using System.Threading.Tasks;

namespace NorbeTiaLT.KartenZeichnen.Objekte
{
    public class PunktAnzeigeOptionen : gsBindableBase
    {
        ILogger logger = IXRITRA.Logging.SerilogExtension.Logger.ForContext<PunktAnzeigeOptionen>();
        public enum ePunktAnzeigeArt
        {
            Standard=0,
            Messungsübersicht =1
        }

        /// <summary>
        /// Shortening is on whenever PnrLänge is positive; 0 or less shows the full number.
        /// </summary>
        public bool PnrKürzen { get => PnrLänge > 0; }

        int _pnrLänge = 6;
        public int PnrLänge { get => _pnrLänge;
            set
            {
                if (value != _pnrLänge)
                {
                    _pnrLänge = value;
                    logger.Debug("Neuer Wert für 'PNRLänge': {0}", _pnrLänge);
                    RaisePropertyChanged();
                    // PnrKürzen is derived from this value, so it is announced too.
                    RaisePropertyChanged("PnrKürzen");
                }
            }
        }
        /// <summary>
        /// Plain auto-property: changing the mode raises no notification.
        /// </summary>
        public ePunktAnzeigeArt PunktAnzeigeArt { get; set; } = ePunktAnzeigeArt.Standard;

        public float MessungsübersichtSkalierungsFaktor
        {
            get
            {
                return GetValue<float>();
            }
            set
            {
                SetValue(value);
            }
        }
        const string constSymboleFürPunktAnzeigen_Key = "grafik_anzeigen_symbole_punkte";
        Parameter _symboleFürPunkteZeigen = null;
        public bool SymboleFürPunkteZeigen
        {
            // Parses the stored text as an integer and treats any non-zero value as true.
            get { return Convert.ToBoolean(Convert.ToInt32(_symboleFürPunkteZeigen.Value)); }

            set
            {
                if (value != Convert.ToBoolean(Convert.ToInt32(_symboleFürPunkteZeigen.Value)))
                {
                    _symboleFürPunkteZeigen.Value = (value) ? "1" : "0";
                    // The new value is saved to the project without being awaited.
                    _ = Projektmanager.Instanz.AktivesProjekt.Parameter.UpsertAsync(_symboleFürPunkteZeigen);
                }
            }
        }

        public async Task LadenAsync()
        {
            _symboleFürPunkteZeigen = await Projektmanager.Instanz.AktivesProjekt.Parameter.GetParameterAsync(constSymboleFürPunktAnzeigen_Key, "1");
            PunktAnzeigeArt = ePunktAnzeigeArt.Standard;
            MessungsübersichtSkalierungsFaktor = 1;
            // Written to the field, so no change notifications are raised for the loaded length.
            _pnrLänge = Projektmanager.Instanz.Einstellung.LokaleEinstellungen.PNRLänge;
        }
    }
}
