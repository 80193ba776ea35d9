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
    /// <summary>
    /// Central singleton that opens, creates, imports, backs up and deletes projects. It also holds
    /// the active project, its calculation and the current step. Most members assume AktivesProjekt
    /// and AktiveBerechnung are set.
    /// </summary>
    public class Projektmanager : gsBindableBase
    {
        /// <summary>
        /// DB Projekt dass für die vom Benutzer ausgeführten Aktionen verwandt wird.
        /// </summary>
        private Projekt _AktivesProjekt = null;


        public static Projektmanager Instanz = new Projektmanager();
        private Berechnungsschritt _AktuellerSchritt;
        public GrafikAnzeige GrafikAnzeige { get; } = new GrafikAnzeige();
        public ObservableCollection<Projekt> Projekts { get; set; } = new ObservableCollection<Projekt>();

        private Serilog.ILogger Log { get; }

        /// <summary>
        /// Die aktive Berechnung des <c>AktivesProjekt</c>
        /// </summary>
        public Berechnung AktiveBerechnung { get; set; } = null;
        private bool importAbgebrochen = false;

        public Projektmanager()
        {
            Log = App.Log.ForContext<Projektmanager>();
        }

        /// <summary>
        /// Lädt alle Projekte aus dem Projektverzeichnis in die Collection <c>Projekte</c>. Lädt weitere allgemein gültige Parameter wie Formeln und Datumsformate.
        /// </summary>
        /// <returns></returns>
        public async Task LadenAsync()
        {
            Log.TraceStart();

            // In the designer no settings or files are loaded, so Einstellung stays null.
            if (!Xamarin.Forms.DesignMode.IsDesignModeEnabled)
            {
                Einstellung = new Programmeinstellungen();
                await Einstellung.LadenAsync(Konstanten.Pfade.ParameterVerzeichnis);

                List<Projekt> lst = new List<Projekt>();
                // Each .db2 file in the project folder becomes a project. The list is sorted
                // newest edit first.
                foreach (string dbPfad in Directory.GetFiles(Konstanten.Pfade.Projektverzeichnis, "*.db2"))
                    lst.Add(new Projekt(dbPfad));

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
            // Backs up the raw bytes of the project file. The file should not be mid-write while
            // it is read.
            await Sicherung.Instance.AddSicherung(p.Bezeichnung, File.ReadAllBytes(p.Pfad), true);
        }
        
        /// <summary>
        /// Sichert alle Projekte die Bearbeitet wurden
        /// </summary>
        /// <returns></returns>
        public async Task ProjekteSichernAsync()
        {
            if (Sicherung.Instance.CheckUnterstützungDatensicherung())
            {
                foreach (Projekt p in Projekts)
                {
                    // Only edited projects are backed up. A failure is logged, and the loop moves
                    // on to the next project.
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

        public Projekt AktivesProjekt => _AktivesProjekt;

        /// <summary>
        /// der vom Benutzer in der Hauptseite angezeigt Berechnungsschritt
        /// </summary>
        public Berechnungsschritt AktuellerSchritt
        {
            get => _AktuellerSchritt;
            set => SetProperty(ref _AktuellerSchritt, value);
        }

        public async Task ErstenBerechnungsschrittErstellenAsync()
        {
            Log.TraceStart();
            // The next step is created with a free point number. If that number has a default
            // object type in the input aids, it is filled in. Parsing and lookup errors are
            // ignored.
            AktuellerSchritt = await Instanz.GetNächsterBerechnungsschrittAsync(Typdefinitionen_BS.BERECHNUNG, String.Empty, String.Empty, String.Empty, String.Empty);
            try
            {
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

            // The extension is appended before the path check, so a name that is only "" still
            // yields ".db2" inside the project folder.
            string pfad = GetProjektPfad(Bezeichnung + ".db2");
            var p = new Projekt(pfad);

            if (File.Exists(pfad))
            {
                // Projekt existiert schon, Abfrage ob es überschrieben werden soll

                if (await UserDialogs.Instance.ConfirmAsync("Das Projekt ist bereits vorhanden, möchten Sie es ersetzen?", "", NorbeTiaLT.Einstellungen.Konstanten.JA, NorbeTiaLT.Einstellungen.Konstanten.NEIN))
                {
                    // The old file is backed up before it is deleted. If the backup throws, the
                    // delete never runs and the existing project stays intact.
                    await ProjektSichernAsync(p);
                    File.Delete(pfad);

                    // Projects are matched by Bezeichnung, not by path. If the list holds no
                    // match, Remove is called with null, which simply returns false on an
                    // ObservableCollection.
                    var altesProjekt = Projekts.Where(x => x.Bezeichnung == p.Bezeichnung).FirstOrDefault();
                    Projekts.Remove(altesProjekt);
                    // Opening and then closing the new project creates the empty database file on
                    // disk before it is listed.
                    await p.OpenAsync();
                    await p.CloseAsync();
                    Projekts.Insert(0, p);
                    
                    // importAbgebrochen is shared state that the import overload reads right after
                    // this call. It must be set on every path, and concurrent imports would
                    // overwrite each other's value.
                    this.importAbgebrochen = false;
                }
                else
                {
                    this.importAbgebrochen = true;
                }
            }
            else
            {
                this.importAbgebrochen = false;
                await p.OpenAsync();
                await p.CloseAsync();
                Projekts.Insert(0, p);
            }

            Log.TraceStop();
            return p;
        }

        /// <summary>
        /// Reports whether the last call to ErstelleNeuesProjektAsync ended with the user declining
        /// to replace an existing project.
        /// </summary>
        public bool ImportAbgebrochen()
        {
            return this.importAbgebrochen;
        }

        /// <summary>
        /// Bildet den Pfad einer Projektdatei im Projektverzeichnis; der Dateiname darf nicht aus dem Projektverzeichnis herausführen.
        /// </summary>
        private static string GetProjektPfad(string Dateiname)
        {
            string verzeichnis = Konstanten.Pfade.Projektverzeichnis;
            string pfad = Path.Combine(verzeichnis, Dateiname);
            // Path.Combine returns the second argument unchanged when it is rooted, and ".."
            // segments can climb out of the directory. Comparing the fully resolved parent folder
            // with the project folder rejects both cases. An empty directory setting is treated as
            // the current directory, so both sides resolve the same way.
            string basis = Path.GetFullPath(String.IsNullOrEmpty(verzeichnis) ? "." : verzeichnis).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Only the parent directory is compared. A name containing a separator, such as
            // "a/b.db2", resolves to a subfolder and is rejected.
            string ziel = Path.GetDirectoryName(Path.GetFullPath(pfad));
            // The comparison is ordinal, so the check is case-sensitive. A name that differs from
            // the directory only in letter case is rejected even on file systems that ignore case.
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
                // throws. All errors here are logged and swallowed.
                _AktivesProjekt = prj;
                await prj.OpenAsync();

                //nur die globalen ObjektArten berücksichtigen
                ExtensionEingabehilfenObjektart.LoadObjektArten(Einstellung.Globalparameter.Eingabehilfen);

                //aktuelle Berechnung ermitteln
                List<Berechnung> lstB = await Instanz.AktivesProjekt.Berechnungen.GetAllAsync();
                // The first calculation of type BERECHNUNG is used. If none exists, a new one is
                // created along with a first step.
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
                    await Instanz.AktivesProjekt.Berechnungen.InsertAsync(b);
                    Instanz.AktiveBerechnung = b;

                    await ErstenBerechnungsschrittErstellenAsync();
                }

                // The current step is kept when one already exists. This includes a step left over
                // from a previously active project.
                if (Instanz.AktuellerSchritt == null)
                    Instanz.AktuellerSchritt = (await Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Instanz.AktiveBerechnung)).LastOrDefault();

                //leeres Projekt oder keine Berechnung
                if (Instanz.AktuellerSchritt == null)
                {
                    //erstelle den ersten Berechnungsschritt
                    await ErstenBerechnungsschrittErstellenAsync();
                }
                
                // The display is cleared and rebuilt from the newly active project.
                GrafikAnzeige.GrafikObjekte.Clear();

                await GrafikAnzeige.GrafikAufbauenAsync();
            }
            catch(Exception ex)
            {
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
            Log.Information("Lösche ALLE Berechnungsschritte des Punktes {0}",Berechnungsschritt.Werte.P1);

            await AktivesProjekt.Berechnungsschritte.DeleteAsync(Berechnungsschritt);
            List<Punkt> lstNeuPunkte = await AktivesProjekt.Punkte.GetAllAsync(Berechnungsschritt.Werte.P1);

            foreach (Punkt p in lstNeuPunkte)
            {
                //NEU-Lage Löschen
                foreach (Lage l in p.Lagen)
                {
                    // Only the NEU (ALT == 0) positions and heights of the point are deleted.
                    // Imported ALT values stay.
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

                // The point is kept if it still has an old position, and its graphic is refreshed.
                // Otherwise it is removed from the display and the database.
                p.Lagen = p.Lagen.Where(x => x.ALT == 1).ToList();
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
            // The remaining steps with the same number are saved again, so their averaged NEU
            // values are rebuilt without the deleted step.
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
            
            // The project is closed before its file is deleted, so no open connection holds the
            // database.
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
                b.BERECHNUNG_ID = AktiveBerechnung.ID;
                b.Werte = new BerechnungsschrittWerte();
                b.TYP = typ;
                b.Werte.OA = OA;
                b.Werte.SY = SY;
                b.Werte.BEM = Bemerkung;

                if (String.IsNullOrEmpty(P1))
                {
                    b.Werte.P1 = await GetNächsteFreiePunktnummerAsync(OA);
                }
                else
                {
                    // A decimal comma is turned into a point and the number is read and written
                    // with the invariant culture, so "12.5" gives "13.5" in every culture (the
                    // same form GetNächsteFreiePunktnummerAsync returns).
                    P1 = P1.Replace(",", ".");
                    // A non-numeric P1 leaves the new step's P1 unset.
                    if (double.TryParse(P1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double tmp))
                        b.Werte.P1 = (tmp + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                b.Werte.GST = Einstellung.Globalparameter.GNSS.Default_GST;
                b.Werte.GNSS_AH = (decimal)(Einstellung.Globalparameter.GNSS.GPS_AH );
             
                b.GELOESCHT = "0";
                b.Werte.DAT = DateTime.Now;

                Log.TraceStop();
                return b;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // On failure the error is shown and the method returns null. Callers that
                // dereference the result, such as ErstenBerechnungsschrittErstellenAsync, will
                // then throw.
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

            // With no existing steps for this object type, numbering starts at "1".
            if (tmp != null && tmp.Any())
            {
                int Inkrement = 1;
                double max = 0;

                double[] lst = tmp.Select(x => x.Werte.GetNumerischePunktnummer()).ToArray();
                // The search starts from the most recently dated step, not from the largest
                // number, and counts up by 1 until the number is free. For example, with numbers
                // {5, 6, 9}, if 5 is the latest, 5 goes to 6, which is taken, then 7, which is
                // free.
                var letzte = tmp.OrderByDescending(x => x.Werte.DAT).FirstOrDefault();

                // letzte is non-null whenever tmp is non-empty, so the maximum-based branch is not
                // reached.
                if (letzte != null)
                {
                    //als Startpunkt für die nächste Ermittlung den Punkt mit dem letzten Datum verwenden
                    max = letzte.Werte.GetNumerischePunktnummer();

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
                        double i = itm.Werte.GetNumerischePunktnummer();
                        if (i > max)
                            max = i;
                    }
                    var l = max;
                    max = l + 1;
                }
                Log.Debug("Nächste PNR {0}", max.ToString().Replace(",", "."));
                // Numbers are formatted in the current culture, then a decimal comma is replaced
                // by a point.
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
            // Used when no local default height system is set. Only null falls back; an empty
            // string is kept.
            string ret = "170";
            string hst = Instanz.Einstellung.LokaleEinstellungen.Standard_HST;
            if (hst != null) ret = hst;
            return ret;
        }

        /// <summary>
        /// Aktualisiert einen Berechnungsschritt und erstellt die entsprechenden dazugehörigen Punkte, Lagen, Hoehen.
        /// </summary>
        /// <param name="Schritt"></param>
        public async Task UpsertBerechnungsschrittAsync(Berechnungsschritt Schritt, bool MitMittelung = true)
        {
            Log.TraceStart();

            Schritt.GELOESCHT = "0";
            Schritt.BERECHNUNG_ID = AktiveBerechnung.ID;
            await AktivesProjekt.Berechnungsschritte.UpsertAsync(Schritt);

            //1) hole alle Berechnungsschritte mit der aktuellen PNR
            // Mittelung

            var a = await AktivesProjekt.Berechnungsschritte.GetAllByPNR(AktiveBerechnung,Schritt.Werte.P1);
            List<Berechnungsschritt> lstSchritte = a;
            lstSchritte=lstSchritte.Where(x => x.Punktcode == ePunktcode.PUNKT_NEU || x.Punktcode == ePunktcode.MITTELUNG).ToList();

            // The single & evaluates both sides. Averaging only happens when more than one new or
            // averaged step shares this point number and averaging is requested.
            if (lstSchritte.Count>1&MitMittelung)
            {
                // The old point is looked up by the first step's P1. All steps share that number
                // because GetAllByPNR filtered on it.
                Punkt altPunkt = await Instanz.AktivesProjekt.Punkte.GetAsync(lstSchritte[0].Werte.P1);
                Hoehe altHoehe = null;
                Lage altLage = null;
                if (altPunkt != null)
                {
                    // hole den NEU-Zustand des Punktes
                    altLage = (await Instanz.AktivesProjekt.Lagen.Get(altPunkt)).Where(x => x.ALT == 1).FirstOrDefault();
                    altHoehe = (await Instanz.AktivesProjekt.Hoehen.GetAsync(altPunkt)).Where(x => x.ALT == 1).FirstOrDefault();
                }
               
                FormularPunkteMitteln frm = new FormularPunkteMitteln(lstSchritte, altLage, altHoehe);
                frm.Disappearing += (sender2, e2) =>
                {
                    if (frm.Speichern)
                    {
                        // The save runs after the form disappears, without being awaited, so this
                        // method returns and redraws before the averaged values are written.
                        Konstanten.JoinableTaskFactory.RunAsync(async () =>
                        {
                            List<Berechnungsschritt> tmp = new List<Berechnungsschritt>();
                            foreach (var itm in frm._Mittelung.lstItems)
                            {
                                if (itm.Mitteln)
                                {
                                    // Steps selected for averaging get PCODE 0; the rest get 2.
                                    // This appears to map to PUNKT_NEU and MITTELUNG, since those
                                    // are the two codes the result is filtered on.
                                    itm.Schritt.Werte.PCODE = 0;
                                }
                                else
                                {
                                    itm.Schritt.Werte.PCODE = 2;
                                }
                                tmp.Add(itm.Schritt);
                            }
                            await Instanz.AktivesProjekt.Berechnungsschritte.UpsertAllAsync(tmp);

                            lstSchritte = tmp.Where(x => x.Punktcode == ePunktcode.PUNKT_NEU || x.Punktcode == ePunktcode.MITTELUNG).ToList(); ;

                            await UpsertBerechnungsschritt2Async(Schritt, lstSchritte);
                            
                           Log.Information("gemittelt und gespeichert");


                        });
                    }
                };
                await Xamarin.Forms.Shell.Current.Navigation.PushAsync(frm, false);
            }
            else
            {
                await UpsertBerechnungsschritt2Async(Schritt, lstSchritte);
                Log.Information("Schritt gespeichert");
                Log.TraceStop();
            }
            // In the averaging path this redraw runs before the user has saved the form.
            await GrafikAnzeige.GrafikAufbauenAsync(Schritt);
        }


        private async Task UpsertBerechnungsschritt2Async(Berechnungsschritt Schritt, List<Berechnungsschritt> lstSchritte)
        {
            Log.TraceStart();
            // Only PUNKT_NEU steps feed the averages. With none present, no point, position or
            // height is written.
            lstSchritte = lstSchritte.Where(x => x.Punktcode == ePunktcode.PUNKT_NEU).ToList();
            if (lstSchritte.Any())
            {
                Punkt Punkt = await AktivesProjekt.Punkte.GetAsync(Schritt.Werte.P1);

                // The step carries an earlier point number, meaning it was renumbered. The old
                // point is renamed. If the new number is already used by another point, the next
                // free number is taken instead.
                if (Schritt.Werte.HatAltenP1Zustand(out string P1Alt,out string OAold))
                {
                    var neueP1 = Schritt.Werte.P1;
                    if (Punkt != null)
                    {
                        neueP1 = await GetNächsteFreiePunktnummerAsync();
                    }
                    Punkt = await AktivesProjekt.Punkte.GetAsync(P1Alt);
                    // The old display object must be removed explicitly, because renaming the
                    // database point leaves the graphic under the old number.
                    GrafikAnzeige.DeletePoint(Punkt);//wichtig die alte PNR wird gelöscht aber der Punkt ist in der Anzeige nicht gelöscht

                    Punkt.OA = Schritt.Werte.OA;
                    Punkt.PNR = neueP1;
                    Punkt.SY = Schritt.Werte.SY;
                    Schritt.Werte.ClearAltenP1Zustand();

                }
                else if (Punkt == null)
                {
                    // alter Punkt ist nicht vorhanden, eine neue Punktnummer ist vergeben worden
                    Punkt = new Punkt();
                    Punkt.OA = Schritt.Werte.OA;
                    Punkt.PNR = Schritt.Werte.P1;
                    Punkt.SY = Schritt.Werte.SY;
                }
                else
                {
                    Punkt.SY = Schritt.Werte.SY;
                }
                // Upsert must run before the position and height rows, because a new point only
                // gets its ID here.
                await AktivesProjekt.Punkte.UpsertAsync(Punkt);

                // The NEU position is the ALT == 0 row in the default position system.
                Lage NeuLage =( await AktivesProjekt.Lagen.Get(Punkt)).Where(l => l.ALT == 0 && l.LST == Einstellung.LokaleEinstellungen.Standard_LST).FirstOrDefault();
                if (NeuLage == null)
                {
                    NeuLage = new Lage();
                    NeuLage.ALT = 0;
                    NeuLage.PunktId = Punkt.ID;
                    NeuLage.LST = Einstellung.LokaleEinstellungen.Standard_LST;
                    // GST takes the worst (largest) value of the steps. Missing values count as 0.
                    NeuLage.GST = lstSchritte.Max(x => x.Werte.GST.GetValueOrDefault()).ToString();
                    // Plain mean, with missing coordinates counting as 0. For example, X values
                    // 10, 12 and a missing one average to 22/3 ≈ 7.33. The count is never 0
                    // because the list is non-empty.
                    NeuLage.X = lstSchritte.Sum(s => s.Werte.X.GetValueOrDefault()) / lstSchritte.Count;
                    NeuLage.Y = lstSchritte.Sum(s => s.Werte.Y.GetValueOrDefault()) / lstSchritte.Count;

                    await AktivesProjekt.Lagen.InsertAsync(NeuLage);
                }
                else
                {
                    NeuLage.LST = Einstellung.LokaleEinstellungen.Standard_LST;
                    NeuLage.GST = lstSchritte.Max(x => x.Werte.GST.GetValueOrDefault()).ToString();
                    NeuLage.X = lstSchritte.Sum(s => s.Werte.X.GetValueOrDefault()) / lstSchritte.Count;
                    NeuLage.Y = lstSchritte.Sum(s => s.Werte.Y.GetValueOrDefault()) / lstSchritte.Count;

                    await AktivesProjekt.Lagen.UpdateAsync(NeuLage);
                }

                string hst = GetStandardHst();
                Hoehe NeuHoehe = (await AktivesProjekt.Hoehen.GetAsync(Punkt)).Where(h => h.ALT == 0 && h.HST == hst).FirstOrDefault();
                if (NeuHoehe == null)
                {
                    NeuHoehe = new Hoehe();
                    NeuHoehe.ALT = 0;
                    NeuHoehe.HST = hst;
                    NeuHoehe.PunktId = Punkt.ID;
              
                    // Missing heights count as 0 in the mean, just like the coordinates.
                    NeuHoehe.Z = lstSchritte.Sum(s => s.Werte.Z.GetValueOrDefault()) / lstSchritte.Count;
                    await AktivesProjekt.Hoehen.InsertAsync(NeuHoehe);
                }
                else
                {
                    NeuHoehe.Z = lstSchritte.Sum(s => s.Werte.Z.GetValueOrDefault()) / lstSchritte.Count;
                    await AktivesProjekt.Hoehen.UpdateAsync(NeuHoehe);
                }
            }
            else
            {
                Log.Debug("Es kann kein Punkt erstellt werden, da alle Berechnungsschritte nicht vom TYP Neupunkt sind");
            }
            Log.TraceStop();
        }

        public async Task<bool> ImportAsciiAsync(string Projektname, byte[] b)
        {
            Log.TraceStart();

            PELNOMEX.ImEx.Norbetia2.Project ImportProjekt = null;
            // The import name always gets the .db2 extension, whatever extension the source file
            // had.
            Projektname = Path.GetFileNameWithoutExtension(Projektname) + ".db2";

            // GEOgraf PKT format is tried first, and NorbeTia 1 format is the fallback. If
            // neither validates, the method returns false.
            NorbeTia.Datenbank.Datenaustausch.IFileImport Importer = new NorbeTia.Datenbank.Datenaustausch.GEOgraf.PKTImport(Projektname, b);
            if (await Importer.IstGültigeImportDateiAsync())
            {
                Log.Information("verwende GEOgrafPKTImport");
                ImportProjekt = await Importer.ImportAsync();
            }
            else
            {
                //NorbeTia 1
                Importer = new NorbeTia.Datenbank.Datenaustausch.NorbeTia1.PktNorbetia1Import(Projektname, b);
                if (await Importer.IstGültigeImportDateiAsync())
                {
                    Log.Information("verwende NorbeTia1 Import");
                    ImportProjekt = await Importer.ImportAsync();
                }
            }

            if (ImportProjekt != null)
            {
                await ErstelleNeuesProjektAsync(ImportProjekt,null);
                AudioManager.Beep();
                return true;
            }

            Log.TraceStop();
            return false;
        }

        public async Task<Projekt> ImportDb2Async(string Projektname, byte[] b)
        {
            Log.TraceStart();

            // The extension check is case-insensitive. An existing file is not overwritten; the
            // next free file name is used.
            if (!(Projektname.ToLower().EndsWith(".db2"))) Projektname += ".db2";

            string Pfad = IXRITRA.Funktionen.Dateisystem.GetNächstenFreienDateiNamen(GetProjektPfad(Projektname));
            File.WriteAllBytes(Pfad, b);

            var p = new Projekt(Pfad);
            await p.OpenAsync();
            await p.CloseAsync();
            Projekts.Insert(0, p);


            Log.TraceStop();

            AudioManager.Beep();
            return p;
        }

        public async Task<bool> ImportCsvAsync(string Projektname, byte[] b)
        {
            Log.TraceStart();

            PELNOMEX.ImEx.Norbetia2.Project ImportProjekt = null;
            Projektname = Path.GetFileNameWithoutExtension(Projektname) + ".db2";

            NorbeTia.Datenbank.Datenaustausch.IFileImport Importer = new NorbeTia.Datenbank.Datenaustausch.CSV.CSVImport(Projektname, b);
            if (await Importer.IstGültigeImportDateiAsync())
            {
                Log.Information("verwende CSVImporterAsync");
                ImportProjekt = await Importer.ImportAsync();
            }
            if (ImportProjekt != null)
            {
                await ErstelleNeuesProjektAsync(ImportProjekt,null);
                AudioManager.Beep();
                return true;
            }

            Log.TraceStop();
            return false;
        }

        /// <summary>
        /// Erstelle ein neues Projekt mit den PELNOMEX.ImEx.Norbetia2 Daten
        /// </summary>
        /// <param name="Import"></param>
        public async Task<Projekt> ErstelleNeuesProjektAsync(PELNOMEX.ImEx.Norbetia2.Project Import, frmProgress frmP)
        {

            //1) Projektbezeichnung emit der Auftragsnummer

            string Auftragsnummer = Import.GetProjektBezeichnung();
            if (String.IsNullOrWhiteSpace(Auftragsnummer))
                Auftragsnummer = await Xamarin.Forms.Application.Current.MainPage.DisplayPromptAsync("", "Auftragsnummer", NorbeTiaLT.Einstellungen.Konstanten.OK, NorbeTiaLT.Einstellungen.Konstanten.ABBRUCH);
            if(String.IsNullOrWhiteSpace(Auftragsnummer))
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Auftrag kann ohne Auftragsnummer nicht importiert werden", NorbeTiaLT.Einstellungen.Konstanten.OK);
                return null;
            }
            //2) Standard Lage-, Höhensystem ermitteln
            string LST = Import.ProjectSettings.ProjectSetting.Where(s => s.Name == "LST").Select(x => x.Value).FirstOrDefault();
            if (LST == null)
                LST = Einstellung.LokaleEinstellungen.Standard_LST;

            string HST = Import.ProjectSettings.ProjectSetting.Where(s => s.Name == "HST").Select(x => x.Value).FirstOrDefault();
            if (HST == null)
                HST = Einstellung.LokaleEinstellungen.Standard_HST;

            //3) Neue DB-Datei erzeugen, Projektname == Auftragsnummer
            Projekt dbProjekt = await ErstelleNeuesProjektAsync(Auftragsnummer);

            // The user declined to overwrite the existing project, so nothing is imported. The
            // method returns null, and the existing file was neither backed up nor touched.
            if (this.importAbgebrochen == false)
            {

            
                //Symbol-Codes anpassen
                if (Import.ImportParameterSyCode != null)
                {
                    frmP?.Show("aktualisiere Symbol-Codes");
                    await Instanz.Einstellung.SymbolCodeLadenAsync(Import.ImportParameterSyCode);
                }

            //svg Grafiken anpassen
            if (Import.ImportParameterSvgSymbole != null && Import.ImportParameterSvgSymbole.Any())
            {
                frmP?.Show("aktualisiere Symbol-Code Grafiken");
                await Instanz.Einstellung.SymbolCodeSvgGrafikenLadenAsync(Import.ImportParameterSvgSymbole);
        }

            
            if (frmP != null)
                frmP.Show("öffne Projekt");
            await dbProjekt.OpenAsync();


                //4) Objekte einfügen
                Dictionary<int, PELNOMEX.ImEx.Norbetia2.Vertex> dictVertices = Import.Objects.Vertices.ToDictionary(x => x.Id);
                Dictionary<int, PELNOMEX.ImEx.Norbetia2.PointLabel> dictPointLabels = Import.Objects.PointLabels.ToDictionary(x => x.Id);
                Dictionary<int, PELNOMEX.ImEx.Norbetia2.Segment> dictSegements = Import.Objects.Segments.ToDictionary(x => x.Id);

                int MaxProgress = (Import.Objects.Points.Count + Import.Objects.Texts.Count + Import.Objects.LineStrings.Count);
                int Step = 0;
                bool ProgressBeenden = false;
                if (frmP == null)
                {
                    // der Import wird nicht asynchron gestsartet
                    ProgressBeenden = true;
                    frmP = new frmProgress();
                }

                Action PerformStep = () =>
                {
                    Step++;
                    // Integer percentage. For example, 3 of 8 objects gives 300/8 = 37. If the
                    // import has no points, texts or lines, this lambda is never invoked, so the
                    // division by zero cannot occur.
                    int i = (100 * Step / MaxProgress);

                    frmP.PerformStep(i);
                };

                // All points, heights, texts and lines go into one transaction. A failure anywhere
                // rolls back every insert, but the database file created above remains as an empty
                // project.
                await dbProjekt.DbConnection.RunInTransactionAsync(cn =>
                {

                    //3) a) RAWDAT einfügen
                    if (Import.RAWDATA != null)
                    {
                        // BerechnungsschrittID -1 marks the raw import blob as not tied to any
                        // calculation step.
                        cn.Insert(new Blob() { Data = Import.RAWDATA, Datum = DateTime.Now, TYP = Blob.eType.ImportRAW_Data, BerechnungsschrittID = -1 });
                    }

                    //4) punkte der Qulldatendatei

                    frmP.Show("Importiere Punkte");
                    foreach (PELNOMEX.ImEx.Norbetia2.Point i in Import.Objects.Points)
                    {
                        PerformStep();

                        // Only vertices flagged as stored points become Punkte. Other points in
                        // the file are counted for progress but skipped.
                        if (i.GetAttributeValue("Punktspeicher")!="1")
                        {
                            // Datenpunkt überspringen
                            continue;
                        }

                        //Punkt
                        Punkt p = new Punkt();
                        p.SY = i.GetAttributeValue("SY");
                        PELNOMEX.ImEx.Norbetia2.PointLabel pnr = dictPointLabels.Get(i.PointLabelId);
                        // If the label is missing, both parts are null and the concatenation
                        // yields an empty string, not null. The point is still inserted.
                        p.PNR = pnr?.Region+ pnr?.Name;
                        // Insert fills p.ID, which the position and height rows below need as
                        // their foreign key. The point must be inserted first.
                        cn.Insert(p);

                        //Lage
                        Lage l = new Lage();
                        // Unlike the text and line branches, the vertex is not null-checked here.
                        // A point whose VertexId is absent would throw and roll back the whole
                        // transaction.
                        PELNOMEX.ImEx.Norbetia2.Vertex v = dictVertices.Get(i.VertexId);
                        l.ALT = 1;
                        // Geodetic convention: Y is east and X is north.
                        l.Y = (decimal)v.East;
                        l.X = (decimal)v.North;
                        l.GST = i.GetAttributeValue("GST");
                        l.KST = i.GetAttributeValue("KST");
                        l.DES = i.GetAttributeValue("DES");
                        l.LST = LST;
                        l.PunktId = p.ID;
                        cn.Insert(l);

                        //Höhe
                        if (!double.IsNaN(v.Elevation))
                        {
                            Hoehe h = new Hoehe();
                            h.ALT = 1;
                            h.Z = (decimal)v.Elevation;
                            h.HST = HST;
                            h.PunktId = p.ID;
                            cn.Insert(h);
                        }
                    }
                    //5) texte der Qulldatendatei

                    frmP.Show("Importiere TEXTE");
                    foreach (PELNOMEX.ImEx.Norbetia2.Text i in Import.Objects.Texts)
                    {
                        PerformStep();

                        //TEXT-OBJEKT
                        NorbeTia.Datenbank.Projekt.GrafikObjekt go = new NorbeTia.Datenbank.Projekt.GrafikObjekt();
                        go.GEOMETRIE = (int)GrafikObjekt.eGEOMETRIE.TEXT;
                        go.HERKUNFT = (int)GrafikObjekt.eHerkunft.AUS_IMPORT_DATENDEI;
                        // The GrafikObjekt is inserted first so that go.ID exists for the
                        // coordinate and attribute rows that reference it.
                        cn.Insert(go);

                        // TEXT-PELNOMEX.ImEx.Norbetia2.Vertex
                        PELNOMEX.ImEx.Norbetia2.Vertex v = dictVertices.Get(i.VertexId);
                        if (v != null)
                        {
                            Grafikkoordinate gk = VertexZuKoordinaten(go.ID, v);
                            if (gk != null) cn.Insert(gk);
                        }

                        //TEXT-Attribute
                        List<NorbeTia.Datenbank.Projekt.GrafikEigenschaft> lstEigenschaften = new List<NorbeTia.Datenbank.Projekt.GrafikEigenschaft>();
                        foreach (PELNOMEX.ImEx.Norbetia2.Attribute at in i.Attributes)
                        {
                            lstEigenschaften.Add(new GrafikEigenschaft() { Name = at.Name, Wert = at.Value, OBJEKT_ID = go.ID });
                        }

                        //Grafik-Attribute
                        if (i.DisplayInformation != null)
                        {
                            foreach (PELNOMEX.ImEx.Norbetia2.Style s in i.DisplayInformation.Representation.Styles)
                            {
                                foreach (PELNOMEX.ImEx.Norbetia2.Section se in s.Sections)
                                {
                                    foreach (PELNOMEX.ImEx.Norbetia2.KeyValuePair kv in se.KeyValuePairs)
                                    {
                                        // Only these two display keys are carried over, under
                                        // German property names. All other style keys are dropped.
                                        switch (kv.Key.ToLower())
                                        {
                                            case "referencelinepathway":
                                                lstEigenschaften.Add(new GrafikEigenschaft() { Name = "Bezugslinie", Wert = kv.Value, OBJEKT_ID = go.ID });
                                                break;

                                            case "relativeangle":
                                                lstEigenschaften.Add(new GrafikEigenschaft() { Name = "Drehwinkel", Wert = kv.Value, OBJEKT_ID = go.ID });
                                                break;

                                            default:
                                                break;
                                        }
                                    }
                                }
                            }

                        }
                        if (lstEigenschaften.Any())
                            cn.InsertAll(lstEigenschaften);
                    }

                    //6) Linien der Qulldatendatei
                    frmP.Show("Importiere Linien");
                    foreach (PELNOMEX.ImEx.Norbetia2.LineString i in Import.Objects.LineStrings)
                    {
                        PerformStep();

                        //LINIE-OBJEKT
                        NorbeTia.Datenbank.Projekt.GrafikObjekt go = new NorbeTia.Datenbank.Projekt.GrafikObjekt();
                        go.GEOMETRIE = (int)GrafikObjekt.eGEOMETRIE.LINIE;
                        go.HERKUNFT = (int)GrafikObjekt.eHerkunft.AUS_IMPORT_DATENDEI;
                        cn.Insert(go);

                        //LINIE-Attribute
                        List<NorbeTia.Datenbank.Projekt.GrafikEigenschaft> lstEigenschaften = new List<NorbeTia.Datenbank.Projekt.GrafikEigenschaft>();
                        foreach (PELNOMEX.ImEx.Norbetia2.Attribute at in i.Attributes)
                        {
                            lstEigenschaften.Add(new GrafikEigenschaft() { Name = at.Name, Wert = at.Value, OBJEKT_ID = go.ID });
                        }
                        //Linien-Segmente
                        foreach (PELNOMEX.ImEx.Norbetia2.SegmentId s in i.SegmentList)
                        {
                            PELNOMEX.ImEx.Norbetia2.Segment seg = dictSegements.Get(s.ID);
                            if (seg != null)
                            {
                                // A reversed segment is stored end-to-start so the polyline keeps
                                // its travel direction. Each segment writes both endpoints, so
                                // shared vertices appear twice in a row.
                                if (s.Reversed)
                                {
                                    PELNOMEX.ImEx.Norbetia2.Vertex v = dictVertices.Get(seg.EndVertexId);
                                    Grafikkoordinate gk = VertexZuKoordinaten(go.ID, v);
                                    if (gk != null) cn.Insert(gk);

                                    v = dictVertices.Get(seg.StartVertexId);
                                    gk = VertexZuKoordinaten(go.ID, v);
                                    if (gk != null) cn.Insert(gk);
                                }
                                else
                                {
                                    PELNOMEX.ImEx.Norbetia2.Vertex v = dictVertices.Get(seg.StartVertexId);
                                    Grafikkoordinate gk = VertexZuKoordinaten(go.ID, v);
                                    if (gk != null) cn.Insert(gk);

                                    v = dictVertices.Get(seg.EndVertexId);
                                    gk = VertexZuKoordinaten(go.ID, v);
                                    if (gk != null) cn.Insert(gk);
                                }
                            }

                        }
                        if (lstEigenschaften.Any())
                            cn.InsertAll(lstEigenschaften);
                    }
                });
                // The progress form is closed only if it was created here; a caller-supplied form
                // stays open. An exception in the transaction skips this close.
                if (ProgressBeenden)
                    frmP.Close();

            }
            else
            {
                dbProjekt=null;
            }
            return dbProjekt;
        }
        private Grafikkoordinate VertexZuKoordinaten(int OBJEKT_ID, PELNOMEX.ImEx.Norbetia2.Vertex Vertex, int flags, decimal bulge)
        {
            Grafikkoordinate gk = new Grafikkoordinate();
            gk.BULGE = bulge;
            gk.FLAGS = flags;
            gk.OBJEKT_ID = OBJEKT_ID;
            gk.X = (decimal)Vertex.North;
            gk.Y = (decimal)Vertex.East;

            return gk;
        }
        private Grafikkoordinate VertexZuKoordinaten(int OBJEKT_ID, PELNOMEX.ImEx.Norbetia2.Vertex Vertex)
        {
            // Plain vertices use the standard flag and a bulge of 0, which means a straight
            // segment.
            return VertexZuKoordinaten(OBJEKT_ID, Vertex, (int)Grafikkoordinate.eFLAG.Standard, (decimal)0);
        }

        public async Task<bool> ImportG8pxAsync(GTG_Fremdprogramm_Command gfc, byte[] b)
        {
            Log.TraceStart();

            // Prüfen ob es eine ZIP-Datei ist
            if (Dateiformat.IstZIP(ref b))
            {
                using (var ms = new MemoryStream(b))
                {
                    using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Read))
                    {
                        // g8a-Sucheb falls mehr als 1 dann Dialog bringen
                        Log.Information("Suche Abschnitt-Dateien");
                        ZipArchiveEntry[] lstAbschnitte = zip.Entries.Where(x => x.Name.ToLower().EndsWith(".g8a")).ToArray();
                        ZipArchiveEntry g8aEntry = null;

                        if (lstAbschnitte.Any())
                        {
                            if (lstAbschnitte.Count() == 1)
                            {
                                Log.Debug("Ein Abschnitt gefunden {0}", lstAbschnitte[0].Name);
                                g8aEntry = lstAbschnitte[0];
                            }
                            else
                            {
                                Log.Information("Abschnitte wählen");
                                // The list label is the file name without extension, with
                                // everything up to and including the first "_" cut off. The index
                                // used comes from the full Name, but it is applied to the name
                                // without extension; since the extension is at the end, positions
                                // before it match. A name without "_" gives IndexOf -1, so nothing
                                // is removed.
                                var lstWahl = lstAbschnitte.Select(x => Path.GetFileNameWithoutExtension(x.Name).Remove(0, x.Name.IndexOf("_") + 1)).ToList();
                                // The destructive button offers to create an empty project instead
                                // of importing a section. A null result means the sheet was
                                // cancelled.
                                var abschnitt = await Xamarin.Forms.Shell.Current.DisplayActionSheet("Abschnitt wählen", "Abbruch", Konstanten.Texte.ProjektauswahlLeeresProjektAnlegen, lstWahl.ToArray());
                                if (!(abschnitt == null))
                                {
                                    if (abschnitt == Konstanten.Texte.ProjektauswahlLeeresProjektAnlegen)
                                    {
                                        Log.Debug("Abschnitt gewählt {0}", abschnitt);
                                        g8aEntry = null;
                                    }
                                    else
                                    {
                                        Log.Debug("Abschnitt gewählt {0}", abschnitt);
                                        // Labels map back to entries by list position. If two
                                        // sections produce the same label, IndexOf always picks
                                        // the first one.
                                        g8aEntry = lstAbschnitte[lstWahl.IndexOf(abschnitt)];
                                    }

                                }
                                else
                                {
                                    // Abbruch
                                    Log.Information("Abbruch");
                                    return false;
                                }
                            }
                        }

                        // Abschnitt g8a
                        if (g8aEntry != null)
                        {
                            Log.Verbose("dekomprimiere g8a");
                            using (var reader = g8aEntry.Open())
                            {
                                b = await reader.ToArrayAsync();
                            }
                        }
                        else
                        {
                            // A null result means no section was chosen, or the archive held no
                            // .g8a file. Both cases create an empty project named after the order
                            // number.
                            b = null;
                        }

                    }

                    // resultierende Datei aus der    g8a-Datei prüfen
                    if (b == null)
                    {
                        //leeres Projekt erstellen
                        Log.Information("Erzeuge neues und leeres Projekt {0}", gfc.Auftrag.Auftragsnummer);
                        await ErstelleNeuesProjektAsync(gfc.Auftrag.Auftragsnummer);
                        return true;
                    }

                    PELNOMEX.ImEx.Norbetia2.Project ImportProjekt = null;
                    NorbeTia.Datenbank.Datenaustausch.IFileImport Importer = new NorbeTia.Datenbank.Datenaustausch.G8A.GEO8ProjektPunktimport(gfc.Auftrag.Auftragsnummer, b);
                    if (await Importer.IstGültigeImportDateiAsync())
                    {
                        Log.Information("verwende GEO8ProjektPunktimport");
                        ImportProjekt = await Importer.ImportAsync();
                    }

                    if (ImportProjekt != null)
                    {
                        var projekt = await ErstelleNeuesProjektAsync(ImportProjekt,null);
                        if(projekt!=null)
                        {
                        // The command is stored only when the project was actually created, not
                        // when the user declined to overwrite. True is returned in both cases.
                        await projekt.Parameter.SetParameterAsync("GTG_Fremdprogramm_Command",gfc.AsJson());
                        }

                        AudioManager.Beep();
                        return true;
                    }
                }
            }
            else
            {
                Log.Verbose("keine ZIP-Datei");
            }

            Log.TraceStop();
            return false;
        }


        /// <summary>
        /// Startet eine neue GNSS Messung
        /// </summary>
        /// <returns></returns>
        public async Task<MessungStartenErgebnis> MessungStartenAsync(Berechnungsschritt Berechnungsschritt)
        {
            Log.TraceStart();

            if (Berechnungsschritt.Werte.GNSS_ANZEP.HasValue)
            {
                // GNSS_ANZEP having a value means this step already holds a measurement. The user
                // must confirm overwriting it, or the point popup is shown again and the call
                // returns Abbruch.
                bool erg = await Funktionen.DisplayAlertAsync(Konstanten.Texte.KarteMessungÜberschreiben, NorbeTiaLT.Einstellungen.Konstanten.JA, NorbeTiaLT.Einstellungen.Konstanten.NEIN);
                if (!erg)
                {
                    //abbrechen
                    ControlPopupNeuPunktFang.Current.Show();
                    return MessungStartenErgebnis.Abbruch;
                }

            }
            Messergebnis Messergebnis = await Funktionen.GNSSMessungStartenAsync(FormularKarte.Current);

            if (Messergebnis != null)
            {
                //habe ich ein Ergebnis
                if(!Messergebnis.IstAbgebrochen)
                {
                    //wurde die Messung abgebrochen
                    if(Messergebnis.IstGültig)
                    {
                        //ist das Messergebnis gültig (Toleranz, Antennenhöhe ok ...)
                        if(Berechnungsschritt.Werte.GNSS_ANZEP.HasValue)
                        {
                            //wenn ein AnkerPunkt vorhanden ist,dann eine NEU Punkt erzeugen
                            Berechnungsschritt tmp = await Instanz.GetNächsterBerechnungsschrittAsync(Typdefinitionen_BS.BERECHNUNG, Berechnungsschritt.Werte.OA, Berechnungsschritt.Werte.SY, Berechnungsschritt.Werte.BEM, Berechnungsschritt.Werte.P1);
                            // GetNächsterBerechnungsschrittAsync adds 1 to a numeric P1. The
                            // number is reset here so the new measurement keeps the same point
                            // number.
                            tmp.Werte.P1 = Berechnungsschritt.Werte.P1;//ist hier gleich
                            Berechnungsschritt = tmp;
                        }

                        //hier wird das Zeichnen unterbrochen solange die SY-Abfrage aus geführt wird

                        await Task.Delay(500);

                        //für den Abbruchfall das LiteDatenbankobject clonen
                        var cloneBerechnungsschritt = Berechnungsschritt._RAW_Werte;

                        Berechnungsschritt=await Funktionen.SySachdatenAbfragenAsync(Berechnungsschritt);

                        Berechnungsschritt.Werte = await Funktionen.FülleBerechnungsschrittAsync(Berechnungsschritt.Werte, Messergebnis);

                        Instanz.Log.Debug("Berechnungsschritt {0}", Berechnungsschritt.Werte.P1);

                        Instanz.AktuellerSchritt = Berechnungsschritt;
                        // hier wird das Popup an den KArtenspeicher angebunden
                        ControlPopupNeuPunktFang.Current.BindingContext = Instanz.AktuellerSchritt;

                        //hier wird der Berechnungsschritt gespeichert
                        bool erg = await ControlPopupNeuPunktFang.Current.ShowDialog(moveMap: true);

                        // On cancel the raw values are restored and the step becomes current
                        // again, but it is not saved.
                        if (!erg)
                        {
                              try
                                {
                                Berechnungsschritt._RAW_Werte = cloneBerechnungsschritt;
                                }
                                catch (Exception)
                                {
                                }

                            Instanz.AktuellerSchritt = Berechnungsschritt;
                            return MessungStartenErgebnis.Abbruch;
                        }

                        //sende der MessungBeenden Audio-Info
                        AudioManager.PlayAudio(AudioManager.eAudioFile.MessungBeenden);
                        return new MessungStartenErgebnis(true, Berechnungsschritt);
                    }
                    else
                    {
                        //hier könnten die Gründe der Ablehung des MEsssergebnisses aufgelistet werden
                        AudioManager.PlayAudio(AudioManager.eAudioFile.Mittel_Tief);
                    }
                }
                else
                {

                    AudioManager.PlayAudio(AudioManager.eAudioFile.Mittel_Tief);
                }
            }
            else
            {
                AudioManager.PlayAudio(AudioManager.eAudioFile.MessungFehler);
            }
            return MessungStartenErgebnis.Abbruch;

        }
        /// <summary>
        /// Guides the user through choosing a remark, by speech, quick list or full list. The
        /// result is a DialogResult with its action and text.
        /// </summary>
        internal class BemerkungWählen
        {

            private NorbeTiaLT.HilfsKlassen.DialogResult<string> _rückgabe;
            readonly private string _aktuelleBemerkung;


            ObservableCollection<UniversalAuswahlItem> _listeAllerBemerkungen;
            NorbeTiaLT.Formular.FormularUniversalAuswahl _formularBemerkungAuswählen;
            Eingabehilfen Eingabehilfen { get => Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen; }
            Serilog.ILogger _log = App.Log.ForContext<BemerkungWählen>();

            private BemerkungWählen(string AktuelleBemerkung)
            {
                _aktuelleBemerkung = AktuelleBemerkung;
                _listeAllerBemerkungen = new ObservableCollection<UniversalAuswahlItem>();
                _rückgabe = new NorbeTiaLT.HilfsKlassen.DialogResult<string>();
                // The default is a cancel with no value, so any path that sets nothing counts as
                // cancelled.
                _rückgabe.Aktion = eDialogAction.Abbruch;
                _rückgabe.Value = null;
            }

            public static async Task<NorbeTiaLT.HilfsKlassen.DialogResult<string>> StartAsync(string AktuelleBemerkung)
            {
                BemerkungWählen b = new BemerkungWählen(AktuelleBemerkung);
                await b.StartAsync();
                b.Cleanup();

                return b._rückgabe;
            }


            private async Task StartAsync()
            {
                _log.TraceStart();

                // Three input stages in order: speech, then quick list, then full overview. Each
                // earlier stage returns true when it settled the result, which stops the chain.
                if (await BemerkungPerSpracheWählenAsync()) return;
                if (await BemerkungPerSchnellauswahlAsync()) return;
                await BemerkungPerÜbersichtAsync();

                _log.TraceStop();
            }

            private void Cleanup()
            {
                // After trimming, the spoken or typed phrases "neue linie", "neu linie" and "nl"
                // are normalised to the code "NL" and forced to a result, whatever action the
                // dialog set.
                if (_rückgabe.Value != null)
                {
                    _rückgabe.Value = _rückgabe.Value.Trim();

                    List<String> linie = new List<string>();
                    linie.Add("neue linie");
                    linie.Add("neu linie");
                    linie.Add("nl");
                    if (linie.Contains(_rückgabe.Value.ToLower()))
                    {
                        _rückgabe.Aktion = eDialogAction.Ergebnis;
                        _rückgabe.Value = "NL";
                    }
                }
            }

            private async Task ManuelleAuwahlAsync()
            {
                string erg = await Xamarin.Forms.Application.Current.MainPage.DisplayPromptAsync(String.Empty, Konstanten.Texte.PromptKarteFreieBemerkung, Konstanten.Texte.AllgemeinOK, Konstanten.Texte.AllgemeinAbbruch);

                if (!String.IsNullOrWhiteSpace(erg))
                {
                    erg = erg.Trim();
                    _log.Information("Aktueller Messpunkt -> Bemerkung manuell => " + erg);

                    // The input is trimmed and known not to be whitespace, so the empty-string
                    // branch can never match. Typing the OK or Abbruch caption literally maps to
                    // clear or cancel.
                    if (erg == Konstanten.Texte.AllgemeinAbbruch)
                        _rückgabe.setAbbruch();
                    else if (erg == String.Empty || (erg == Konstanten.Texte.AllgemeinOK))
                        _rückgabe.setLeeren();
                    else
                        _rückgabe.setManuell(erg);

                }
            }

            private async Task<bool> BemerkungPerSpracheWählenAsync()
            {
                if (NorbeTiaLT.Einstellungen.LokaleEinstellungen.SpracheingabeMöglich && Projektmanager.Instanz.Einstellung.LokaleEinstellungen.SpracheingabeBemerkung)
                {
                    var synonymeFuerLeeren = new List<string>();
                    synonymeFuerLeeren.Add("leer");
                    synonymeFuerLeeren.Add("leeren");
                    // Extra entries cover likely speech-recognition mishearings of "leer"; any of
                    // them clears the remark.
                    synonymeFuerLeeren.Add("lea");
                    synonymeFuerLeeren.Add("lehrer");
                    synonymeFuerLeeren.Add("lehren");

                    var suchwert = await IXRITRA.XF.Funktionen.Anwendung.SpracheZuTextAsync("Bemerkung einsprechen");
                    _log.Debug("gesprochenes Wort: " + suchwert);
                    if (!String.IsNullOrWhiteSpace(suchwert))
                    {
                        if (synonymeFuerLeeren.Contains(suchwert.Trim().ToLower()))
                            suchwert = String.Empty;

                        _log.Information("Bemerkung: " + suchwert);
                        AudioManager.Beep();
                        _rückgabe.setErgebnis(suchwert);
                        return true;
                    }
                }
                return false;
            }

            private async Task<bool> BemerkungPerSchnellauswahlAsync()
            {
                _log.Information("BemerkungPerSchnellauswahl - StartAsync");

                // anzuzeigende Bemerkungen, manuele Bemerkung und Leeren rein und den Rest
                var AnzuzeigendeBem = (await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetLastBEMGrouped(5)).Select(x => new Eingabehilfe_Bemerkung() { Bemerkung = x }).ToList();
                AnzuzeigendeBem = AnzuzeigendeBem.Where(x => !(String.IsNullOrWhiteSpace(x.Bemerkung))).ToList();

                AnzuzeigendeBem.Insert(0, new Eingabehilfe_Bemerkung() { Bemerkung = Konstanten.Texte.AllgemeinBemerkungManuell, Datenbank = false });
                AnzuzeigendeBem.Insert(1, new Eingabehilfe_Bemerkung() { Bemerkung = Konstanten.Texte.AllgemeinBemerkungLeeren, Datenbank = false });

                // The two fixed entries are always present, so the list is never empty here and
                // this branch cannot return false.
                if (!AnzuzeigendeBem.Any())
                    return false;

                string erg = await GsActionSheet.DisplayActionSheetAsync(Xamarin.Forms.Application.Current.MainPage, Konstanten.Texte.PromptSchnellauswahl, Konstanten.Texte.AllgemeinAbbruch, Konstanten.Texte.AllgemeinÜbersichtButton, AnzuzeigendeBem.Select(x => x.Bemerkung).ToArray());
                if (String.IsNullOrWhiteSpace(erg) || (erg == Konstanten.Texte.AllgemeinAbbruch))
                    _rückgabe.setAbbruch();
                else if (erg == Konstanten.Texte.AllgemeinBemerkungLeeren)
                    _rückgabe.setLeeren();
                else if (erg == Konstanten.Texte.AllgemeinBemerkungManuell)
                    await ManuelleAuwahlAsync();
                else
                {
                    // The overview button returns false, so StartAsync falls through to the full
                    // overview list.
                    if (erg == Konstanten.Texte.AllgemeinÜbersichtButton)
                        return false;
                    _rückgabe.setErgebnis(erg);
                }

                _log.Debug("Ergebnis der Auswahl: " + erg);
                return true;
            }

            private async Task BemerkungPerÜbersichtAsync()
            {
                try
                {
                    _formularBemerkungAuswählen = null;
                    //Liste Freie Bemerkung zuerst und danach die mit Datum Desc
                    var lstFreieBemerkungen = await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAllBEM();
                    // Project remarks come first in the order of GetAllBEM. Global input-aid
                    // remarks that already matched are removed here, so each text appears once.
                    // The remaining globals follow, newest use first.
                    var lstDatenbankBemerkungen = Eingabehilfen.Bemerkung.FindAll().OrderByDescending(x => x.LetzteVerwendung).ToList();

                    foreach (string item in lstFreieBemerkungen)
                    {
                        if (String.IsNullOrWhiteSpace(item))
                            continue;

                        var dbItem = lstDatenbankBemerkungen.Where(x => x.Bemerkung == item).FirstOrDefault();
                        if (dbItem == null)
                        {
                            _listeAllerBemerkungen.Add(getFreieBemerkung(new Eingabehilfe_Bemerkung() { Bemerkung = item, Datenbank = false }));
                        }
                        else
                        {
                            _listeAllerBemerkungen.Add(getBemItem(dbItem));
                            lstDatenbankBemerkungen.Remove(dbItem);
                        }

                    }
                    foreach (Eingabehilfe_Bemerkung item in lstDatenbankBemerkungen)
                        _listeAllerBemerkungen.Add(getBemItem(item));

                    _formularBemerkungAuswählen = new NorbeTiaLT.Formular.FormularUniversalAuswahl(Konstanten.Texte.frmUniversalTitelBemerkung, Konstanten.Texte.frmUniversalTextBemerkung.Trim(), GetOptionen(), Konstanten.Icons.HeaderUniversalAuswahl, _listeAllerBemerkungen, true);

                    if (await _formularBemerkungAuswählen.ShowDialogAsync())
                        _rückgabe.setErgebnis((string)_formularBemerkungAuswählen._itemAusgewählt.Value);
                    else
                        _rückgabe.setAbbruch();
                }
                catch (Exception e)
                {
                 ExtensionException.Ereignislog(e);
                 // throw e resets the stack trace of the logged exception.
                 throw e;
                }
            }

            #region DialogItems


            private UniversalAuswahlItem getFreieBemerkung(Eingabehilfe_Bemerkung Bemerkung)
            {
                UniversalAuswahlItem ret = new UniversalAuswahlItem(Bemerkung);
                ret.LöschenCommand = null;
                ret.Command = new Command(() =>
                {
                    _log.Information("Freie-Bemerkung in Auswahlfenster geklickt.");
                    _rückgabe.setErgebnis(Bemerkung.Bemerkung);
                    _formularBemerkungAuswählen?.Close();
                });

                return ret;
            }

            private UniversalAuswahlItem getBemItem(Eingabehilfe_Bemerkung OriginalBem)
            {
                UniversalAuswahlItem ret = new UniversalAuswahlItem(OriginalBem);

                ret.LöschenCommand = null;
                ret.BearbeitenCommand = null;
                ret.DuplizierenCommand = null;

                ret.Command = new Command(() =>
                {
                    _log.Information("Bemerkung in Auswahlfenster geklickt.");
                    _rückgabe.setErgebnis(OriginalBem.Bemerkung);

                    // This compares against the first stored remark only, so the last-used date is
                    // updated for every remark except that first one.
                    var BemInDerList = Eingabehilfen.Bemerkung.FindAll().FirstOrDefault();
                    if (BemInDerList != null && (object)BemInDerList != (object)OriginalBem)
                    {
                        //wenn es sich um eine Datenbankbemerkung handelt, dann soll das Datum der LetztenVewrendung aktualisisert werden.
                        OriginalBem.LetzteVerwendung = DateTime.Now;
                        Eingabehilfen.Bemerkung.Update(OriginalBem);
                    }

                    _formularBemerkungAuswählen?.Close();
                });


                ret.BearbeitenCommand = () =>
                {
                    Konstanten.JoinableTaskFactory.RunAsync(async () =>
                    {
                        try
                        {
                            _log.Information("Bemerkung \" " + OriginalBem.Bemerkung + " \" bearbeiten.");

                            Eingabehilfe_Bemerkung BearbeiteteBem = OriginalBem.Kopie();
                            bool BemBereitsVorhanden = false;

                            //überprüfung ob die Bemerkung schon vorhanden ist.
                            Func<Task<bool>> Plausibilitätsprüfung = async () =>
                            {

                                // A rename is checked only when the text actually changed.
                                // Duplicates are compared case-insensitively against all global
                                // remarks.
                                if (!String.IsNullOrWhiteSpace(BearbeiteteBem.Bemerkung) && BearbeiteteBem.Bemerkung != OriginalBem.Bemerkung)
                                {
                                    // Globale Bemerkungen dürfen nicht ohne weiteres umbenannt werden.
                                    BemBereitsVorhanden = Eingabehilfen.Bemerkung.Query().Where(x => BearbeiteteBem.Bemerkung.ToUpper() == x.Bemerkung.ToUpper()).Count() > 0;
                                    if (BemBereitsVorhanden == true)
                                    {
                                        await App.Instance.MainPage.DisplayAlert(String.Empty, Konstanten.Texte.frmUniversalPlausibilitätsprüfungBemerkungBearbeiten, Konstanten.Texte.AllgemeinOK);
                                        return false;
                                    }
                                }
                            return true;
                            };

                            frmUniversalEditor<Eingabehilfe_Bemerkung> frmBemBearbeiten = new frmUniversalEditor<Eingabehilfe_Bemerkung>(Konstanten.Texte.frmUniversalTitelBemerkungBearbeiten, BearbeiteteBem, Plausibilitätsprüfung, "Header_UniversalAuswahl", false);
                            do
                            {
                                if (await frmBemBearbeiten.ShowDialogAsync())
                                    BearbeiteteBem = frmBemBearbeiten.Value;
                            } while (BearbeiteteBem.Bemerkung != null & BemBereitsVorhanden);

                            //falls das Eingabefeld angekommen hat auf Eingabe prüfen und anschließend aktualisieren
                            if (!String.IsNullOrWhiteSpace(BearbeiteteBem.Bemerkung) && BearbeiteteBem.Bemerkung != OriginalBem.Bemerkung)
                            {
                                BearbeiteteBem.Bemerkung = BearbeiteteBem.Bemerkung.Trim();

                                _log.Information("Globalbemerkung \"" + OriginalBem.Bemerkung + "\" umbenennen zu \"" + BearbeiteteBem.Bemerkung + "\".");
                                Eingabehilfen.Bemerkung.Update(BearbeiteteBem);
                                OriginalBem.Bemerkung = BearbeiteteBem.Bemerkung;
                            }
                        }
                        catch (Exception e)
                        {
                            _log.Error(e, "Fehler beim Bearbeiten einer Bemerkung");
                        }
                    });


                    // The delete handler is assigned only inside the edit handler, so deleting
                    // becomes available after editing has started once. Until then LöschenCommand
                    // stays null.
                    ret.LöschenCommand = () =>
                    {
                        try
                        {
                            _log.Information("Globalbemerkung \"" + OriginalBem.Bemerkung + "\" löschen.");

                            Eingabehilfen.Bemerkung.Delete(OriginalBem.Id);
                                _listeAllerBemerkungen.Remove(_listeAllerBemerkungen.Where(x => x == ret).FirstOrDefault());

                            // Deleting the remark the step currently carries clears the step's
                            // remark.
                            if (_aktuelleBemerkung == OriginalBem.Bemerkung)
                            {
                                _rückgabe.setLeeren();
                                _log.Information("Bemerkung in Berechnungsschritt durch bearbeiten angepasst.");
                            }
                        }
                        catch (Exception e)
                        {
                            _log.Error(e, "Fehler beim Löschen einer Bemerkung");
                        }
                    };
                };

                return ret;
            }

            List<UniversalOptionItem> GetOptionen()
            {
                var options = new List<UniversalOptionItem>();

                // The variable names neu and man do not match their captions. neu runs clear, and
                // man creates a new entry.
                var neu = new UniversalOptionItem(Konstanten.Texte.ToolbarButtonTextLeeren) { Command = new Command(() => manuellLeeren()) };
                var man = new UniversalOptionItem(Konstanten.Texte.ToolbarButtonTextNeu) { Order = ToolbarItemOrder.Secondary, Command = new Command(() => neuerEintrag()) };
                var fre = new UniversalOptionItem(Konstanten.Texte.ToolbarButtonTextFreieBemerkung) { Order = ToolbarItemOrder.Secondary, Command = new Command(() => FreieBemerkungWählen()) };

                options.Add(neu);
                options.Add(man);
                options.Add(fre);

                return options;
            }

            void manuellLeeren()
            {
                _log.Information("Aktueller Messpunkt -> Bemerkung leeren.");
                _rückgabe.Value = null;
                _rückgabe.Aktion = eDialogAction.Leeren;
                _formularBemerkungAuswählen?.Close();
            }

            void neuerEintrag()
            {
                Konstanten.JoinableTaskFactory.RunAsync(async () =>
                {
                    _log.Information("Neue Bemerkung erstellen.");
                    try
                    {
                        Eingabehilfe_Bemerkung NeueBem = new Eingabehilfe_Bemerkung();
                        bool BemBereitsVorhanden = false;

                        //überprüfung ob die Bemerkung schon vorhanden ist.
                        Func<Task<bool>> Plausibilitätsprüfung = async () =>
                        {
                            // NeueBem.Bemerkung is upper-cased before the blank check, so a null
                            // text throws inside the query.
                            BemBereitsVorhanden = Eingabehilfen.Bemerkung.Query().Where(x => NeueBem.Bemerkung.ToUpper() == x.Bemerkung.ToUpper()).Count() > 0;
                            if (!String.IsNullOrWhiteSpace(NeueBem.Bemerkung) & BemBereitsVorhanden == true)
                            {
                                await App.Instance.MainPage.DisplayAlert("", Konstanten.Texte.frmUniversalPlausibilitätsprüfungBemerkungBearbeiten, Konstanten.Texte.AllgemeinOK);
                                return false;
                            }
                            return true;
                        };

                        frmUniversalEditor<Eingabehilfe_Bemerkung> frmBemNeu = new frmUniversalEditor<Eingabehilfe_Bemerkung>(Konstanten.Texte.frmUniversalTitelBemerkungNeu, NeueBem, Plausibilitätsprüfung, "Header_UniversalAuswahl", true);
                        do
                        {
                            if (await frmBemNeu.ShowDialogAsync())
                            {
                                NeueBem = frmBemNeu.Value;
                            }

                        } while (NeueBem.Bemerkung != null & BemBereitsVorhanden == true);

                        if (!String.IsNullOrWhiteSpace(NeueBem.Bemerkung))
                        {
                            NeueBem.Bemerkung = NeueBem.Bemerkung.Trim();
                            // The text is trimmed before storing, but the duplicate check saw it
                            // untrimmed.
                            Eingabehilfen.Bemerkung.Upsert(NeueBem);
                            _listeAllerBemerkungen.Add(getBemItem(NeueBem));

                            _log.Information("Neue Bemerkung \"" + NeueBem.Bemerkung + "\" erstellt.");
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Error(e, "Fehler beim erstellen einer neuen Bemerkung.");
                    }

                });


            }

            void FreieBemerkungWählen() => Konstanten.JoinableTaskFactory.RunAsync(async () => { await ManuelleAuwahlAsync(); });
                
            


            #endregion DialogItems
        }



        /// <summary>
        /// Result of a GNSS measurement: whether the step was saved, and which step it was.
        /// </summary>
        public class MessungStartenErgebnis
        {

            public MessungStartenErgebnis(bool gespeichert, Berechnungsschritt berechnungsschritt)
            {
                this.Gespeichert = gespeichert;
                this.Berechnungsschritt = berechnungsschritt;
            }

            public bool Gespeichert { get; }
            public Berechnungsschritt Berechnungsschritt { get; }

            /// <summary>
            /// A shared instance stands for every cancelled or unsaved measurement, so it must not
            /// be changed.
            /// </summary>
            public static MessungStartenErgebnis Abbruch { get; } = new MessungStartenErgebnis(false, null);
        }

        /// <summary>
        /// Lets the user pick the next point number per object type, or enter one by hand.
        /// </summary>
        internal class NächstePunktnummerWählen
        {

            NorbeTiaLT.HilfsKlassen.DialogResult<NorbeTiaLT.HilfsKlassen.Punktnummer> ret;
            Berechnungsschritt AktuellerSchritt;
            readonly bool BearbeitenModus;

            ObservableCollection<UniversalAuswahlItem> lstAuswahl;
            NorbeTiaLT.Formular.FormularUniversalAuswahl frmPrnAuswählen;
            NorbeTiaLT.Formular.frmUniversalEditor<ObjektArtStartIndexModel> editor;

            private string AktuellePnr => AktuellerSchritt.Werte.P1;
            private string AktuelleOa => AktuellerSchritt.Werte.OA;

            private Serilog.ILogger Log = App.Log.ForContext<NächstePunktnummerWählen>();

            private NächstePunktnummerWählen(Berechnungsschritt AktuellerSchritt, bool bearbeiten)
            {
                lstAuswahl = new ObservableCollection<UniversalAuswahlItem>();
                this.AktuellerSchritt = AktuellerSchritt;
                BearbeitenModus = bearbeiten;

                ret = new NorbeTiaLT.HilfsKlassen.DialogResult<NorbeTiaLT.HilfsKlassen.Punktnummer>();
                // The default is cancel, so closing the form without a choice returns Abbruch.
                ret.setAbbruch();
            }
            public static async Task<NorbeTiaLT.HilfsKlassen.DialogResult<NorbeTiaLT.HilfsKlassen.Punktnummer>> StartAsync(Berechnungsschritt Schritt, bool bearbeiten)
            {
                NächstePunktnummerWählen b = new NächstePunktnummerWählen(Schritt, bearbeiten);
                await b.StartAsync();
                return b.ret;
            }

            private async Task StartAsync()
            {
                Log.TraceStart();

                await NächstePunktnummerWählenAsync();

                Log.TraceStop();
            }



            public async Task NächstePunktnummerWählenAsync()
            {

                foreach (EingabehilfenObjektArt itm in Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.OA)
                {
                    // Each object type computes its next free number before its label is built, so
                    // the list shows current numbers.
                    await itm.GetNächsteFreiePunktnummerAsync();
                    lstAuswahl.Add(GetObjektArtElement(itm.GetBezeichnungInkl_LetzteAbgefragtePunktnummer(), itm));
                }

                frmPrnAuswählen = new NorbeTiaLT.Formular.FormularUniversalAuswahl(Konstanten.Texte.frmUniversalTitelPunktnummer, Konstanten.Texte.frmUniversalTextPunktnummer, GetOptionen(), Konstanten.Icons.HeaderUniversalAuswahl, lstAuswahl, true);
                if (await frmPrnAuswählen.ShowDialogAsync())
                {
                    // A manual entry set while the form was open takes precedence over the
                    // selected list item.
                    if (ret.Aktion != eDialogAction.Manuell)
                    {
                        if (frmPrnAuswählen.SelectedItem != null)
                        {
                            var item = (frmPrnAuswählen.SelectedItem.Value as EingabehilfenObjektArt);

                            ret.setErgebnis(new NorbeTiaLT.HilfsKlassen.Punktnummer(item.LetzteAbgefragtePunktnummer, item.OA));
                        }
                    }
                }
            }

            private UniversalAuswahlItem GetObjektArtElement(string Bezeichnung, object value)
            {
                UniversalAuswahlItem nNumAt = new UniversalAuswahlItem(Bezeichnung, value);
                nNumAt.Command = new Command(() =>
                {
                    // The row index is mapped to the object-type list by position. This depends on
                    // lstAuswahl having been built in the same order as Eingabehilfen.OA and kept
                    // in sync.
                    var index = lstAuswahl.IndexOf(frmPrnAuswählen.SelectedItem);
                    if (index < 0) { return; }

                    var tmp = (Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.OA.ToArray())[index];

                    ret.Aktion = eDialogAction.Ergebnis;
                    ret.Value = new NorbeTiaLT.HilfsKlassen.Punktnummer(tmp.LetzteAbgefragtePunktnummer, tmp.OA);
                });

                return nNumAt;
            }


            List<UniversalOptionItem> GetOptionen()
            {
                var options = new List<UniversalOptionItem>();

                var man = new UniversalOptionItem(Konstanten.Texte.ToolbarButtonTextManuell) { Order = ToolbarItemOrder.Primary, AlsButton = true, Command = new Command(async () => await ManuelleAuwahlAsync()) };
                // The caption reads "clear", but the action opens the per-type start-index editor.
                var leer = new UniversalOptionItem(Konstanten.Texte.ToolbarButtonTextLeeren) { Order = ToolbarItemOrder.Secondary, Command = new Command(() => PunktgrenzenWählen()) };
                options.Add(leer);
                options.Add(man);

                return options;
            }

            private async Task ManuelleAuwahlAsync()
            {
                string erg = await Xamarin.Forms.Application.Current.MainPage.DisplayPromptAsync(String.Empty, Konstanten.Texte.frmUniversalTitelPunktnummer, Konstanten.Texte.AllgemeinOK, Konstanten.Texte.AllgemeinAbbruch, null, -1, Keyboard.Numeric, AktuellePnr);
                if (!String.IsNullOrWhiteSpace(erg))
                {
                    // A decimal comma is normalised to a point, matching the point format that
                    // GetNächsteFreiePunktnummerAsync returns.
                    erg = erg.Replace(",", ".");
                    erg = erg.Trim();
                    Log.Information("Punktnummer manuell => " + erg);

                    // erg was already checked for whitespace and trimmed, so the empty case cannot
                    // occur. Only the literal cancel caption cancels.
                    if ((erg == Konstanten.Texte.AllgemeinAbbruch) || erg == String.Empty)
                    {
                        ret.setAbbruch();
                    }
                    else
                    {

                        ret.setManuell(new NorbeTiaLT.HilfsKlassen.Punktnummer(erg, String.Empty));
                        if (frmPrnAuswählen != null) frmPrnAuswählen.Close();
                    }
                }
            }

            private void PunktgrenzenWählen() => Konstanten.JoinableTaskFactory.RunAsync(async () => { await PunktgrenzenWählenAsync(); });
            private async Task PunktgrenzenWählenAsync()
            {
                editor = new frmUniversalEditor<ObjektArtStartIndexModel>(Konstanten.Texte.frmUniversalTitelObjektart, ObjektArtStartIndexModel.Load(), Plausibilitätsprüfung(), "Header_UniversalAuswahl", false);

                if (await editor.ShowDialogAsync())
                {
                    editor.Value.SpeicherObjektArtIndex();

                    var lst = Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.OA;
                    // Lists are compared position by position. Only matching types whose start
                    // index changed are refreshed, and each row is replaced in place so the list
                    // view updates.
                    for (int i = 0; i <= lst.Count - 1; i++)
                    {
                        var neu = lst[i];
                        //Schnittstelle zur LISTVIEW
                        var listwert = (EingabehilfenObjektArt)lstAuswahl[i].Value;

                        if (listwert.OA == neu.OA)
                        {
                            // nur wenn sich ein Offset geändert hat
                            if (listwert.StartIndex != neu.StartIndex)
                            {
                                await neu.GetNächsteFreiePunktnummerAsync();
                                lstAuswahl[i] = GetObjektArtElement(neu.GetBezeichnungInkl_LetzteAbgefragtePunktnummer(), neu);
                            }
                        }
                    }
                }
            }
            private Func<Task<bool>> Plausibilitätsprüfung()
            {
                return async () =>
                {
                    // Every object type needs a start index of at least 1.
                    if (editor.Value.ToList().Where(x => x.StartIndex < 1).Any())
                    {
                        await App.Instance.MainPage.DisplayAlert("", Konstanten.Texte.frmUniversalPlausibilitätsprüfungObjektArt, Konstanten.Texte.AllgemeinOK);
                        return false;
                    }
                    return true;
                };
            }
        }

    }
}
