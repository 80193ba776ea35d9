/*
 * Builds a map image from WMTS tiles using BruTile. On the first call it parses the capabilities
 * at MapUrl into a tile source with a persistent cache, and it reuses that source afterwards. Each
 * call converts the drawing area corners to ETRS coordinates and asks the tile schema for the
 * tiles covering them. The resolution is the area width divided by the device width. The tiles are
 * drawn into one bitmap, shifted so the area's top-left corner sits at the bitmap origin. Errors
 * are logged and give null. ArbeitsspeicherZwischenspeicher is an in-memory tile cache keyed by
 * tile index.
 */
using BruTile;
using BruTile.Cache;
using BruTile.Web;
using BruTile.Wmts;
using NorbeTiaLT.KartenZeichnen.Objekte;
using IXRITRA.Logging;
using IXRITRA.XF.Funktionen;
using Serilog;
using SkiaSharp;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NorbeTiaLT.KartenZeichnen.WMS
{
    public class WmtsDienst : BaseWms
    {
        public override string Bezeichnung { get; internal set; }

        private string _layer;
        private ILogger _logger = SerilogExtension.Logger.ForContext<WmtsDienst>();

        /// <summary>
        /// Null until the first successful parse; later calls reuse it.
        /// </summary>
        private HttpTileSource wmtsQuelle = null;

        public WmtsDienst(string CapabilitiesUrl, string Layer, string Title)
        {
            this.Bezeichnung = Title;
            this.MapUrl = CapabilitiesUrl;
            this._layer = Layer;
        }

        public override async Task<WmsKarte> GetMapAsync(SKRect zeichenflächeMaße, SKRect geräteMaße)
        {
            try
            {
                // Map units per pixel: an area 500 wide shown on 1000 pixels gives 0.5.
                float auflösung = (float)zeichenflächeMaße.Width / (float)geräteMaße.Width;

                var etrsOL = GrafikAnzeige.GetEtrsKoordinate(new SKPoint(0, 0), true);

                // Obere Linke Ecke
                etrsOL = GrafikAnzeige.GetEtrsKoordinate(new SKPoint(zeichenflächeMaße.Left, zeichenflächeMaße.Top), true);
                _logger.Debug(nameof(etrsOL) + " {@0}", etrsOL);

                // Untere Rechte Ecke
                var etrsUR = GrafikAnzeige.GetEtrsKoordinate(new SKPoint(zeichenflächeMaße.Right, zeichenflächeMaße.Bottom), true);


                // The ETRS Y component forms the extent's horizontal axis and X the vertical. Min
                // and max make the result independent of which corner is which.
                var minX = Math.Min(etrsOL.Y, etrsUR.Y);
                var maxX = Math.Max(etrsOL.Y, etrsUR.Y);
                var minY = Math.Min(etrsOL.X, etrsUR.X);
                var maxY = Math.Max(etrsOL.X, etrsUR.X);

                var darstellungsGebiet = new Extent(minX, minY, maxX, maxY);

                if (wmtsQuelle == null)
                {
                    var wmtsSerilze = await HttpClientBuilder.Build().GetStreamAsync(MapUrl);
                    // The first tile source from the capabilities is used; none makes First throw,
                    // and the catch returns null.
                    wmtsQuelle = await Task.Run(() => WmtsParser.Parse(wmtsSerilze)
                          .First());

                    wmtsQuelle.PersistentCache = new ArbeitsspeicherZwischenspeicher();
                    wmtsQuelle.PersistentCache = new FileCache(Path.Combine(Dateisystem.GetPublicDocumentsPath(), "WMTS_Cache"), "jpg");
                }

                // An empty result makes tileInfos[0] throw, which ends in the catch with null.
                var tileInfos = wmtsQuelle.Schema.GetTileInfos(darstellungsGebiet, auflösung).ToList();

                // Annahme aller Kacheln sind gleich groß
                var tileGröße = wmtsQuelle.Schema.Resolutions[tileInfos[0].Index.Level].TileHeight;
                // Pixels per map unit: a 256-pixel tile covering 128 units gives 2.
                var deltaVerschub = tileGröße / tileInfos[0].Extent.Width;

                // Counts columns and rows inclusively: columns 10 to 12 give 3.
                var anzahlSpalten = tileInfos.Select(y => y.Index.Col).Max() - tileInfos.Select(y => y.Index.Col).Min() + 1;
                var anzahlZeilen = tileInfos.Select(y => y.Index.Row).Max() - tileInfos.Select(y => y.Index.Row).Min() + 1;

                var minCol = tileInfos.Select(y => y.Index.Col).Min();
                var minRow = tileInfos.Select(y => y.Index.Row).Min();

                tileInfos.ForEach(y => _logger.Debug(y.Extent.MinX.ToString() + " " + y.Extent.MaxY.ToString()));

                // Metrische Verschiebung der Karte, damit Kachel nicht am 0,0 des Bildausschnittes verankert wird.
                _logger.Debug("{@0}", etrsOL);
                _logger.Debug("{@0}", tileInfos[0].Extent);
                // Offset of the area's top-left corner from the first tile's top-left corner, in
                // pixels. Area left 1000.5, tile MinX 1000 and factor 2 give 1, and the canvas is
                // shifted by -1.
                var zielX = ((float)etrsOL.Y - (float)tileInfos[0].Extent.MinX) * ((float)deltaVerschub);
                var zielY = ((float)tileInfos[0].Extent.MaxY - (float)etrsOL.X) * ((float)deltaVerschub);

                // Zeichenfläche in "Pixeln"
                SKBitmap bitmap = new SKBitmap((int)tileGröße * anzahlSpalten, (int)tileGröße * anzahlZeilen);
                using SKCanvas canvas = new SKCanvas(bitmap);

                canvas.Translate(((float)zielX * -1f), ((float)zielY * -1f));

                foreach (var tileInfo in tileInfos)
                {
                    byte[] tileBuffer = await wmtsQuelle.GetTileAsync(tileInfo);

                    // Places each tile by its grid index relative to the smallest column and row.
                    var x = (tileInfo.Index.Col - minCol) * (int)tileGröße;
                    var y = (tileInfo.Index.Row - minRow) * (int)tileGröße;

                    using (var memoryStream = new MemoryStream(tileBuffer))
                    {
                        using var data = SKData.Create(memoryStream);
                        using var img = SKImage.FromEncodedData(data);
                        canvas.DrawImage(img, new SKPoint(x, y));
                    }
                }

                return new WmsKarte(bitmap, zeichenflächeMaße);

            }
            catch (Exception e)
            {
                // Logs the exception with an empty message before falling through to null.
                _logger.Error(e, "");
            }

            return null;
        }
    }

    /// <summary>
    /// Dictionary-backed tile cache. Add throws for an index already stored, and Find returns null
    /// for a missing one.
    /// </summary>
    class ArbeitsspeicherZwischenspeicher : IPersistentCache<byte[]>
    {
        Dictionary<BruTile.TileIndex, byte[]> _dict = new Dictionary<BruTile.TileIndex, byte[]>();

        public void Add(BruTile.TileIndex index, byte[] tile)
        {
            _dict.Add(index, tile);
        }

        public byte[] Find(BruTile.TileIndex index)
        {
            if (_dict.TryGetValue(index, out byte[] result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        public void Remove(BruTile.TileIndex index)
        {
            _dict.Remove(index);
        }
    }
}
