using NorbeTiaLT.KartenZeichnen;
using Xamarin.Forms;

namespace NorbeTiaLT
{
    public partial class StartShell
    {
        partial void KartenRouteRegistrieren()
        {
            Routing.RegisterRoute("karte", typeof(FormularKarte));
        }
    }
}
