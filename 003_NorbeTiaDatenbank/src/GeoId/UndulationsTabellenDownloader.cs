/*
 * Lists and downloads zipped undulation tables from a download folder of the web API. GetTabellen
 * reads the XML returned by list.php and keeps the text of every Dateiname element without its
 * extension. DownloadAsync appends ".zip" to such a name, downloads the archive and returns the
 * bytes of its first entry. Listing errors are logged and turned into an empty list, while
 * download and unzip errors reach the caller.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.IO;
using System.IO.Compression;
using IXRITRA.Logging;

namespace NorbeTia.Datenbank.GeoId
{
    /// <summary>
    /// Zum Suchen und Herunterladen von Undulationstabellen
    /// </summary>
    public class UndulationsTabellenDownloader
    {
        private ILogger logger = SerilogExtension.Logger.ForContext<UndulationsTabellenDownloader>();

        // The tables lie in the web API's downloads folder, whose address is a setting (WebApiClient.Adresse).
        private Uri BasisUrl = new Uri(IXRITRA.Funktionen.WebApi.WebApiClient.Adresse + "downloads/undulationstabellen/");

        public UndulationsTabellenDownloader()
        {
        }

        /// <summary>
        /// Liest die Liste mit den verfügbaren Datenbanken
        /// </summary>
        public async Task<List<string>> GetTabellen()
        {
            SerilogExtension.TraceStart(logger, nameof(GetTabellen));
            try
            {
                using (WebClient c = new WebClient())
                {
                    // BasisUrl ends with a slash, so the relative name is added to the folder:
                    // .../undulationstabellen/ plus list.php gives
                    // .../undulationstabellen/list.php.
                    Uri url = new Uri(BasisUrl, "list.php");
                    var xml = await c.DownloadStringTaskAsync(url);
                    var doc = XDocument.Parse(xml);
                    var lst = doc.Descendants("Dateiname")
                                 .Select(x => Path.GetFileNameWithoutExtension(x.Value));

                    return lst.ToList();
                }
            }
            catch (Exception e)
            {
                // Callers therefore cannot tell a failed request from an empty listing.
                logger.Warning(e.ToString());
                return new List<string>();
            }
        }

        /// <summary>
        /// Lädt eine Datenbank mit ihrer Tabellenbezeichnung herunter
        /// </summary>
        public async Task<byte[]> DownloadAsync(string TabellenBezeichnung)
        {
            SerilogExtension.TraceStart(logger, nameof(DownloadAsync));
            logger.Debug("TabellenBezeichnung {0}", TabellenBezeichnung);
            using (WebClient c = new WebClient())
            {
                Uri url = new Uri(BasisUrl, $"{TabellenBezeichnung}.zip");
                var d = await c.DownloadDataTaskAsync(url);

                using (MemoryStream zippedStream = new MemoryStream(d))
                {
                    using (var z = new ZipArchive(zippedStream))
                    {
                        // Only the first entry is read; any further entries in the archive are
                        // ignored.
                        var e = z.Entries.FirstOrDefault();
                        // An archive without entries leaves d unchanged, so the downloaded zip
                        // bytes themselves are returned.
                        if(e != null)
                        {
                            using(var s = e.Open())
                            {
                                using(var ms = new MemoryStream())
                                {
                                    await s.CopyToAsync(ms);
                                    d = ms.ToArray();
                                }
                            }
                        }
                    }
                }
                return d;
            }
        }
    }
}
