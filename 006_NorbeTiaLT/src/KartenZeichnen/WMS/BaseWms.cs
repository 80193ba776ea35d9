/*
 * Common base for map-image services: each instance has its own service URL, HttpClient, random Id
 * and display title, and fetches a map image for a drawing area and a device size. An empty URL
 * marks a placeholder service.
 */
using NorbeTiaLT.KartenZeichnen.Objekte;
using SkiaSharp;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorbeTiaLT.KartenZeichnen.WMS
{
    public abstract class BaseWms
    {
        internal string MapUrl { get; set; }

        internal HttpClient httpClient { get; } = new HttpClient();
        public Guid Id { get; } = Guid.NewGuid();
        public abstract string Bezeichnung { get; internal set; }

        public bool IstLeer() { return string.IsNullOrEmpty(MapUrl); }

        public abstract Task<WmsKarte> GetMapAsync(SKRect zeichenflächeMaße, SKRect geräteMaße);
    }
}
