/*
 * Builds the list of tools for the map's tool picker. Five tools are collected and sorted by their
 * Bezeichnung. Three list and photo tools are then put in front in a fixed order. Each entry is
 * the shared instance returned by its Current property, and the caller starts the chosen one
 * through StartAsync.
 */
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Bogenschnitt;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Linienerfassung;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Messungsübersicht;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.ProjektFotos;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Punkteingabe;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Punktliste;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Baumerfassung;
namespace NorbeTiaLT.KartenZeichnen.Werkzeuge
{
    public interface IWerkzeugImButtonAnzeigen
    {
        string Bezeichnung { get; }

        Task<bool> StartAsync();

        /// <summary>
        /// The result is a new list on every call, but its entries are the same shared instances
        /// each time, so state kept inside a tool survives between picks.
        /// </summary>
        public static List<IWerkzeugImButtonAnzeigen> GetWerkzeuge()
        {
            List<IWerkzeugImButtonAnzeigen> lstWerkzeuge = new();
            lstWerkzeuge.Add(GrafikBasisWerkzeugLinienErfassung.Current);
            lstWerkzeuge.Add(GrafikBasisMessungsübersicht.Current);
            lstWerkzeuge.Add(WerkzeugPunkteingabe.Current);
            lstWerkzeuge.Add(GrafikBasisWerkzeugBogenschnitt.Current);
            lstWerkzeuge.Add(WerkzeugBaumerfassung.Current);

            #region Einsortieren

            // OrderBy uses the default string comparer, so the order follows culture-aware
            // comparison of the labels. Equal labels keep their insertion order, because OrderBy
            // is a stable sort.
            lstWerkzeuge = lstWerkzeuge.OrderBy(x => x.Bezeichnung).ToList();

            #endregion

            // The inserts come after sorting so these three entries stay at positions 0, 1 and 2
            // whatever their labels are.
            lstWerkzeuge.Insert(0, WerkzeugProjektFotos.Current);
            lstWerkzeuge.Insert(1, WerkzeugNeuPunktlisteAnzeigen.Current);
            lstWerkzeuge.Insert(2, WerkzeugAltPunktlisteAnzeigen.Current);
            return lstWerkzeuge;
        }
    }
}
