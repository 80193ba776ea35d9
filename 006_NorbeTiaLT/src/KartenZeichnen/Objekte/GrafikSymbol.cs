/*
 * Loads an SVG symbol from a stored file and provides it both for map drawing and for UI images.
 * StartLoadAsync parses the bytes on a worker thread and inlines class rules from the first style
 * element into style attributes. It then removes elements whose style makes them invisible and
 * loads the re-serialized document into the instance's SKSvg. getTransformMatrix and
 * GetGrafikSymbolTransformed place the loaded picture at a map point at a fixed scale of 0.001.
 * getAsImageSource renders the picture into a square PNG, optionally tinted by eSVGColor, and
 * keeps the PNG bytes in a per-instance cache keyed by colour and size.
 */
using NorbeTiaLT.Klassen;
using IXRITRA.Logging;
using Microsoft.VisualStudio.Threading;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Serilog;
using System.Globalization;
using SkiaSharp.Extended.Svg;
using IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb.FileStorage;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using NorbeTiaLT.Controls;

namespace NorbeTiaLT.KartenZeichnen.Objekte
{
    public class GrafikSymbol
    {
        static ILogger _Log = App.Log.ForContext<GrafikSymbol>();
        /// <summary>
        /// This fixed en-US culture makes numbers in CSS values read with a dot as the decimal
        /// separator, whatever the device settings are.
        /// </summary>
        static CultureInfo _cultureEnUs = new CultureInfo("en-US");

        /// <summary>
        /// A GrafikSymbol is still returned when XML parsing fails: the error is only logged and
        /// svgVektor is never loaded. Exceptions from the later steps are logged here and rethrown
        /// to the caller.
        /// </summary>
        public static async Task<GrafikSymbol> StartLoadAsync(GsSQLiteFileInfo SVGPath)
        {
            try
            {
                _Log.Debug("Lade Vektorgrafik: " + SVGPath.FullName);
              
                var svg = new GrafikSymbol();
                await Task.Run(() =>
                {
                    // The whole file is read into memory, and the document is parsed from this
                    // buffer.
                    using (var mem = new MemoryStream(SVGPath.ToArray()))
                    {
                        XDocument doc;
                        try
                        {                            
                            // DTDs are processed, so entities declared inside the file are
                            // expanded. Because XmlResolver is null, nothing outside the file is
                            // resolved, and entity expansion is capped at 10,000,000 characters.
                            // Whitespace-only nodes are dropped.
                            var settings = new XmlReaderSettings
                            {
                                DtdProcessing = DtdProcessing.Parse,
                                XmlResolver = null,
                                IgnoreWhitespace = true,
                                MaxCharactersFromEntities = 10000000
                            };
                            using (var reader = XmlReader.Create(mem, settings))
                                doc = XDocument.Load(reader);
                        }
                        catch (Exception ex)
                        {
                            _Log.Error(ex);
                            // This returns from the lambda only, not from StartLoadAsync, so the
                            // empty symbol is still returned.
                            return;
                        }

                        // Only the first style element is used as the stylesheet; its local name
                        // is matched case-insensitively.
                        var style = doc.Descendants().Where(x => x.Name.LocalName.ToLower() == "style").FirstOrDefault();
                        if (SVG.CSS.TryParse(style, out Dictionary<string, SVG.CSS> styles))
                        {
                            // The query yields each element once for every attribute it has whose
                            // local name is "class".
                            foreach (var attrib in doc.Descendants().SelectMany(X => X.Attributes(), ((X, Y) => new { X, Y })).Where(a => a.Y.Name.LocalName.ToLower() == "class").Select(a => a.X))
                            {
                                var classes = attrib.Attributes().Where(x => x.Name.LocalName.ToLower() == "class").FirstOrDefault()?.Value;
                                if (!String.IsNullOrWhiteSpace(classes))
                                {
                                    SVG.CSS style2 = null;
                                    // The whole class attribute value becomes one selector key. So
                                    // class="a" looks up ".a", while class="a b" looks up ".a b"
                                    // and matches only a rule stored under that exact key.
                                    if (styles.TryGetValue("." + classes, out style2))
                                    {
                                        // An existing inline style is parsed and combined with the
                                        // class rule through Merge. Only the first entry of the
                                        // parsed result is used.
                                        if (attrib.Attributes().Where(x => x.Name.LocalName.ToLower() == "style").Any())
                                        {
                                            Dictionary<string, SVG.CSS> dicStyle2;
                                            if (SVG.CSS.TryParse(attrib, out dicStyle2))
                                            {
                                                var style3 = dicStyle2.First().Value;
                                                style2 = style2.Merge(style3);
                                            }
                                        }
                                        // The class attribute is dropped and the combined rules
                                        // are written back as one inline style. After this step,
                                        // the visibility pass only has to read style attributes.
                                        attrib.SetAttributeValue("class", null );
                                        attrib.SetAttributeValue("style", style2.ToString(SVG.eStyleType.Inline));
                                    }
                                }
                            }
                            // The stylesheet element is removed only after every class reference
                            // has been inlined.
                            style.Remove();
                        }

                        // This lazy query selects elements that carry a style attribute, including
                        // those written by the inlining step above.
                        var elements = doc.Descendants().SelectMany(X => X.Attributes(), ((X, Y) => new { X, Y })).Where(a => a.Y.Name.LocalName.ToLower() == "style").Select(a => a.X);

                        var toremove = new List<XElement>();
                        foreach (var element in elements)
                        {
                            var Style = element.Attributes().Where(x => x.Name.LocalName.ToLower() == "style").FirstOrDefault();

                            // no style --> skip
                            if (Style == null)
                                continue;

                            var css = SVG.CSS.Parse(Style.Value);

                            // css empty --> skip
                            if (css == null)
                                continue;

                            bool opacityZero = false;
                            bool fillNone = false;
                            bool fillOpacityZero = false;
                            bool strokeNone = false;
                            bool strokeWidthZero = false;
                            bool strokeOpacityZero = false;

                            String value;

                            try
                            {
                                // Each flag marks one way of being invisible. Numbers are read
                                // with Single.Parse in en-US, so a value it cannot read, such as
                                // one with a unit suffix, throws. The rethrow below lets that
                                // exception leave Task.Run and reach the outer catch, which logs
                                // and rethrows it.
                                if (css.TryGetValue("opacity", out value))
                                {
                                    opacityZero = (Single.Parse(value, _cultureEnUs) == 0);
                                }

                                if (css.TryGetValue("fill", out value))
                                {
                                    if (value.ToLower() =="none")
                                        fillNone = true;
                                    else 
                                    {
                                        SKColor color;
                                        // A colour with alpha 0 counts the same as none. A colour
                                        // that SKColor.TryParse cannot read leaves the flag false,
                                        // so the element is treated as visible.
                                        if (SKColor.TryParse(value, out color))
                                            fillNone = (color.Alpha == 0);                                        
                                    }
                                }

                                if (css.TryGetValue("fill-opacity", out value))
                                {
                                    fillOpacityZero = Single.Parse(value, _cultureEnUs) == 0;
                                }

                                if (css.TryGetValue("stroke", out value))
                                {
                                    if (value.ToLower() == "none")
                                        strokeNone = true;
                                    else
                                    {
                                        SKColor color;
                                        if (SKColor.TryParse(value, out color))
                                            strokeNone = (color.Alpha == 0);
                                    }
                                }

                                if (css.TryGetValue("stroke-width", out value))
                                {
                                    strokeWidthZero = Single.Parse(value, _cultureEnUs) == 0;
                                }

                                if (css.TryGetValue("stroke-opacity", out value))
                                {
                                    strokeOpacityZero = Single.Parse(value, _cultureEnUs) == 0;
                                }

                                // An element is removed when it is fully transparent, or when both
                                // its fill and its stroke are invisible. Removing the element also
                                // drops all of its children, so a group whose children may set
                                // their own fill or stroke is removed only when transparent.
                                if (opacityZero || (!element.HasElements && (fillNone || fillOpacityZero) && (strokeNone || strokeOpacityZero || strokeWidthZero)))
                                    toremove.Add(element);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                            
                        }

                        // Elements are removed only after the loop, so the tree is not changed
                        // while the lazy Descendants query is still walking it.
                        while (toremove.Count > 0)
                        {
                            toremove[0].Remove();
                            toremove.RemoveAt(0);
                        }

                        using (MemoryStream Destination = new MemoryStream())
                        {
                            // The output is UTF-8 without a byte order mark. The writer is flushed
                            // and its stream rewound so that SKSvg.Load reads the whole document
                            // from the start.
                            XmlTextWriter xmlWriter = new XmlTextWriter(Destination, new UTF8Encoding(false));
                            doc.Save(xmlWriter);
                            xmlWriter.Flush();
                            xmlWriter.BaseStream.Position = 0;
                            // Loads the cleaned document into this instance's SKSvg, which is what
                            // Picture and every rendering method use.
                            svg.svgVektor.Load(xmlWriter.BaseStream);
                        }
                        doc = null;
                    }
                }
                );
                
                return svg;
            }
            catch (Exception ex)
            {
                _Log.Error(ex);
                throw;
            }
            finally
            {
            }
        }
        
        SKSvg svgVektor = new SKSvg();
        /// <summary>
        /// Created on the first getAsImageSource call. It maps the combined colour and size key to
        /// encoded PNG bytes.
        /// </summary>
        Dictionary<uint, byte[]> ImageSourceCache = null;

        public GrafikSymbol()
        {
        }

        public SKPicture Picture
        {
            get
            {
                return svgVektor.Picture;
            }
        }

        /// <summary>
        /// Maps picture coordinates to map coordinates. It scales by 0.001, shifts by half the
        /// scaled canvas so the picture's centre sits at the origin, then moves to GrafikPunkt. For
        /// example, a 1000×500 canvas becomes 1×0.5 and is shifted by (-0.5, -0.25), so it ends up
        /// centred on the point.
        /// </summary>
        public SKMatrix getTransformMatrix(SKPoint GrafikPunkt)
        {
            float faktor = 0.001F;
            SKMatrix scaleMatrix = SKMatrix.CreateScale(faktor, faktor, 0, 0);
            SKMatrix translateCenter = SKMatrix.CreateTranslation((svgVektor.CanvasSize.Width * faktor) / 2 * -1, (svgVektor.CanvasSize.Height * faktor) / 2 * -1);
            SKMatrix moveToPosition = SKMatrix.CreateTranslation(GrafikPunkt.X, GrafikPunkt.Y);
            
            SKMatrix transform;
            transform = scaleMatrix.PostConcat(translateCenter);
            transform = transform.PostConcat(moveToPosition);
            return transform;
        }

        /// <summary>
        /// Pairs the shared picture with the placement matrix for this point. The picture itself is
        /// passed along as is, not re-rendered.
        /// </summary>
        public GrafikSymbolTransformed GetGrafikSymbolTransformed(SKPoint GrafikPunkt)
        {
            return new GrafikSymbolTransformed(svgVektor.Picture, getTransformMatrix(GrafikPunkt));
        }

        /// <summary>
        /// size is in device-independent units. The bitmap side is size times the main display's
        /// density, and a size of 0 is rejected.
        /// </summary>
        public ImageSource getAsImageSource(uint size, Klassen.eSVGColor color = Klassen.eSVGColor.farbig)
        {
            byte[] buffer; 
            if (size == 0)
                throw new ArgumentException("width darf nicht 0 sein.");

            // The key adds the colour value to size multiplied by a power of ten taken from
            // Funktionen.IntLength(key). Both inputs therefore enter the cache key.
            uint key = (uint)color;
            key += (uint)Math.Pow(10d, Klassen.Funktionen.IntLength(key))* size;

            if (ImageSourceCache == null)
                ImageSourceCache = new Dictionary<uint, byte[]>();

            // On a cache hit nothing is rendered. The stream factory creates a new MemoryStream
            // over the cached bytes each time it is called, so every read starts at the beginning.
            if (ImageSourceCache.TryGetValue(key,out buffer))
            {
                return ImageSource.FromStream(() =>
                {
                    var stream = new MemoryStream(buffer);
                    stream.Seek(0, SeekOrigin.Begin);
                    return stream;
                });
            }

            double thedensity = DeviceDisplay.MainDisplayInfo.Density;

            var maxwidth = Math.Max(svgVektor.CanvasSize.Width, svgVektor.CanvasSize.Height);



            // The bitmap is a square of size×density; the scale fits the longer side into it.
            float width = (int)(size * thedensity);
            float scale =  width / (float)maxwidth;
            // For example, size 24 at density 2 gives a 48-pixel square, and a 96×48 canvas then
            // gets a scale of 48/96 = 0.5.
            var matrix = SKMatrix.CreateScale(scale, scale);
            var matrix2 = SKMatrix.CreateTranslation(0,0);

            // Shifts the picture by half the difference between the longer side and the shorter
            // side (in picture units, before the scale) to centre it along the shorter axis.
            if (svgVektor.CanvasSize.Width / svgVektor.CanvasSize.Height > 1)
            {
                var myheight = maxwidth;
                var currentheight = svgVektor.CanvasSize.Height;
                var difference = myheight - currentheight;
                // Continuing the example, a 96×48 canvas has a difference of 48. The picture moves
                // down 24 picture units, which is 12 pixels after scaling, leaving equal 12-pixel
                // bands above and below. A square canvas takes neither branch and is not shifted.
                matrix2 = SKMatrix.CreateTranslation(0, (float)(difference / 2));
            }
            else if (svgVektor.CanvasSize.Width / svgVektor.CanvasSize.Height < 1)
            {
                var myheight = maxwidth;
                var currentwidth = svgVektor.CanvasSize.Width;
                var difference = myheight - currentwidth;
                matrix2 = SKMatrix.CreateTranslation((float)(difference / 2), 0 );
            }


            // Concat(matrix, matrix2) applies matrix2 first. The centring shift is therefore given
            // in picture units and is scaled together with the picture.
            var matrix3 = SKMatrix.Concat(matrix, matrix2);
            using (SKBitmap svgBitmap = new SKBitmap((int)(size * thedensity), (int)(size * thedensity), false))
            {

                using (SKCanvas sKCanvas = new SKCanvas(svgBitmap))
                {
                    using (SKPaint paint = new SKPaint())
                    {
                        
                        // hell and dunkel use SrcIn to replace every drawn colour with the theme
                        // text colour while keeping the picture's alpha. farbig and any other
                        // value draw the original colours.
                        switch (color)
                        {
                            case Klassen.eSVGColor.hell:
                                paint.ColorFilter = SKColorFilter.CreateBlendMode(SKColor.Parse(Konstanten.Farben.TextFarbeHell.ToHex()), SKBlendMode.SrcIn);
                                break;
                            case Klassen.eSVGColor.dunkel:
                                paint.ColorFilter = SKColorFilter.CreateBlendMode(SKColor.Parse(Konstanten.Farben.TextFarbeDunkel.ToHex()), SKBlendMode.SrcIn);
                                break;
                            default:
                                break;
                        }
                        sKCanvas.DrawPicture(svgVektor.Picture, ref matrix3, paint);
                        
                    }

                    sKCanvas.Flush();
                    sKCanvas.Save();

                    // create an image to encode the PNG to it
                    using (var sKImage = SKImage.FromBitmap(svgBitmap))
                    {
                        // The PNG bytes are copied into an array and stored under the key. They
                        // are served through the same kind of stream factory as a cache hit.
                        using (var data = sKImage.Encode(SKEncodedImageFormat.Png, 80))
                        {
                            var aa = data.AsSpan().ToArray();
                            ImageSourceCache.Add(key, aa);
                            return ImageSource.FromStream(() =>
                            {
                                var stream = new MemoryStream(aa);
                                stream.Seek(0, SeekOrigin.Begin);
                                return stream;
                            });
                        }
                    }
                }
            }
        }
    }
}
