/*
 * Wraps the single shared GsTouchCanvasView in a page. Whenever the parent page reappears, it
 * reattaches the view.
 */
using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.Klassen;
using SkiaSharp;
using System;
using Xamarin.Forms;

namespace NorbeTiaLT.KartenZeichnen
{
    public class GsGrafik : ContentView
    {
        private Page _ElternFenster;

        public GsGrafik(Page parent)
        {
            _ElternFenster = parent;
            this.Content = GsTouchCanvasView.Current;
            _ElternFenster.Appearing += _ElternFenster_Appearing;
        }

        private void _ElternFenster_Appearing(object sender, EventArgs e)
        {
            // Setting Content to null first forces the shared view to be assigned again, even
            // though the reference has not changed.
            this.Content = null;
            this.Content = GsTouchCanvasView.Current;
        }

        public GsTouchCanvasView Karte
        {
            get
            {
                return GsTouchCanvasView.Current;
            }
        }
    }
}
