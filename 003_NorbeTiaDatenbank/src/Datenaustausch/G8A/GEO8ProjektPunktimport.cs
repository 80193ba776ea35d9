/*
 * Reads a zipped G8A archive held in memory and turns the points of its embedded point store into
 * a PELNOMEX Norbetia2 Project. IstGültigeImportDateiAsync parses Abschnitt.xml and sets the flags
 * for an evaluated section and for accepted position and height systems. ImportAsync then extracts
 * PS.db to a temporary file and reads it through GEO8PunktspeicherDB, which depends on those
 * flags. Without the validity check first, the flags stay false and the reader adds no points.
 * Each point becomes a vertex, an optional label and a point carrying the PUNKTSPEICHER attribute.
 */
using PELNOMEX.ImEx.Norbetia2;

using IXRITRA.Logging;

using Serilog;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Xml;


namespace NorbeTia.Datenbank.Datenaustausch.G8A {
    public class GEO8ProjektPunktimport : IFileImport {
        private ILogger _log = SerilogExtension.Logger.ForContext<GEO8ProjektPunktimport>();
        /// <summary>
        /// These are the raw archive bytes, and each reader opens its own MemoryStream over them.
        /// </summary>
        byte[] _data;

        List<GEO8PKT> _Punkte = new List<GEO8PKT>();

        /// <summary>
        /// These hold the IDs from the Aktuell attributes. Because the XML reader only moves
        /// forward, Lagesysteme and Höhensysteme must come before their system elements, or the IDs
        /// are compared against 0.
        /// </summary>
        int _aktuellerAbschnittLage;
        int _aktuellerAbschnittHoehe;
        bool _lageSystemZulässig;
        bool _hoehenSystemZulässig;
        bool _abschnittAusgewertet;
        string _projektbezeichnung;

        public GEO8ProjektPunktimport(string Bezeichnung, byte[] g8aData) {
            _projektbezeichnung = Bezeichnung;
            _data = g8aData;
        }

        async Task AbschnittlesenInitialisierenAsync() {
            try {
                using MemoryStream ms = new MemoryStream(_data);
                using ZipArchive zipArchiv = new ZipArchive(ms);
                ZipArchiveEntry? entry = zipArchiv.GetEntry("Abschnitt.xml");

                // Without Abschnitt.xml all flags stay false and the file is reported invalid.
                if (entry != null) {
                    using Stream abschnittStream = entry.Open();
                    using MemoryStream ziel = new MemoryStream();
                    await abschnittStream.CopyToAsync(ziel);
                    ziel.Position = 0;

                    XmlReader reader = XmlReader.Create(ziel);
                    while (reader.Read()) {
                        // Only elements that have attributes are examined, and the name match is
                        // case-sensitive, so Lagesysteme and LageSystem are separate cases.
                        if (reader.NodeType == XmlNodeType.Element && reader.HasAttributes) {
                            switch (reader.Name) {
                                case "Abschnitt":
                                    _abschnittAusgewertet = (reader.GetAttribute("Ausgewertet") == "1");
                                    break;

                                case "Lagesysteme":
                                    _aktuellerAbschnittLage = Convert.ToInt32(reader.GetAttribute("Aktuell"));
                                    break;

                                case "LageSystem": {
                                        // A missing ID attribute converts to 0, while a
                                        // non-numeric one throws and ends the parse.
                                        int id = Convert.ToInt32(reader.GetAttribute("ID"));
                                        if (_aktuellerAbschnittLage == id) {
                                            string? lst = reader.GetAttribute("LST");
                                            string? Name = reader.GetAttribute("Name");
                                            // A position system is accepted only if it is the
                                            // current one, is named ETRS89_UTM32 or ETRS89_UTM33,
                                            // and has LST 489.
                                            if (!string.IsNullOrEmpty(lst) && !string.IsNullOrEmpty(Name) && (Name == "ETRS89_UTM32" || Name == "ETRS89_UTM33") && lst == "489") {
                                                _lageSystemZulässig = true;
                                            }
                                        }
                                    }
                                    break;

                                case "Höhensysteme":
                                    _aktuellerAbschnittHoehe = Convert.ToInt32(reader.GetAttribute("Aktuell"));
                                    break;

                                case "HöhenSystem": {
                                        int id = Convert.ToInt32(reader.GetAttribute("ID"));
                                        if (_aktuellerAbschnittHoehe == id) {
                                            string? lst = reader.GetAttribute("HST");
                                            // The current height system is accepted only with HST
                                            // 170.
                                            if (!string.IsNullOrEmpty(lst) && lst == "170") {
                                                _hoehenSystemZulässig = true;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                // Any failure is only logged, and flags already set before the failure keep their
                // values.
                _log.Error(ex.ToString());
            }
        }

        public async Task LadeGEO8PunkteAsync()
        {
            // GetTempFileName creates an empty file, and OpenOrCreate then writes PS.db into it
            // from the start, because the SQLite reader takes a path.
            string Pfad = Path.GetTempFileName();
            using (MemoryStream ms = new MemoryStream(_data))
            using (ZipArchive z = new ZipArchive(ms))
            {
                ZipArchiveEntry? entry = z.GetEntry("PS.db");
                if (entry != null)
                {
                    using (Stream stream = entry.Open())
                    using (FileStream outputStream = new FileStream(Pfad, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        await stream.CopyToAsync(outputStream);
                    }

                    // The flags from the validity check decide whether positions and heights are
                    // attached.
                    GEO8PunktspeicherDB dbps = new GEO8PunktspeicherDB(Pfad, _lageSystemZulässig, _hoehenSystemZulässig);
                    dbps.Open();
                    await dbps.ReadDBAsync();
                    // Repeated calls replace the list instead of appending, but if PS.db is
                    // missing the list is left unchanged.
                    _Punkte.Clear();
                    _Punkte.AddRange(dbps.GEO8Punkte);
                    await dbps.CloseAsync();
                }
            }
        }

        /// <summary>
        /// Calls LadeGEO8PunkteAsync itself and stores the project name again as the
        /// Meta~Auftragsnummer setting.
        /// </summary>
        public async Task<Project> ImportAsync()
        {
            await LadeGEO8PunkteAsync();
            Project p = new Project();
            p.Name = _projektbezeichnung;
            p.ProjectSettings = new ProjectSettings();
            p.ProjectSettings.ProjectSetting = new List<ProjectSetting>();
            p.ProjectSettings.ProjectSetting.Add(new ProjectSetting("Meta~Auftragsnummer", p.Name));

            foreach (GEO8PKT punkt in _Punkte)
            {
                PELNOMEX.ImEx.Norbetia2.Point g8punkt = new PELNOMEX.ImEx.Norbetia2.Point();

                _log.Verbose("Erstelle PELNOMEX.ImEx.Norbetia2.Vertex");
                // A point without a height gets NaN as its Z.
                double z = Double.NaN;
                if (punkt.Hoehe != null)
                    z = punkt.Hoehe.hoehe;
                // Vertex takes Y before X. punkt.Lage is non-null here, because the reader only
                // keeps points that have a position.
                PELNOMEX.ImEx.Norbetia2.Vertex g8v = new PELNOMEX.ImEx.Norbetia2.Vertex(punkt.Lage.Y, punkt.Lage.X, z, punkt.Punktnummer, "");
                g8punkt.VertexId = g8v.Id;
                p.Objects.Vertices.Add(g8v);

                PELNOMEX.ImEx.Norbetia2.PointLabel? g8pl = null;
                // A label is created and linked only for a non-empty point number.
                if (!string.IsNullOrEmpty(punkt.Punktnummer))
                {
                    _log.Verbose("PELNOMEX.ImEx.Norbetia2.PointLabel Erstelle PointLabel");
                    g8pl = new PELNOMEX.ImEx.Norbetia2.PointLabel();
                    g8punkt.PointLabelId = g8pl.Id;
                    g8pl.Name = punkt.Punktnummer;
                    p.Objects.PointLabels.Add(g8pl);
                }

                g8punkt.Attributes.Add(new PELNOMEX.ImEx.Norbetia2.Attribute("PUNKTSPEICHER", "1"));

                _log.Verbose("Speicher Punkt");
                p.Objects.Points.Add(g8punkt);
            }
            return p;
        }

        public async Task<bool> IstGültigeImportDateiAsync()
        {
            await AbschnittlesenInitialisierenAsync();
            // The height flag is not part of the check, so a file with an accepted position system
            // but no accepted height system still counts as valid, and the reader then attaches no
            // heights.
            return await Task.FromResult(_abschnittAusgewertet && _lageSystemZulässig);
        }
    }
}
