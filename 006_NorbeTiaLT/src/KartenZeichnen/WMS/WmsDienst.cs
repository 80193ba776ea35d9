/*
 * Fetches map images from a WMS server through GetMap requests. The constructor fills a fixed
 * parameter table and derives the capabilities address. GetMapAsync cancels any request still
 * pending and reads the size limit from the capabilities once. It converts the drawing area
 * corners to ETRS coordinates for BBOX, sizes the image and sends the request to the configured
 * Server host. The response is decoded into a WmsKarte. The parameter table is instance state that
 * each call overwrites, and every failure ends in null.
 */
using NorbeTiaLT.KartenZeichnen.Objekte;
using SkiaSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using static IXRITRA.Logging.SerilogExtension;

namespace NorbeTiaLT.KartenZeichnen.WMS
{
    public class WmsDienst : BaseWms
    {
        /// <summary>
        /// Factor on the device size in pixels; the value 1 means plain device size, tripled for
        /// seamless tiles.
        /// </summary>
        private float MaxAuflösung { get; set; } = 1;

        private string Layer { get; set; }

        private string CapabilitiesUri { get; set; }

        /// <summary>
        /// Null until the capabilities are read. It becomes (-1,-1) when they carry no
        /// MaxWidth/MaxHeight, which switches limiting off and also stops the capabilities from
        /// being fetched again.
        /// </summary>
        private SKSize? MaxAusdehnung = null;

        public override string Bezeichnung { get; internal set; }

        private Serilog.ILogger _log = App.Log.ForContext<WmsDienst>();

        private bool nahtloseKachel = false;

        /// <summary>
        /// GetMap parameters. BBOX, WIDTH, HEIGHT, LAYERS and SRS are overwritten for every
        /// request, FORMAT by the constructor. Hashtable gives no defined order, so the order of
        /// parameters in the query is not fixed.
        /// </summary>
        private Hashtable _query = new Hashtable()
        {
            { "VERSION","1.1.1" },
            { "SERVICE","WMS" },
            { "EXCEPTIONS","application/vnd.ogc.se_xml" },
            { "REQUEST","GetMap" },
            { "SRS","EPSG:25832" },
            { "TRANSPARENT","FALSE" },
            { "FORMAT","image/jpeg" },
            { "STYLES", string.Empty },
            { "BBOX","" },
            { "WIDTH","" },
            { "HEIGHT","" },
            { "LAYERS","" },
        };

        /// <summary>
        /// Without a capabilities URL, one is built from MapUrl with a trailing slash dropped: a
        /// path ending in "wms/" becomes "wms?Service=WMS&amp;REQUEST=getCapabilities".
        /// </summary>
        public WmsDienst(string MapUrl, string CapabilitiesUrl, string Layer, string Title, float Auflösung, bool nahtloseKachel, string format)
        {
            this.nahtloseKachel = nahtloseKachel;

            MaxAuflösung = Auflösung;
            this.MapUrl = MapUrl;
            this.Layer = Layer;
            this.Bezeichnung = Title;

            CapabilitiesUri = CapabilitiesUrl;
            if (string.IsNullOrEmpty(CapabilitiesUrl))
            {
                var SercviceUrl = MapUrl;
                if (SercviceUrl.EndsWith("/")) SercviceUrl = SercviceUrl.Remove(SercviceUrl.Length - 1, 1);
                SercviceUrl += "?Service=WMS&REQUEST=getCapabilities";

                CapabilitiesUri = SercviceUrl;
            }

            // Only the subtype is passed in: "png" gives "image/png".
            _query["FORMAT"] = "image/" + format;
        }

        /// <summary>
        /// Passes an empty capabilities URL, so the main constructor derives it from MapUrl.
        /// </summary>
        public WmsDienst(string MapUrl, string Layer, string Title, float Auflösung, bool nahtloseKachel, string format = "jpeg")
            : this(MapUrl, string.Empty, Layer, Title, Auflösung, nahtloseKachel, format)
        {
        }

        /// <summary>
        /// Empty MapUrl makes IstLeer true, and GetMapAsync then returns null without sending any
        /// request.
        /// </summary>
        public static WmsDienst LeererWmsDienst()
        {
            return new WmsDienst(string.Empty, string.Empty, string.Empty, "Keine", 1, true, "jpeg");
        }

        /// <summary>
        /// Adresse des WMS-Servers, an den alle Dienste ihre Anfragen richten (Einstellung NORBETIA_WMS,
        /// sonst der WMS-Ersatz auf 127.0.0.1:8090); Pfad und Abfrage des Dienstes bleiben.
        /// </summary>
        public static string Server { get; set; } = Environment.GetEnvironmentVariable("NORBETIA_WMS") ?? "http://127.0.0.1:8090";

        /// <summary>
        /// Keeps the path and query of url but takes scheme, host and port from Server. An https
        /// URL on port 443 becomes http on port 8090 when Server is http with port 8090.
        /// </summary>
        private static string AnServer(string url)
        {
            var s = new Uri(Server);
            return new UriBuilder(url) { Scheme = s.Scheme, Host = s.Host, Port = s.Port }.Uri.ToString();
        }

        /// <summary>
        /// Token source of the latest GetMapAsync call; a newer call cancels it.
        /// </summary>
        private CancellationTokenSource _aktuellerVorgang = null;

        /// <summary>
        /// Shrinks a size that exceeds the limit while keeping its aspect ratio. Without a positive
        /// limit, or when the size fits, it returns the size unchanged. Example: 3000x1500 with
        /// limit 2048x2048 has ratio 2 against 1, so the width is bound: 2048x1024.
        /// </summary>
        private SKSize BegrenzeProportionalSK(SKSize aktuelleGroesse, SKSize? MaxAusdehnung)
        {
            // only a size beyond the limit is shrunk (a smaller one was blown up to the limit)
            if (MaxAusdehnung.HasValue && MaxAusdehnung.Value.Width > 0 && MaxAusdehnung.Value.Height > 0
                && (aktuelleGroesse.Width > MaxAusdehnung.Value.Width || aktuelleGroesse.Height > MaxAusdehnung.Value.Height))
            {
                var maxw = MaxAusdehnung.Value.Width;
                var maxh = MaxAusdehnung.Value.Height;

                var ratio = aktuelleGroesse.Width / aktuelleGroesse.Height;
                var maxratio = maxw / maxh;

                if (ratio > maxratio)
                {
                    var newW = maxw;
                    var newH = maxw / ratio;
                    if (newH > maxh)
                    {
                        newH = maxh;
                        newW = maxh * ratio;
                    }

                    return new SKSize(newW, newH);
                }
                else
                {
                    var newH = maxh;
                    var newW = maxh * ratio;
                    if (newW > maxw)
                    {
                        newW = maxw;
                        newH = maxw / ratio;
                    }

                    return new SKSize(newW, newH);
                }
            }
            else
            {
                return aktuelleGroesse;
            }
        }

        public override async Task<WmsKarte> GetMapAsync(SKRect zeichenflächeMaße, SKRect geräteMaße)
        {
            _log.TraceStart();

            // The cancelled earlier call ends with OperationCanceledException and returns null.
            if (_aktuellerVorgang != null && !_aktuellerVorgang.IsCancellationRequested) 
            { 
                _aktuellerVorgang.Cancel();

                _aktuellerVorgang.Dispose();
            }

            _aktuellerVorgang = new CancellationTokenSource();

            if (!string.IsNullOrWhiteSpace(MapUrl))
            {
                try
                {
                    // Runs only once per instance, because both branches below set MaxAusdehnung.
                    if (!MaxAusdehnung.HasValue && CapabilitiesUri != null)
                    {
                        var tmp = await httpClient.GetStringAsync(AnServer(CapabilitiesUri));

                        XDocument xDoc = XDocument.Parse(tmp);
                        var maxw = xDoc.Descendants()
                                   .Where(x => x.Name.LocalName == "MaxWidth")
                                   .Select(x => x.Value)
                                   .FirstOrDefault();
                        var maxh = xDoc.Descendants()
                                   .Where(x => x.Name.LocalName == "MaxHeight")
                                   .Select(x => x.Value)
                                   .FirstOrDefault();

                        // Both values are needed; otherwise (-1,-1) marks "no limit".
                        if (!string.IsNullOrEmpty(maxw) && !string.IsNullOrWhiteSpace(maxh))
                        {
                            MaxAusdehnung = new SKSize(float.Parse(maxw), float.Parse(maxh));
                        }
                        else
                        {
                            MaxAusdehnung = new SKSize(-1, -1);
                        }
                    }

                    // Each side is pushed out by a full width or height, so the area triples in
                    // both directions: 0..100 becomes -100..200.
                    if (nahtloseKachel)
                    {
                        // vergrößert den zeichenbereich, damit die Karte sich über den ganzen Bereich zieht
                        // Damit Kacheln nahtlos aneinander hängen
                        zeichenflächeMaße = new SKRect(zeichenflächeMaße.Left - zeichenflächeMaße.Width,
                            zeichenflächeMaße.Top - zeichenflächeMaße.Height,
                            zeichenflächeMaße.Right + zeichenflächeMaße.Width,
                            zeichenflächeMaße.Bottom + zeichenflächeMaße.Height);
                    }


                    var streifen = 0;
                    // Only this call fills streifen; it becomes the SRS, for example 33 gives
                    // "EPSG:25833".
                    var etrsOR = GrafikAnzeige.GetEtrsKoordinate(new SKPoint(zeichenflächeMaße.Right, zeichenflächeMaße.Top), true, ref streifen);
                    var etrsUL = GrafikAnzeige.GetEtrsKoordinate(new SKPoint(zeichenflächeMaße.Left, zeichenflächeMaße.Bottom), true);

                    // Replaces a comma decimal separator from the current culture with the dot the
                    // URL needs.
                    var X = etrsUL.X.ToString().Replace(",", ".");
                    var Y = etrsUL.Y.ToString().Replace(",", ".");
                    var X2 = etrsOR.X.ToString().Replace(",", ".");
                    var Y2 = etrsOR.Y.ToString().Replace(",", ".");
                    // Lower-left corner first, then upper-right, each with the Y component before
                    // X.
                    _query["BBOX"] = Y + "," + X + "," + Y2 + "," + X2;

                    // With factor 1, an 800x600 device gives 800x600, or 2400x1800 for seamless
                    // tiles, which matches the tripled area. Factor 2 gives 1600x1200. The server
                    // limit then caps the size.
                    var size = (MaxAuflösung == 1 ? (nahtloseKachel ? new SKSize(geräteMaße.Width * 3, geräteMaße.Height * 3) : new SKSize(geräteMaße.Width, geräteMaße.Height)) : new SKSize(geräteMaße.Width * MaxAuflösung, geräteMaße.Height * MaxAuflösung));
                    size = BegrenzeProportionalSK(size, MaxAusdehnung);

                    // The cast drops fractional pixels.
                    _query["WIDTH"] = string.Format("{0}", (int)size.Width);
                    _query["HEIGHT"] = string.Format("{0}", (int)size.Height);
                    _query["LAYERS"] = Layer;
                    _query["SRS"] = string.Format("EPSG:258{0}", streifen);

                    var uriBuilder = new UriBuilder(AnServer(MapUrl));
                    uriBuilder.Query = GetQueryString(_query);

                    _log.Information("Lade WMS Karte nach");
                    _log.Debug("URL: {0}", uriBuilder.Uri);

                    StoppUhrStarten(_log, nameof(GetMapAsync));

                    // ResponseContentRead buffers the whole body before returning; the token
                    // aborts the request when a newer call starts.
                    HttpResponseMessage respone = await httpClient.GetAsync(uriBuilder.Uri, HttpCompletionOption.ResponseContentRead, _aktuellerVorgang.Token);
                    // A non-success status throws and ends in the catch, returning null.
                    respone.EnsureSuccessStatusCode();
                    var contentStream = await respone.Content.ReadAsStreamAsync();

                    StoppUhrStoppen(_log, nameof(GetMapAsync));

                    // The possibly enlarged rectangle goes with the image, so it is placed over
                    // the area it was requested for.
                    return new WmsKarte(SKImage.FromEncodedData(SKData.Create(contentStream)), zeichenflächeMaße);
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
                catch (Exception)
                {
                    // Any other failure, including bad capabilities XML or an undecodable
                    // response, also yields null without logging.
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Joins the entries as key=value pairs with "&amp;" and drops the final "&amp;"; values
        /// are appended as they are, so an empty STYLES gives "STYLES=".
        /// </summary>
        private string GetQueryString(Hashtable table)
        {
            StringBuilder sb = new StringBuilder();

            IDictionaryEnumerator en = table.GetEnumerator();

            while (en.MoveNext())
            {
                sb.Append(en.Key);
                sb.Append("=");
                sb.Append(en.Value);
                sb.Append("&");
            }

            string s = sb.ToString();

            if (s.EndsWith("&"))
            {
                s = s.Remove(s.Length - 1, 1);
            }

            return s;
        }
    }
}
