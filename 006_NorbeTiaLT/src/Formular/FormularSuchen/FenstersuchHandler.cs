/*
 * Search box handler that passes the confirmed query to the form's search through the
 * iFensterSuche interface, keeping the typed term in the box.
 */
using IXRITRA.XF.Controls;
using Microsoft.VisualStudio.Threading;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace NorbeTiaLT.Formular.FormularSuchen
{
    public class FenstersuchHandler : SearchHandler
    {
        iFensterSuche Parent;
        /// <summary>
        /// The search box shows the given placeholder.
        /// </summary>
        public FenstersuchHandler(string Placeholder, iFensterSuche frmAuftrag)
        {
            Parent = frmAuftrag;
            SearchBoxVisibility = SearchBoxVisibility.Expanded;
            IsSearchEnabled = true;
            ShowsResults = false;
            this.Placeholder = Placeholder;
            FontFamily = GsControls.GetFontFamily(eFont.Light);
            FontSize = GsControls.GetNamedSize(NamedSize.Medium, typeof(Entry));
        }
        protected override void OnQueryConfirmed()
        {
            // The search runs through the app's JoinableTaskFactory, because OnQueryConfirmed
            // itself cannot be awaited.
            var task = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                // The query is saved before the search and written back after it, so the box still
                // shows the confirmed term if the search changes Query.
                string Suchbegriff = Query;
                await StarteSucheAsync(Suchbegriff);
                Query = Suchbegriff;
            });
        }

        /// <summary>
        /// Public, so the same search can also be started from code rather than only from the
        /// search box.
        /// </summary>
        public async Task StarteSucheAsync(string Suchbegriff)
        {
            await Parent.StarteSucheAsync(Suchbegriff);
        }
    }
}
