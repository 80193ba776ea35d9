/*
 * Contract for map tools that can be shown or hidden, carry a binding context and supply views
 * above and below the map. GetKartenwerkzeuge fills a shared static list with six tools on the
 * first call and returns that same list afterwards. Three of the tools are new instances and three
 * are the tools' Current instances.
 */
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Absteckung.Linien;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Absteckung.Punkte;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Bogenschnitt;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Linienerfassung;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Messungsübersicht;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.PunktMessen;
using IXRITRA.Logging;
using Serilog;
using SkiaSharp;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge
{
    public interface IAktivKartenWerkzeug
    {
        private static List<IAktivKartenWerkzeug> _KartenWerkzeuge = new List<IAktivKartenWerkzeug>();
        /// <summary>
        /// The list is filled only while it is empty. Callers get the shared list itself, so if it
        /// is emptied, the next call rebuilds it.
        /// </summary>
        public static List<IAktivKartenWerkzeug> GetKartenwerkzeuge()
        {
            if (_KartenWerkzeuge.Count == 0)
            {
                _KartenWerkzeuge.Add(new KartenWerkzeugNächsterBerechnungsschrittMessung());

                _KartenWerkzeuge.Add(new GrafikBasisWerkzeugLiveLinienAbsteckung());

                _KartenWerkzeuge.Add(new GrafikBasisWerkzeugLivePunktAbsteckung());

                _KartenWerkzeuge.Add(GrafikBasisWerkzeugLinienErfassung.Current);

                _KartenWerkzeuge.Add(GrafikBasisWerkzeugBogenschnitt.Current);

                _KartenWerkzeuge.Add(GrafikBasisMessungsübersicht.Current);
            }

            return _KartenWerkzeuge;
        }
        bool Sichtbar { get; set; }

        object BindingContext
        {
            get;
            set;
        }

        Xamarin.Forms.View TopControl { get; set; }
        Xamarin.Forms.View BottomControl { get; set; }
    }
}
