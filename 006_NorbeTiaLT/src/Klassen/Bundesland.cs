/*
 * Defines the sixteen German states as static instances, each with a two-letter code (Kürzel) and
 * a display name. It also builds the list of WMS map services offered for a state. GetWMS_Dienste
 * always returns three entries shared by all states, followed by extra services only for the codes
 * NW and RP. Every call creates a new list and new service objects.
 */
using NorbeTiaLT.KartenZeichnen.WMS;
using System.Collections.Generic;

namespace NorbeTiaLT.Klassen
{
    /// <summary>
    /// Bundesländer
    /// https://de.wikipedia.org/wiki/ISO_3166-2:DE
    /// </summary>
    public class Bundesland
    {
        /// <summary>
        /// Brandenburg
        /// </summary>
        public static Bundesland Brandenburg = new Bundesland("BB", "Brandenburg");

        /// <summary>
        /// Berlin
        /// </summary>
        public static Bundesland Berlin = new Bundesland("BE", "Berlin");

        /// <summary>
        /// Baden – Württemberg
        /// </summary>
        public static Bundesland Baden_Württemberg = new Bundesland("BW", "Baden-Württemberg");

        /// <summary>
        /// Bayern
        /// </summary>
        public static Bundesland Bayern = new Bundesland("BY", "Bayern");

        /// <summary>
        /// Freie Hansestadt Bremen
        /// </summary>
        public static Bundesland Bremen = new Bundesland("HB", "Bremen");

        /// <summary>
        /// Hessen
        /// </summary>
        public static Bundesland Hessen = new Bundesland("HE", "Hessen");

        /// <summary>
        /// Freie Hansestadt Hamburg
        /// </summary>
        public static Bundesland Hamburg = new Bundesland("HH", "Hamburg");

        /// <summary>
        /// Mecklenburg – Vorpommern
        /// </summary>
        public static Bundesland Mecklenburg_Vorpommern = new Bundesland("MV", "Mecklenburg-Vorpommern");

        /// <summary>
        /// Niedersachsen
        /// </summary>
        public static Bundesland Niedersachsen = new Bundesland("NI", "Niedersachsen");

        /// <summary>
        /// Nordrhein-Westfalen
        /// </summary>
        public static Bundesland Nordrhein_Westfalen = new Bundesland("NW", "Nordrhein-Westfalen");

        /// <summary>
        /// Rheinland-Pfalz
        /// </summary>
        public static Bundesland Rheinland_Pfalz = new Bundesland("RP", "Rheinland-Pfalz");

        /// <summary>
        /// Schleswig-Holstein
        /// </summary>
        public static Bundesland Schleswig_Holstein = new Bundesland("SH", "Schleswig-Holstein");

        /// <summary>
        /// Saarland
        /// </summary>
        public static Bundesland Saarland = new Bundesland("SL", "Saarland");

        /// <summary>
        /// Freistaat Sachsen
        /// </summary>
        public static Bundesland Sachsen = new Bundesland("SN", "Sachsen");

        /// <summary>
        /// Sachsen-Anhalt
        /// </summary>
        public static Bundesland Sachsen_Anhalt = new Bundesland("ST", "Sachsen-Anhalt");

        /// <summary>
        /// Thüringen
        /// </summary>
        public static Bundesland Thüringen = new Bundesland("TH", "Thüringen");

        /// <summary>
        /// Bezeichnung
        /// </summary>
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Kürzel
        /// </summary>
        public string Kürzel { get; set; }

        /// <summary>
        /// Gibt die WMS Datenserver zurück
        /// </summary>
        /// <returns></returns>
        public List<BaseWms> GetWMS_Dienste()
        {
            var erg = new List<BaseWms>();
            // The LeererWmsDienst entry is always added first, so index 0 of the list holds it for
            // every state.
            erg.Add(WmsDienst.LeererWmsDienst());
            // This entry uses a WmsDienst overload with one more string argument than the other
            // calls. The other calls pass three strings, a float, a bool and a format string such
            // as "jpeg" or "png".
            erg.Add(new WmsDienst("https://sgx.geodatenzentrum.de/wms_basemapde", "https://basemap.de/dienste/wms_capabilities_web_raster.xml", "de_basemapde_web_raster_farbe", "BRD basemap.de Web Raster",1f, true, "jpeg"));
            erg.Add(new WmsDienst("https://osm-demo.wheregroup.com/service", "osm", "OpenStreetMap", 1f, true, "jpeg"));

            // The code is matched exactly and case-sensitively. States other than NW and RP, or a
            // code changed through the public setter, get only the three shared entries.
            switch (Kürzel)
            {
                case "NW":
                    // In both state-specific blocks, the Luftbild entry is added first with
                    // "jpeg", and the Alkis entry second with "png".
                    erg.Add(new WmsDienst("https://www.wms.nrw.de/geobasis/wms_nw_dop", "nw_dop_rgb", "NRW Luftbild", 1f, true, "jpeg"));
                    erg.Add(new WmsDienst("https://www.wms.nrw.de/geobasis/wms_nw_alkis", "adv_alkis_flurstuecke", "NRW Alkis", 1f, true, "png"));
                    break;

                case "RP":
                    erg.Add(new WmsDienst("https://geo4.service24.rlp.de/wms/rp_dop20.fcgi?", "WMS_RP_DOP20", "RP Luftbild", 1f, true, "jpeg"));
                    erg.Add(new WmsDienst("https://geo5.service24.rlp.de/wms/liegenschaften_rp.fcgi?", "WMS_RP_ALKIS_Liegenschaften", "RP Alkis", 1f, true, "png"));
                    break;
            }
            // For example, Kürzel "RP" gives five entries: the LeererWmsDienst entry, the two
            // shared services, then the two RP services in that order. "BY" gives three.
            return erg;
        }

        /// <summary>
        /// Erstellt ein neues Objekt
        /// </summary>
        /// <param name="Kürzel">Kürzel</param>
        /// <param name="Bezeichnung">Bezeichnung</param>
        public Bundesland(string Kürzel, string Bezeichnung)
        {
            // The constructor takes the code first and the name second, matching the order used in
            // the static field initialisers above.
            this.Bezeichnung = Bezeichnung;
            this.Kürzel = Kürzel;
        }
    }
}
