using System;
using IXRITRA.XF.Controls;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using static NorbeTiaLT.Klassen.Konstanten;

namespace NorbeTiaLT.Formular.FormularAllgemein
{
    /// <summary>
    /// Shows a QR code (e.g. the QR code exchange's "GsQrCode;GMLTE;..." of the settings export)
    /// with a hint text above it, for another device to scan; ShowDialogAsync returns when the
    /// user closes the page.
    /// </summary>
    internal class FormularQrCodeAnzeige : GsStandardContentPage
    {
        private readonly BitMatrix _matrix;

        public FormularQrCodeAnzeige(string Hinweis, string QrCodeDaten)
        {
            this.BackgroundColor = Farben.FensterHintergrundfarbe;
            this.Title = "QR-Code";
            _matrix = new QRCodeWriter().encode(QrCodeDaten, BarcodeFormat.QR_CODE, 0, 0);

            SKCanvasView canvas = new SKCanvasView() { HeightRequest = 300, WidthRequest = 300, HorizontalOptions = LayoutOptions.Center };
            canvas.PaintSurface += Canvas_PaintSurface;

            Button btnSchließen = new Button() { Text = Texte.AllgemeinOK };
            btnSchließen.Clicked += (s, e) => this.DialogResult = true;

            this.Content = new StackLayout()
            {
                Padding = 10,
                Children =
                {
                    new Label() { Text = Hinweis, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center },
                    canvas,
                    btnSchließen
                }
            };
        }

        private void Canvas_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.White);
            // A quiet zone of four modules around the code, as scanners expect.
            int module = Math.Max(1, Math.Min(e.Info.Width, e.Info.Height) / (_matrix.Width + 8));
            int rand = (Math.Min(e.Info.Width, e.Info.Height) - module * _matrix.Width) / 2;
            using (SKPaint schwarz = new SKPaint() { Color = SKColors.Black, IsAntialias = false })
            {
                for (int y = 0; y < _matrix.Height; y++)
                    for (int x = 0; x < _matrix.Width; x++)
                        if (_matrix[x, y])
                            canvas.DrawRect(rand + x * module, rand + y * module, module, module, schwarz);
            }
        }
    }
}
