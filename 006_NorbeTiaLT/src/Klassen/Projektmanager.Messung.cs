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
    public partial class Projektmanager
    {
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
                        bool erg = await ControlPopupNeuPunktFang.Current.ShowDialog();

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
