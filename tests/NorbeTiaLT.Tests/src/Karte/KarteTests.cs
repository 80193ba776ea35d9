using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.KartenZeichnen.WMS;
using SkiaSharp;
using System.Threading.Tasks;
using Xunit;

namespace NorbeTiaLT.Tests.Karte
{
    [Collection("Xamarin.Forms headless")]
    public class KarteTests
    {
        /// <summary>
        /// The background map: WmsDienst asks the WMS of its setting (the stand-in on a free port) for the
        /// visible box enlarged 3x3 and gets a picture back; the picture is asked at 3x the device size
        /// (slip: WIDTH/HEIGHT were the device size, a third of the resolution). The services log through
        /// the app's logger (App.Log), so the app is started as the host starts it.
        /// </summary>
        [Fact]
        public async Task WmsKarteWirdFürDenSichtbarenBereichGeladen()
        {
            using var sitzung = NorbeTiaLT.Tests.Start.AppStart.Starten();
            using var server = new WmsServer.WmsServer(0);
            WmsDienst.Server = server.Adresse;
            var dienst = new WmsDienst("https://sgx.geodatenzentrum.de/wms_basemapde", "https://basemap.de/dienste/wms_capabilities_web_raster.xml", "raster", "basemap", 1f, true, "jpeg");

            var karte = await dienst.GetMapAsync(new SKRect(0, 0, 100, 50), new SKRect(0, 0, 200, 100));

            Assert.NotNull(karte);
            Assert.Equal(600, karte.Image.Width);
            var anfrage = Assert.Single(server.GetMapAnfragen);
            Assert.Equal("600", anfrage["WIDTH"]);
            Assert.Equal("300", anfrage["HEIGHT"]);
            Assert.Equal("EPSG:25832", anfrage["SRS"]);
            // the given capabilities document is the one asked for (slip: it was dropped)
            Assert.Contains(server.Pfade, x => x.StartsWith("/dienste/wms_capabilities_web_raster.xml"));
        }
    }
}
