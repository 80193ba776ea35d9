/*
 * Keeps per-device user preferences, such as voice input options, the last antenna, logging
 * detail, point number length and recent export addresses, in the "LokaleEinstellungen" section of
 * the settings database. The store is created in the constructor, so the properties work right
 * after construction. Each getter reads its key with a fallback value, and each setter writes it
 * and always raises PropertyChanged. Most accessors log a Verbose trace line, and the
 * LogAusfuhrlich setter also switches the global Serilog minimum level.
 */
using NorbeTia.Datenbank;
using IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb;
using IXRITRA.Funktionen.MVVM;
using IXRITRA.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorbeTiaLT.Einstellungen
{
    public class LokaleEinstellungen : gsBindableBase
    {
        /// <summary>
        /// Assigned once in the constructor and never replaced.
        /// </summary>
        private GsLiteSchlüsselWertSpeicher speicher;

        /// <summary>
        /// The log field initializer runs before this constructor body, so logging is available
        /// from the first accessor call.
        /// </summary>
        public LokaleEinstellungen(NorbeTiaEinstellungenLiteDB cn)
        {
            speicher = new GsLiteSchlüsselWertSpeicher(cn, "LokaleEinstellungen");
        }

        /// <summary>
        /// Static and not persisted: the value is shared by all instances, resets to true on
        /// restart and raises no change notification.
        /// </summary>
        public static bool SpracheingabeMöglich { get; set; } = true;

        public bool SpracheingabeSymbolcode
        {
            get
            {
                log.Verbose("Aufruf GET SpracheingabeSymbolcode");
                return speicher.Get("SpracheingabeSymbolcode", false);
            }
            set
            {
                log.Verbose("Aufruf SET SpracheingabeSymbolcode");
                // The return value of Set is ignored here, unlike in the GNSS settings, so
                // PropertyChanged fires on every assignment even when the value is the same.
                speicher.Set("SpracheingabeSymbolcode", value);
                RaisePropertyChanged(nameof(SpracheingabeSymbolcode));
            }
        }

        public bool SpracheingabeBemerkung
        {
            get
            {
                log.Verbose("Aufruf GET SpracheingabeBemerkung");
                return speicher.Get("SpracheingabeBemerkung", false);
            }
            set
            {
                log.Verbose("Aufruf SET SpracheingabeBemerkung");
                speicher.Set("SpracheingabeBemerkung", value);
                RaisePropertyChanged(nameof(SpracheingabeBemerkung));
            }
        }

        /// <summary>
        /// Name der letzten gewählten Antenne
        /// </summary>
        public string ZuletzteGewählteAntenne
        {
            get
            {
                log.Verbose("Aufruf GET ZuletzteGewählteAntenne");
                // The stored key is "Antenne", not the property name; it returns null until an
                // antenna has been saved.
                return speicher.Get("Antenne", (string)null);
            }
            set
            {
                log.Verbose("Aufruf SET ZuletzteGewählteAntenne");
                speicher.Set("Antenne", value);
                RaisePropertyChanged(nameof(ZuletzteGewählteAntenne));
            }
        }

        /// <summary>
        ///  True - Verbose, false - Information.
        /// </summary>
        public bool LogAusfuhrlich
        {
            get
            {
                log.Verbose("Aufruf GET LogAusfuhrlich");
                return speicher.Get("LogAusfuhrlich", false);
            }
            set
            {
                // erst die Log.Level wechseln
                try
                {
                    // The level switch changes before the Verbose lines below are written, so they
                    // are already filtered by the new minimum level. Any exception from switching
                    // is swallowed so the value is still saved.
                    if (value == true)
                    {
                        SerilogExtension.LoglevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Verbose;
                        log.Verbose("Verbose Protokollierung aktiv");
                    }
                    else
                    {
                        SerilogExtension.LoglevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Information;
                        log.Verbose("Information Protokollierung aktiv");
                    }
                }
                catch { }
                // dann den neuen setzen
                log.Verbose("Aufruf SET LogAusfuhrlich");
                // A failed save is logged as an error and not rethrown; PropertyChanged is still
                // raised, even though the stored value may be the old one.
                try
                {
                    speicher.Set("LogAusfuhrlich", value);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "");
                }
                RaisePropertyChanged(nameof(LogAusfuhrlich));
            }
        }

        public bool NMEALoggen
        {
            get
            {
                log.Verbose("Aufruf GET NMEALoggen");
                return speicher.Get("NMEALoggen", false);
            }
            set
            {
                log.Verbose("Aufruf SET NMEALoggen");
                speicher.Set("NMEALoggen", value);
                RaisePropertyChanged(nameof(NMEALoggen));
            }
        }

        public bool GeoTagging
        {
            get
            {
                log.Verbose("Aufruf GET GeoTagging");
                // Defaults to true, unlike the other flags here, so geotagging is on until the
                // user turns it off.
                return speicher.Get("GeoTagging", true);
            }
            set
            {
                log.Verbose("Aufruf SET GeoTagging");
                speicher.Set("GeoTagging", value);
                RaisePropertyChanged(nameof(GeoTagging));
            }
        }

        public int PNRLänge
        {
            get
            {
                log.Verbose("Aufruf GET PNRLänge");
                // Falls back to a point number length of 6 while nothing is stored.
                return speicher.Get("PNRLänge", 6);
            }
            set
            {
                log.Verbose("Aufruf SET PNRLänge");
                speicher.Set("PNRLänge", value);
                RaisePropertyChanged(nameof(PNRLänge));
            }
        }

        public bool BemerkungNachSyWechselLeeren
        {
            get
            {
                log.Verbose("Aufruf GET BemerkungNachSyWechselLeeren");
                return speicher.Get("BemerkungNachSyWechselLeeren", false);
            }
            set
            {
                // This setter writes no trace line, unlike the others in this class.
                speicher.Set("BemerkungNachSyWechselLeeren", value);
                RaisePropertyChanged(nameof(BemerkungNachSyWechselLeeren));
            }
        }

        /// <summary>
        /// Zuletzt gewählte Rechenparameter für die Höheneingabe über Undulationstabelle
        /// </summary>
        public string Standard_Undulationstabelle
        {
            get
            {
                log.Verbose("Aufruf GET Standard_Undulationstabelle");
                // Whitespace-only stored values are returned as "", and a null assignment is
                // stored as "", so this getter returns a string rather than null for those values.
                var Daten = speicher.Get("Standard_Undulationstabelle", "");
                if (!string.IsNullOrWhiteSpace(Daten))
                {
                    return Daten;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                log.Verbose("Aufruf SET Standard_Undulationstabelle");
                speicher.Set("Standard_Undulationstabelle", value ?? string.Empty);
                RaisePropertyChanged(nameof(Standard_Undulationstabelle));
            }
        }

        /// <summary>
        /// Zuletzt gewählte Rechenparameter für die Höheneingabe über Undulationstabelle
        /// </summary>
        public string Standard_HST
        {
            get
            {
                log.Verbose("Aufruf GET Standard_HST");
                // The fallback "170" is returned as is, but a stored blank or whitespace value
                // yields "" instead of the fallback.
                var Daten = speicher.Get("Standard_HST", "170");
                if (!string.IsNullOrWhiteSpace(Daten))
                {
                    return Daten;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                log.Verbose("Aufruf SET Standard_HST");
                speicher.Set("Standard_HST", value ?? string.Empty);
                RaisePropertyChanged(nameof(Standard_HST));
            }
        }

        /// <summary>
        /// Zuletzt gewählte Rechenparameter für die Höheneingabe über Undulationstabelle
        /// </summary>
        public string Standard_LST
        {
            get
            {
                log.Verbose("Aufruf GET Standard_LST");
                // There is no whitespace check here, so a whitespace-only stored value is returned
                // unchanged.
                return speicher.Get("Standard_LST", "489");
            }
            set
            {
                log.Verbose("Aufruf SET Standard_LST");
                speicher.Set("Standard_LST", value ?? string.Empty);
                RaisePropertyChanged(nameof(Standard_LST));
            }
        }

        public List<string> LetztenExportEmailadressen
        {
            get
            {
                log.Verbose("Aufruf GET LetztenExportEmailadressen");
                // Blank or null entries are dropped on every read, and ToList returns a new list,
                // so changing the returned list does not change what is stored; the setter must be
                // called.
                return speicher.Get("LetztenExportEmailadressen", new List<string>()).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            }
            set
            {
                log.Verbose("Aufruf SET LetztenExportEmailadressen");
                // Only the first five entries are kept: assigning seven addresses stores the first
                // five. Blank entries count toward the five but vanish on read. A null value
                // throws from Take.
                speicher.Set("LetztenExportEmailadressen", value.Take(5));
                RaisePropertyChanged(nameof(LetztenExportEmailadressen));
            }
        }

        /// <summary>
        /// A logger tagged with this class as its source context, used by every traced accessor.
        /// </summary>
        private Serilog.ILogger log = SerilogExtension.Logger.ForContext<LokaleEinstellungen>();
    }
}
