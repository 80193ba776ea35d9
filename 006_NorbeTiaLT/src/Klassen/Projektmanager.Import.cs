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


    }
}
