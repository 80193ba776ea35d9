/*
 * Keeps one shared instance, Instanz, that loads the program settings and the list of *.db2
 * project databases from the project directory. It tracks the active project, its calculation
 * (Berechnung) and the calculation step shown on the main page, and keeps GrafikAnzeige in step
 * with them. LadenAsync has to run first, because Einstellung is only assigned there and the step
 * methods read it. SetAktivesProjektAsync opens a project, makes sure it has a calculation and a
 * current step, and rebuilds the graphics. Step creation and deletion then act on that active
 * project, and the backup methods act on the loaded project list.
 */
using IXRITRA.Funktionen;
using NorbeTia.Datenbank;
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Treiber.Messverfahren;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.Einstellungen.Eingabehilfen;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Formular.BerechnungsschritteMitteln;
using NorbeTiaLT.HilfsKlassen;
using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.KartenZeichnen.Objekte;
using NorbeTiaLT.SicherungUndWiederherstellung;
using IXRITRA.Funktionen.MVVM;
using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.Funktionen;
using IXRITRA.XF.UserDialogs;
using JallaTia.Data.Fremdprogramm;
using LiteDB;
using Serilog;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen
{
    public partial class Projektmanager : gsBindableBase
    {
        /// <summary>
        /// DB Projekt dass für die vom Benutzer ausgeführten Aktionen verwandt wird.
        /// </summary>
        private Projekt _AktivesProjekt = null;


        /// <summary>
        /// Several methods read and write state through Instanz instead of this. They therefore
        /// always act on this shared object, even when called on another instance.
        /// </summary>
        public static Projektmanager Instanz = new Projektmanager();
        private Berechnungsschritt _AktuellerSchritt;
        public GrafikAnzeige GrafikAnzeige { get; } = new GrafikAnzeige();
        /// <summary>
        /// LadenAsync fills this list newest first by BearbeitetAm. New projects are inserted at
        /// index 0, so the newest stay at the front.
        /// </summary>
        public ObservableCollection<Projekt> Projekts { get; set; } = new ObservableCollection<Projekt>();

        private Serilog.ILogger Log { get; }

        /// <summary>
        /// Die aktive Berechnung des <c>AktivesProjekt</c>
        /// </summary>
        public Berechnung AktiveBerechnung { get; set; } = null;
        /// <summary>
        /// Set by every ErstelleNeuesProjektAsync call and read through ImportAbgebrochen. It is
        /// true only when the user declined to overwrite an existing project.
        /// </summary>
        private bool importAbgebrochen = false;

        public Projektmanager()
        {
            // App.Log must already exist when the type is first used, because the static Instanz
            // field runs this constructor.
            Log = App.Log.ForContext<Projektmanager>();
        }

        /// <summary>
        /// Lädt alle Projekte aus dem Projektverzeichnis in die Collection <c>Projekte</c>. Lädt weitere allgemein gültige Parameter wie Formeln und Datumsformate.
        /// </summary>
        /// <returns></returns>
        public async Task LadenAsync()
        {
            Log.TraceStart();

            // In the designer nothing is read from disk, so Einstellung stays null and Projekts
            // stays empty.
            if (!Xamarin.Forms.DesignMode.IsDesignModeEnabled)
            {
                Einstellung = new Programmeinstellungen();
                await Einstellung.LadenAsync(Konstanten.Pfade.ParameterVerzeichnis);

                List<Projekt> lst = new List<Projekt>();
                // Each file becomes a Projekt built from its path alone. Files with other
                // extensions and files in subdirectories are not picked up.
                foreach (string dbPfad in Directory.GetFiles(Konstanten.Pfade.Projektverzeichnis, "*.db2"))
                    lst.Add(new Projekt(dbPfad));

                // The collection is cleared before refilling, so repeated calls do not duplicate
                // entries. It is filled in sorted order so bound views see the final order.
                Projekts.Clear();
                lst = lst.OrderByDescending(x => x.BearbeitetAm).ToList();
                foreach (Projekt itm in lst)
                    Projekts.Add(itm);
                lst = null;
            }

            Log.TraceStop();
        }

        public Programmeinstellungen Einstellung { get; set; }

        public async Task ProjektSichernAsync(Projekt p)
        {
            // The whole database file is read into memory and handed to the backup store under the
            // project's Bezeichnung.
            await Sicherung.Instance.AddSicherung(p.Bezeichnung, File.ReadAllBytes(p.Pfad), true);
        }
        
        /// <summary>
        /// Sichert alle Projekte die Bearbeitet wurden
        /// </summary>
        /// <returns></returns>
        public async Task ProjekteSichernAsync()
        {
            // When the platform does not support backups, nothing is saved.
            if (Sicherung.Instance.CheckUnterstützungDatensicherung())
            {
                // Only projects reporting changes are saved. A failure is logged and the loop goes
                // on, so one broken project does not stop the others.
                foreach (Projekt p in Projekts)
                {
                    if (p.IstBearbeitet())
                    {
                        try
                        {
                            await ProjektSichernAsync(p);
                        }
                        catch(Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read-only here. Only SetAktivesProjektAsync changes the backing field.
        /// </summary>
        public Projekt AktivesProjekt => _AktivesProjekt;

        /// <summary>
        /// der vom Benutzer in der Hauptseite angezeigt Berechnungsschritt
        /// </summary>
        public Berechnungsschritt AktuellerSchritt
        {
            get => _AktuellerSchritt;
            // SetProperty raises the change notification that bindings on the main page rely on.
            set => SetProperty(ref _AktuellerSchritt, value);
        }

        public async Task ErstenBerechnungsschrittErstellenAsync()
        {
            Log.TraceStart();
            // Empty type, symbol, remark and number make GetNächsterBerechnungsschrittAsync pick
            // the next free point number. This needs AktiveBerechnung to be set. If a null step
            // comes back, the access below throws and the empty catch ignores it.
            AktuellerSchritt = await Instanz.GetNächsterBerechnungsschrittAsync(Typdefinitionen_BS.BERECHNUNG, String.Empty, String.Empty, String.Empty, String.Empty);
            try
            {
                // With no object type given, one is derived from the point number. "5" looks up
                // the type for 5. "12.5" fails the int parse, so OA stays empty.
                if (string.IsNullOrWhiteSpace(AktuellerSchritt.Werte.OA))
                {
                    if (int.TryParse(AktuellerSchritt.Werte.P1, out int pnr))
                    {
                        var o = Einstellung.Globalparameter.Eingabehilfen.GetObjektArtFürPnr(pnr);
                        if (o != null) AktuellerSchritt.Werte.OA = o.OA;
                    }
                }
            }
            catch (Exception) { }

            Log.TraceStop();
        }


        /// <summary>
        /// Erstellt ein neues leeres Projekt an dem im Projektverzeichnis angegebenen Stelle
        /// </summary>
        /// <param name="Bezeichnung"></param>
        /// <returns></returns>
        public async Task<Projekt> ErstelleNeuesProjektAsync(string Bezeichnung)
        {
            Log.TraceStart();

            // GetProjektPfad throws ArgumentException for a name that would leave the project
            // directory, before anything is touched.
            string pfad = GetProjektPfad(Bezeichnung + ".db2");
            var p = new Projekt(pfad);

            if (File.Exists(pfad))
            {
                // Projekt existiert schon, Abfrage ob es überschrieben werden soll

                if (await UserDialogs.Instance.ConfirmAsync("Das Projekt ist bereits vorhanden, möchten Sie es ersetzen?", "", NorbeTiaLT.Einstellungen.Konstanten.JA, NorbeTiaLT.Einstellungen.Konstanten.NEIN))
                {
                    // p already points at the existing path, so the backup reads the old file's
                    // bytes before it is deleted.
                    await ProjektSichernAsync(p);
                    File.Delete(pfad);

                    // The old list entry is matched by Bezeichnung. If there is none, Remove gets
                    // null and the list stays as it is.
                    var altesProjekt = Projekts.Where(x => x.Bezeichnung == p.Bezeichnung).FirstOrDefault();
                    Projekts.Remove(altesProjekt);
                    // The new project is opened and closed once before it is put at the front of
                    // the list.
                    await p.OpenAsync();
                    await p.CloseAsync();
                    Projekts.Insert(0, p);
                    
                    this.importAbgebrochen = false;
                }
                else
                {
                    // On refusal, p is still returned but not listed. Callers must check
                    // ImportAbgebrochen to tell the two cases apart.
                    this.importAbgebrochen = true;
                }
            }
            else
            {
                // The flag is reset here too, so a cancel from an earlier call does not carry
                // over.
                this.importAbgebrochen = false;
                await p.OpenAsync();
                await p.CloseAsync();
                Projekts.Insert(0, p);
            }

            Log.TraceStop();
            return p;
        }

        public bool ImportAbgebrochen()
        {
            return this.importAbgebrochen;
        }

        /// <summary>
        /// Bildet den Pfad einer Projektdatei im Projektverzeichnis; der Dateiname darf nicht aus dem Projektverzeichnis herausführen.
        /// </summary>
        private static string GetProjektPfad(string Dateiname)
        {
            // Worked example with directory "/data/proj". "Test.db2" resolves to the parent
            // "/data/proj" and passes. "../Test.db2" gives "/data" and throws. "sub/Test.db2"
            // gives "/data/proj/sub" and throws as well, so subdirectories are rejected too.
            string verzeichnis = Konstanten.Pfade.Projektverzeichnis;
            string pfad = Path.Combine(verzeichnis, Dateiname);
            // An empty directory setting stands for the current directory. Trailing separators are
            // trimmed so "/data/proj/" still matches the parent name returned by GetDirectoryName.
            string basis = Path.GetFullPath(String.IsNullOrEmpty(verzeichnis) ? "." : verzeichnis).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string ziel = Path.GetDirectoryName(Path.GetFullPath(pfad));
            // The comparison is ordinal and so case-sensitive: a path differing only in letter
            // case is rejected.
            if (!String.Equals(ziel, basis, StringComparison.Ordinal))
                throw new ArgumentException("Ungültiger Projektname", nameof(Dateiname));
            return pfad;
        }

        /// <summary>
        /// Setzt das als Parameter angegebenen Projekt in das AktivesProjekt
        /// </summary>
        /// <param name="prj"></param>
        /// <returns></returns>
        public async Task SetAktivesProjektAsync(Projekt prj)
        {
            try
            {
                Log.TraceStart();

                // The field is set before opening, so the project counts as active even if opening
                // throws. All errors here are logged and swallowed. A step of another project is
                // not kept.
                if (_AktivesProjekt != prj) Instanz.AktuellerSchritt = null;
                _AktivesProjekt = prj;
                await prj.OpenAsync();

                //nur die globalen ObjektArten berücksichtigen
                ExtensionEingabehilfenObjektart.LoadObjektArten(Einstellung.Globalparameter.Eingabehilfen);

                //aktuelle Berechnung ermitteln
                List<Berechnung> lstB = await Instanz.AktivesProjekt.Berechnungen.GetAllAsync();
                // The first calculation of type BERECHNUNG is taken. Its AKTIV and GELOESCHT flags
                // are not checked.
                Instanz.AktiveBerechnung = lstB.Where(b => b.TYP == Typdefinitionen.BERECHNUNG).FirstOrDefault();
                if (Instanz.AktiveBerechnung == null)
                {
                    //erstelle neue Berechnungsdaten
                    Berechnung b = new Berechnung();
                    b.AKTIV = true;
                    b.BEMERKUNG = "Angelegt durch NorbeTiaLT";
                    b.Datei = 1.ToString();
                    b.DATUM = DateTime.Now;
                    b.GELOESCHT = false;
                    b.TYP = Typdefinitionen.BERECHNUNG;
                    // The calculation is stored before it becomes active, because the first step
                    // takes its ID from AktiveBerechnung.
                    await Instanz.AktivesProjekt.Berechnungen.InsertAsync(b);
                    Instanz.AktiveBerechnung = b;

                    // Creating the step here sets AktuellerSchritt, so the lookup below is skipped
                    // for a new calculation.
                    await ErstenBerechnungsschrittErstellenAsync();
                }

                // The current step is kept when one already exists, that is when the same project
                // is opened again or its first step was just created.
                if (Instanz.AktuellerSchritt == null)
                    Instanz.AktuellerSchritt = (await Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Instanz.AktiveBerechnung)).LastOrDefault();

                //leeres Projekt oder keine Berechnung
                if (Instanz.AktuellerSchritt == null)
                {
                    //erstelle den ersten Berechnungsschritt
                    await ErstenBerechnungsschrittErstellenAsync();
                }
                
                // Graphics of the previous project are removed before the display is rebuilt from
                // the now active project.
                GrafikAnzeige.GrafikObjekte.Clear();

                await GrafikAnzeige.GrafikAufbauenAsync();
            }
            catch(Exception ex)
            {
                // Errors are only logged, so callers get no sign that activation failed.
                Log.Error(ex);
            }
            Log.TraceStop();
        }


        /// <summary>
        /// Löscht das als <c>Berechnungsschirtt</c> angegebene Objekt und alle Punkte die mit diesem Schritt verknüpft sind.
        /// </summary>
        /// <param name="Berechnungsschritt"></param>
        /// <returns></returns>
        public async Task BerechnungsschrittLöschenAsync(Berechnungsschritt Berechnungsschritt)
        {
            Log.TraceStart();
            // The database removes only the given step. What follows removes the new data of every
            // point carrying its number P1.
            Log.Information("Lösche ALLE Berechnungsschritte des Punktes {0}",Berechnungsschritt.Werte.P1);

            await AktivesProjekt.Berechnungsschritte.DeleteAsync(Berechnungsschritt);
            List<Punkt> lstNeuPunkte = await AktivesProjekt.Punkte.GetAllAsync(Berechnungsschritt.Werte.P1);

            foreach (Punkt p in lstNeuPunkte)
            {
                //NEU-Lage Löschen
                foreach (Lage l in p.Lagen)
                {
                    // Layers with ALT 0 are deleted from the database. Layers with any other value
                    // are left in storage.
                    if (l.ALT == 0)
                    {
                        Log.Information("Lösche Datenbank-Punkt->NEU Lage");
                        await AktivesProjekt.Lagen.DeleteAsync(l);
                    }
                }
                //NEU-Hoehe Löschen
                foreach (Hoehe h in (await AktivesProjekt.Hoehen.GetAsync(p)))
                {
                    if (h.ALT == 0)
                    {
                        Log.Information("Lösche Datenbank-Punkt->NEU Hoehe");
                        await AktivesProjekt.Hoehen.DeleteAsync(h);
                    }
                }

                // Only layers with ALT 1 are kept in memory. This decides whether the point
                // survives.
                p.Lagen = p.Lagen.Where(x => x.ALT == 1).ToList();
                // If old layers remain, the point stays, and any display point with the same ID
                // gets the reduced layer list and is redrawn. Otherwise its display objects are
                // dropped and the point is deleted.
                if(p.Lagen.Any())
                {
                    Log.Information("Suche Punkt-GRafik Objekt um NEU-Lagen zu entfernen");
                    // update punktgrafik
                    foreach(var o in GrafikAnzeige.GrafikObjekte)
                    {
                        if(o.Geometrie==GeometrieOption.Punkt)
                        {
                            if((o as GrafikPunkt).DatenbankPunkt!=null)
                            {
                                if((o as GrafikPunkt).DatenbankPunkt.ID == p.ID)
                                {
                                    (o as GrafikPunkt).DatenbankPunkt.Lagen = p.Lagen;
                                    (o as GrafikPunkt).Refresh();
                                }
                            }
                    
                        }
                    }
                }
                else
                {
                    Log.Information("Suche Punktgrafik-Objekt um es aus der Anzeigen ebenfalls zu entfernen");
                    // The predicate matches only point geometry whose database point has the
                    // deleted point's ID. Objects without a database point are kept.
                    GrafikAnzeige.GrafikObjekte.RemoveAll(o =>
                    {
                        if(o.Geometrie==GeometrieOption.Punkt)
                        {
                            if((o as GrafikPunkt).DatenbankPunkt!=null)
                            {
                                if((o as GrafikPunkt).DatenbankPunkt.ID == p.ID)
                                {
                                    return true;
                                }
                            }
                    
                        }
                        return false;
                    }
                    );

                    await AktivesProjekt.Punkte.DeleteAsync(p);
                    
                }
            }
            //prüfen ob man die Mittelung der ALT-Berechnungsschritte durchführen muss
            
            var lstAlleBerechnungsschritte= await AktivesProjekt.Berechnungsschritte.GetAllByPNR(AktiveBerechnung, Berechnungsschritt.Werte.P1);
            // Only if steps with this point number remain is the last one, in the order
            // GetAllByPNR returns them, passed to UpsertBerechnungsschrittAsync with true.
            if(lstAlleBerechnungsschritte.Any())
            {
                await this.UpsertBerechnungsschrittAsync(lstAlleBerechnungsschritte.Last(), true);
            }
            Log.TraceStop();
        }

        /// <summary>
        /// Löscht ein Projekt aus der Datenbank.
        /// </summary>
        /// <param name="Projekt"></param>
        /// <returns></returns>
        public async Task ProjektLöschenAsync(Projekt Projekt)
        {
            Log.TraceStart();
            
            // The project is closed before its file is deleted. A missing file is skipped and the
            // entry is still removed from the list.
            await Projekt.CloseAsync();

            if (File.Exists(Projekt.Pfad))
            {
                File.Delete(Projekt.Pfad);
            }
            Projekts.Remove(Projekt);

            Log.TraceStop();
        }
        /// <summary>
        /// Holt die im Projekt gewählte GeoidDatenbank
        /// </summary>
        /// <returns></returns>
        public NorbeTia.Datenbank.GeoId.GeoidDatenbank GetGeoidDatenbank()
        {
            // An empty setting, or a name missing from the loaded geoid databases, both give null.
            string name = Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle;
            if (!String.IsNullOrWhiteSpace(name))
            {
                NorbeTia.Datenbank.GeoId.GeoidDatenbank ret = null;
                if (Instanz.Einstellung.Globalparameter.GeoidDatenbanken.TryGetValue(name, out ret))
                {
                    return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// Erstellt einen neuen Berechnungsschritt und belegt die daten anhand der anfängen Parameter.
        /// </summary>
        /// <param name="OA"></param>
        /// <param name="Bemerkung"></param>
        /// <returns></returns>
        public async Task<Berechnungsschritt> GetNächsterBerechnungsschrittAsync(Typdefinitionen_BS typ, string OA, string SY, string Bemerkung, string P1)
        {
            try
            {
                Log.TraceStart();

                Berechnungsschritt b = new Berechnungsschritt();
                // Without an active calculation this throws. The catch below then shows an alert
                // and the method returns null.
                b.BERECHNUNG_ID = AktiveBerechnung.ID;
                b.Werte = new BerechnungsschrittWerte();
                b.TYP = typ;
                b.Werte.OA = OA;
                b.Werte.SY = SY;
                b.Werte.BEM = Bemerkung;

                if (String.IsNullOrEmpty(P1))
                {
                    // An empty P1 is replaced by the next free number for the given object type.
                    b.Werte.P1 = await GetNächsteFreiePunktnummerAsync(OA);
                }
                else
                {
                    // A decimal comma is turned into a point and the number is read and written
                    // with the invariant culture, so "12.5" gives "13.5" in every culture (the
                    // same form GetNächsteFreiePunktnummerAsync returns).
                    P1 = P1.Replace(",", ".");
                    // If P1 is not numeric, Werte.P1 is not assigned here.
                    if (double.TryParse(P1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double tmp))
                        b.Werte.P1 = (tmp + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                // GNSS defaults from the global parameters. GPS_AH is cast to decimal for the step
                // values.
                b.Werte.GST = Einstellung.Globalparameter.GNSS.Default_GST;
                b.Werte.GNSS_AH = (decimal)(Einstellung.Globalparameter.GNSS.GPS_AH );
             
                // The step is only built, not stored. The caller is responsible for saving it.
                b.GELOESCHT = "0";
                b.Werte.DAT = DateTime.Now;

                Log.TraceStop();
                return b;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // The full exception text is shown to the user. This needs a current MainPage.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", ex.ToString(), Konstanten.Texte.AllgemeinOK);
            }

            Log.TraceStop();
            return null;
        }
        /// <summary>
        /// Ruft die nächste freie Punktnummer nach der verwendeten Objektart oder der aktuellen Standardobjektart ab.
        /// </summary>
        /// <param name="OA"></param>
        /// <returns></returns>
        public async Task<string> GetNächsteFreiePunktnummerAsync(string OA = "")
        {
            Log.TraceStart();

            //bestehende Berechnungsschritte auslesen

            List<Berechnungsschritt> tmp = await AktivesProjekt.Berechnungsschritte.GetAll(AktiveBerechnung, OA);

            // With no steps for this object type, numbering starts at "1".
            if (tmp != null && tmp.Any())
            {
                int Inkrement = 1;
                double max = 0;

                double[] lst = tmp.Select(x => x.Werte.GetNumerischePunktnummer()).ToArray();
                // The search starts from the number of the most recently dated step, not from the
                // highest number.
                var letzte = tmp.OrderByDescending(x => x.Werte.DAT).FirstOrDefault();

                if (letzte != null)
                {
                    //als Startpunkt für die nächste Ermittlung den Punkt mit dem letzten Datum verwenden
                    max = letzte.Werte.GetNumerischePunktnummer();

                    // Steps of 1 are added until a number not in use turns up. With numbers
                    // {1,2,3,5} and the latest at 2, 3 is taken, so "4" results.
                    do
                    {
                        max += Inkrement;
                    } while (lst.Contains(max));
                }
                else
                {
                    //finde die größte Punktnummer
                    foreach (Berechnungsschritt itm in tmp)
                    {
                        // Fallback: the highest number plus one. Numbers at or below 0 leave max
                        // at 0, giving "1".
                        double i = itm.Werte.GetNumerischePunktnummer();
                        if (i > max)
                            max = i;
                    }
                    var l = max;
                    max = l + 1;
                }
                Log.Debug("Nächste PNR {0}", max.ToString().Replace(",", "."));
                // The double is formatted in the current culture and commas are turned into
                // points. So 13.5 becomes "13.5" even under German settings, which matches the
                // form GetNächsterBerechnungsschrittAsync writes.
                return max.ToString().Replace(",", ".");
            }
            else
            {
                Log.Information("kein Berechnungsschritt vorhanden, Punktnummer 1");
                return "1";
            }
        }


        public string GetStandardHst()
        {
            // "170" is used only when the local setting is null. An empty string is returned as it
            // is.
            string ret = "170";
            string hst = Instanz.Einstellung.LokaleEinstellungen.Standard_HST;
            if (hst != null) ret = hst;
            return ret;
        }

    }
}
