/*
 * Wraps a private StackLayout with the window background colour inside a ScrollView. Views passed
 * to AddChildren stack and scroll inside it.
 */
using static NorbeTiaLT.Klassen.Konstanten;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorbeTiaLT.Controls
{
    public class GsScrollableStackLayout : ScrollView
    {
        private StackLayout pnl;

        public GsScrollableStackLayout()
        {
            pnl = new StackLayout();
            pnl.BackgroundColor = Farben.FensterHintergrundfarbe;
            Content = pnl;
        }

        public void AddChildren(View v)
        {
            pnl.Children.Add(v);
        }
    }
}
