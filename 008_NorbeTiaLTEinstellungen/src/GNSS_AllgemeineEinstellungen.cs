/*
 * Holds the general GNSS measurement settings as bindable properties backed by a key-value store
 * in the settings LiteDB. Each getter reads its key and falls back to the matching private
 * constant. Each setter writes the key and raises PropertyChanged only when the store's Set
 * returns true. LadenAsync must run first: it creates the store and records the database folder,
 * which DoIniUpdateAsync then uses to find NorbeTia.ini, copy its values in through the property
 * setters, and delete it. GetAnzahlEpchenZumMessen turns the auto-end settings into an epoch
 * limit.
 */
using NorbeTia.Datenbank;
using IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb;
using IXRITRA.Funktionen.MVVM;
using System.Globalization;
using System.Linq;

namespace NorbeTiaLT.Einstellungen
{
    public class GNSS_AllgemeineEinstellungen : gsBindableBase
    {
        /// <summary>
        /// Stays null until LadenAsync runs, and every property accessor dereferences it, so no
        /// property may be touched before loading.
        /// </summary>
        private GsLiteSchlüsselWertSpeicher db;

        /// <summary>
        /// Public labels for the point object kinds, each paired by name with a Neupunktnummer
        /// setting further down.
        /// </summary>
        public const string ObjektArt_allgemein = "allgemein";
        public const string ObjektArt_WegfallendeTopografischePunkte = "wegfallende topogr. Pkte";
        public const string ObjektArt_Topografische_Pkte = "Topogr. Pkte";
        public const string ObjektArt_AX_Aufnahmepunkt = "AX_Aufnahmepunkt";
        public const string ObjektArt_AX_Grenzpunkt = "AX_Grenzpunkt";
        public const string ObjektArt_AX_BesondererGebaeudepunkt = "AX_BesondererGebaeudepunkt";
        public const string ObjektArt_AX_BesondererTopographischerPunk = "AX_BesondererTopographischerPunkt";

        /// <summary>
        /// Fallback values passed to db.Get, so they apply only to keys with no stored value.
        /// Editing one does not change values already saved.
        /// </summary>
        private const int _KQ_prüfen = 0;
        private const double _KQ_max = 0.03;
        private const int _DOP_prüfen = 0;
        private const double _DOP_max = 6.0;
        private const double _Abweichung_Epochen_max = 0.03;
        private const int _Default_GST = 2100;
        private const int _Elevationswinkel = 10;
        private const double _Höhenoffset = 0.0;
        private const bool _Messung_automatisch_beenden = true;
        private const bool _imuVerwenden = true;
        private const int _Messung_automatisch_beenden_Epochen = 10;
        private const double _Messungsverzögerung = 0.0;
        private const int _NachmessungsDurchläufe = 3;
        private const double _NachmessungGrenzwert = 0.03;
        private const bool _GPS_AH_Fix = false;
        private const double _GPS_AH = 2.0;
        /// <summary>
        /// Starting point numbers per object kind, used until a value is stored or imported from
        /// the ini file.
        /// </summary>
        private const int _Neupunktnummer_allgemein = 1;
        private const int _Neupunktnummer_WegfallendeTopografischePunkte = 100;
        private const int _Neupunktnummer_TopografischePunkte = 1001;
        private const int _Neupunktnummer_AX_Aufnahmepunkt = 100001;
        private const int _Neupunktnummer_AX_Grenzpunkt = 200001;
        private const int _Neupunktnummer_AX_BesondererGebaeudepunkt = 300001;
        private const int _Neupunktnummer_AX_BesondererTopographischerPunkt = 400001;

        /// <summary>
        /// The key string matches the property name. Changing a key makes the getter fall back to
        /// its default, because values saved under the old key are no longer read.
        /// </summary>
        public int KQ_prüfen
        {
            get
            {
                return db.Get("KQ_prüfen", _KQ_prüfen);
            }
            set
            {
                // The change notification depends on Set's result, so a write that Set reports as
                // false raises no PropertyChanged.
                if (db.Set("KQ_prüfen", value)) RaisePropertyChanged(nameof(KQ_prüfen));
            }
        }
        public double KQ_max
        {
            get
            {
                return db.Get("KQ_max", _KQ_max);
            }
            set
            {
                if (db.Set("KQ_max", value)) RaisePropertyChanged(nameof(KQ_max));
            }
        }
        public int DOP_prüfen
        {
            get
            {
                return db.Get("DOP_prüfen", _DOP_prüfen);
            }
            set
            {
                if (db.Set("DOP_prüfen", value)) RaisePropertyChanged(nameof(DOP_prüfen));
            }
        }
        public double DOP_max
        {
            get
            {
                return db.Get("DOP_max", _DOP_max);
            }
            set
            {
                if (db.Set("DOP_max", value)) RaisePropertyChanged(nameof(DOP_max));
            }
        }
        public double Abweichung_Epochen_max
        {
            get
            {
                return db.Get("Abweichung_Epochen_max", _Abweichung_Epochen_max);
            }
            set
            {
                if (db.Set("Abweichung_Epochen_max", value)) RaisePropertyChanged(nameof(Abweichung_Epochen_max));
            }
        }
        public int Default_GST
        {
            get
            {
                return db.Get("Default_GST", _Default_GST);
            }
            set
            {
                if (db.Set("Default_GST", value)) RaisePropertyChanged(nameof(Default_GST));
            }
        }
        public int Elevationswinkel
        {
            get
            {
                return db.Get("Elevationswinkel", _Elevationswinkel);
            }
            set
            {
                if (db.Set("Elevationswinkel", value)) RaisePropertyChanged(nameof(Elevationswinkel));
            }
        }
        public double Höhenoffset
        {
            // The ini import reads this value with a decimal comma, so "GPS_Höhenoffset = 0,5"
            // stores 0.5.
            get { return db.Get("Höhenoffset", _Höhenoffset); }
            set
            {
                if (db.Set("Höhenoffset", value)) RaisePropertyChanged(nameof(Höhenoffset));
            }
        }

        /// <summary>
        /// Inertiale Messeinheit über die Antenne mittelt berücksichtigen
        /// </summary>
        public bool ImuVerwenden
        {
            // The ini import does not cover this key, so it keeps its default of true until set
            // explicitly.
            get { return db.Get("ImuVerwenden", _imuVerwenden); }
            set
            {
                if (db.Set("ImuVerwenden", value)) RaisePropertyChanged(nameof(ImuVerwenden));
            }
        }
        public bool Messung_automatisch_beenden
        {
            get { return db.Get("Messung_automatisch_beenden", _Messung_automatisch_beenden); }
            set
            {
                if (db.Set("Messung_automatisch_beenden", value)) RaisePropertyChanged(nameof(Messung_automatisch_beenden));
            }
        }
        public int Messung_automatisch_beenden_Epochen
        {
            // A stored value of 0 or less is kept as it is here but becomes 10 in
            // GetAnzahlEpchenZumMessen, as long as auto-end is on.
            get { return db.Get("Messung_automatisch_beenden_Epochen", _Messung_automatisch_beenden_Epochen); }
            set
            {
                if (db.Set("Messung_automatisch_beenden_Epochen", value)) RaisePropertyChanged(nameof(Messung_automatisch_beenden_Epochen));
            }
        }
        public double Messungsverzögerung
        {
            get { return db.Get("Messungsverzögerung", _Messungsverzögerung); }
            set
            {
                if (db.Set("Messungsverzögerung", value)) RaisePropertyChanged(nameof(Messungsverzögerung));
            }
        }
        public int NachmessungsDurchläufe
        {
            get { return db.Get("NachmessungsDurchläufe", _NachmessungsDurchläufe); }
            set
            {
                if (db.Set("NachmessungsDurchläufe", value)) RaisePropertyChanged(nameof(NachmessungsDurchläufe));
            }
        }
        public double NachmessungGrenzwert
        {
            get { return db.Get("NachmessungGrenzwert", _NachmessungGrenzwert); }
            set
            {
                if (db.Set("NachmessungGrenzwert", value)) RaisePropertyChanged(nameof(NachmessungGrenzwert));
            }
        }
        public bool GPS_AH_Fix
        {
            // Together with GPS_AH, this is set by the ini import; only an ini value of exactly 1
            // turns it on.
            get { return db.Get("GPS_AH_Fix", _GPS_AH_Fix); }
            set
            {
                if (db.Set("GPS_AH_Fix", value)) RaisePropertyChanged(nameof(GPS_AH_Fix));
            }
        }
        public double GPS_AH
        {
            get { return db.Get("GPS_AH", _GPS_AH); }
            set
            {
                if (db.Set("GPS_AH", value)) RaisePropertyChanged(nameof(GPS_AH));
            }
        }
        public int Neupunktnummer_allgemein
        {
            get { return db.Get("Neupunktnummer_allgemein", _Neupunktnummer_allgemein); }
            set
            {
                if (db.Set("Neupunktnummer_allgemein", value)) RaisePropertyChanged(nameof(Neupunktnummer_allgemein));
            }
        }
        /// <summary>
        /// This counter and Neupunktnummer_TopografischePunkte have no ini key, so the ini import
        /// leaves them unchanged.
        /// </summary>
        public int Neupunktnummer_WegfallendeTopografischePunkte
        {
            get { return db.Get("Neupunktnummer_WegfallendeTopografischePunkte", _Neupunktnummer_WegfallendeTopografischePunkte); }
            set
            {
                if (db.Set("Neupunktnummer_WegfallendeTopografischePunkte", value)) RaisePropertyChanged(nameof(Neupunktnummer_WegfallendeTopografischePunkte));
            }
        }
        public int Neupunktnummer_TopografischePunkte
        {
            get { return db.Get("Neupunktnummer_TopografischePunkte", _Neupunktnummer_TopografischePunkte); }
            set
            {
                if (db.Set("Neupunktnummer_TopografischePunkte", value)) RaisePropertyChanged(nameof(Neupunktnummer_TopografischePunkte));
            }
        }
        public int Neupunktnummer_AX_Aufnahmepunkt
        {
            get { return db.Get("Neupunktnummer_AX_Aufnahmepunkt", _Neupunktnummer_AX_Aufnahmepunkt); }
            set
            {
                if (db.Set("Neupunktnummer_AX_Aufnahmepunkt", value)) RaisePropertyChanged(nameof(Neupunktnummer_AX_Aufnahmepunkt));
            }
        }
        public int Neupunktnummer_AX_BesondererGebaeudepunkt
        {
            get { return db.Get("Neupunktnummer_AX_BesondererGebaeudepunkt", _Neupunktnummer_AX_BesondererGebaeudepunkt); }
            set
            {
                if (db.Set("Neupunktnummer_AX_BesondererGebaeudepunkt", value)) RaisePropertyChanged(nameof(Neupunktnummer_AX_BesondererGebaeudepunkt));
            }
        }
        public int Neupunktnummer_AX_BesondererTopographischerPunkt
        {
            get { return db.Get("Neupunktnummer_AX_BesondererTopographischerPunkt", _Neupunktnummer_AX_BesondererTopographischerPunkt); }
            set
            {
                if (db.Set("Neupunktnummer_AX_BesondererTopographischerPunkt", value)) RaisePropertyChanged(nameof(Neupunktnummer_AX_BesondererTopographischerPunkt));
            }
        }
        public int Neupunktnummer_AX_Grenzpunkt
        {
            get { return db.Get("Neupunktnummer_AX_Grenzpunkt", _Neupunktnummer_AX_Grenzpunkt); }
            set
            {
                if (db.Set("Neupunktnummer_AX_Grenzpunkt", value)) RaisePropertyChanged(nameof(Neupunktnummer_AX_Grenzpunkt));
            }
        }

        /// <summary>
        /// Turns the two auto-end settings into the number of epochs to record. With auto-end on
        /// and 5 epochs it returns 5; on with 0 it returns 10; off with any count it returns
        /// int.MaxValue.
        /// </summary>
        public int GetAnzahlEpchenZumMessen()
        {
            if (Messung_automatisch_beenden)
            {
                if (Messung_automatisch_beenden_Epochen > 0)
                {
                    return Messung_automatisch_beenden_Epochen;
                }
                else
                {
                    // Non-positive counts fall back to the same 10 as the
                    // _Messung_automatisch_beenden_Epochen default.
                    return 10;
                }
            }
            else
            {
                // int.MaxValue serves as the open-ended limit when the measurement is not ended
                // automatically.
                return int.MaxValue;
            }
        }

        /// <summary>
        /// Folder of the settings database, set by LadenAsync; DoIniUpdateAsync combines it with
        /// the ini file name and needs it to be non-null.
        /// </summary>
        private string Ordner;
        /// <summary>
        /// Records the database folder on every call but creates the store only once, so later
        /// calls keep the first store even if cn changes.
        /// </summary>
        public async System.Threading.Tasks.Task LadenAsync(NorbeTiaEinstellungenLiteDB cn)
        {
            // OrdnerMitDatenbank errechnen
            Ordner = System.IO.Path.GetDirectoryName(cn.DatabasePath);
            // speicher initialisieren
            if (db == null)
            {
                // The section name "GNSSAllgemein" keeps these keys apart from other settings
                // classes using the same database, such as "LaserDistanzAllgemein".
                db = new GsLiteSchlüsselWertSpeicher(cn, "GNSSAllgemein");
            }
        }

        /// <summary>
        /// Einmaligen IniUpdate durchführen
        /// </summary>
        public async System.Threading.Tasks.Task DoIniUpdateAsync()
        {
            // einmalig die werte aus der Ini übernehmen dann Ini-Datei löschen
            var IniDatei = System.IO.Path.Combine(Ordner, "NorbeTia.ini");
            // The file is deleted only after the import returns. A parse error propagates first
            // and leaves the file in place, so the next call tries the import again.
            if (System.IO.File.Exists(IniDatei))
            {
                // Awaited before the delete so the file is fully read and its stream closed before
                // removal. The import itself does not delete anything.
                await NorbeTiaIniEinlesenUndLöschen(IniDatei);
                // Datei löschen
                System.IO.File.Delete(IniDatei);
            }
        }

        /// <summary>
        /// Copies known keys from the ini file into the settings through the public setters, so
        /// each imported value is stored and notified like a user edit. Unknown lines are skipped.
        /// </summary>
        private async System.Threading.Tasks.Task NorbeTiaIniEinlesenUndLöschen(string IniDatei)
        {
            // Floating-point values in the file use the German decimal comma, so "GPS_KQ_Max =
            // 0,03" parses to 0.03; integer values are parsed with the current culture.
            System.Globalization.CultureInfo Culture = System.Globalization.CultureInfo.CreateSpecificCulture("de-DE");
            using (System.IO.FileStream s = System.IO.File.OpenRead(IniDatei))
            {
                System.IO.StreamReader rd = new System.IO.StreamReader(s);
                if (rd != null)
                {
                    // The first line is read and then overwritten by the second read, so parsing
                    // always starts at the file's second line.
                    string zeile = await rd.ReadLineAsync();
                    zeile = await rd.ReadLineAsync();
                    // A file with fewer than two lines imports nothing.
                    if (zeile != null)
                    {
                        do
                        {
                            // The first matching prefix wins. Split on '=' takes the text between
                            // the first and second '=', trimmed, so "GPS_Höhenoffset = 1,25"
                            // yields "1,25".
                            if (zeile.StartsWith("GPS_Höhenoffset = "))
                            {
                                Höhenoffset = double.Parse(zeile.Split("=".ToArray())[1].Trim(), Culture);
                            }
                            else if (zeile.StartsWith("GPS_Messung_beenden_Epochen = "))
                            {
                                // The epoch count also decides auto-end:
                                // "GPS_Messung_beenden_Epochen = 0" stores 0 and turns auto-end
                                // off, while 8 stores 8 and turns it on.
                                Messung_automatisch_beenden_Epochen = int.Parse(zeile.Split("=".ToArray())[1].Trim());
                                if (Messung_automatisch_beenden_Epochen > 0)
                                {
                                    Messung_automatisch_beenden = true;
                                }
                                else
                                {
                                    Messung_automatisch_beenden = false;
                                }
                            }
                            else if (zeile.StartsWith("GPS_KQ_Prüfen = "))
                            {
                                KQ_prüfen = int.Parse(zeile.Split("=".ToArray())[1].Trim());
                            }
                            else if (zeile.StartsWith("GPS_KQ_Max = "))
                            {
                                KQ_max = double.Parse(zeile.Split("=".ToArray())[1].Trim(), Culture);
                            }
                            else if (zeile.StartsWith("GPS_DOP_Prüfen = "))
                            {
                                DOP_prüfen = int.Parse(zeile.Split("=".ToArray())[1].Trim());
                            }
                            else if (zeile.StartsWith("GPS_DOP_Max = "))
                            {
                                DOP_max = double.Parse(zeile.Split("=".ToArray())[1].Trim(), Culture);
                            }
                            else if (zeile.StartsWith("GPS_AH_Fix"))
                            {
                                // This branch must stay ahead of the GPS_AH test, because
                                // "GPS_AH_Fix" also starts with "GPS_AH" and would otherwise be
                                // parsed as a double into GPS_AH. Only the value 1 sets true; any
                                // other integer sets false.
                                if (int.Parse(zeile.Split("=".ToArray())[1].Trim()) == 1)
                                {
                                    GPS_AH_Fix = true;
                                }
                                else
                                {
                                    GPS_AH_Fix = false;
                                }
                            }
                            else if (zeile.StartsWith("GPS_AH"))
                            {
                                // This prefix has no " = " suffix, so it catches every remaining
                                // line that starts with GPS_AH.
                                GPS_AH = double.Parse(zeile.Split("=".ToArray())[1].Trim(), Culture);
                            }
                            else if (zeile.StartsWith("GPS_Default_GST = "))
                            {
                                // A value that is not a valid integer throws FormatException,
                                // which ends the whole import, and the ini file stays on disk.
                                Default_GST = int.Parse(zeile.Split("=".ToArray())[1].Trim());
                            }
                            else if (zeile.StartsWith("GPS_Elevationswinkel = "))
                            {
                                Elevationswinkel = int.Parse(zeile.Split("=".ToArray())[1].Trim());
                            }
                            else if (zeile.StartsWith("GPS_Messungsverzögerung = "))
                            {
                                Messungsverzögerung = double.Parse(zeile.Split("=".ToArray())[1].Trim(), Culture);
                            }
                            else if (zeile.StartsWith("GPS_Nachmessen_max_Durchläufe = "))
                            {
                                NachmessungsDurchläufe = int.Parse(zeile.Split("=".ToArray())[1].Trim());
                            }
                            else if (zeile.StartsWith("GPS_Abweichung_Epochen_Max = "))
                            {
                                Abweichung_Epochen_max = double.Parse(zeile.Split("=".ToArray())[1].Trim(), Culture);
                            }
                            else if (zeile.StartsWith("nächste_Neupunktnummer_allgemein = "))
                            {
                                Neupunktnummer_allgemein = int.Parse(zeile.Split("=".ToArray())[1].Trim());
                            }
                            else if (zeile.StartsWith("nächste_Neupunktnummer_AX_Aufnahmepunkt = "))
                            {
                                Neupunktnummer_AX_Aufnahmepunkt = int.Parse(zeile.Split("=".ToArray())[1].Trim());
                            }
                            else if (zeile.StartsWith("nächste_Neupunktnummer_AX_BesondererGebaeudepunkt = "))
                            {
                                Neupunktnummer_AX_BesondererGebaeudepunkt = int.Parse(zeile.Split("=".ToArray())[1].Trim());
                            }
                            else if (zeile.StartsWith("nächste_Neupunktnummer_AX_BesondererTopographischerPunkt = "))
                            {
                                Neupunktnummer_AX_BesondererTopographischerPunkt = int.Parse(zeile.Split("=".ToArray())[1].Trim());
                            }
                            else if (zeile.StartsWith("nächste_Neupunktnummer_AX_Grenzpunkt = "))
                            {
                                Neupunktnummer_AX_Grenzpunkt = int.Parse(zeile.Split("=".ToArray())[1].Trim());
                            }

                            // Advances to the next line; the loop ends when ReadLineAsync returns
                            // null at end of file.
                            zeile = await rd.ReadLineAsync();
                        } while (zeile != null);
                    }
                }
            }
        }
    }
}
