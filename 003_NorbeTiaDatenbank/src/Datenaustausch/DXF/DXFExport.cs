/*
 * Writes a DXF point and a text label for each numbered point that has a position with ALT 0 in
 * the requested LST, a height with ALT 0 and a calculation step in one of the project's
 * calculations. Points, heights, calculations and steps are all read through the project's
 * repositories. The whole document is built in memory first and saved at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NorbeTia.Datenbank;
using NorbeTia.Datenbank.Compilerwerweiterung;
using NorbeTia.Datenbank.Projekt;

using netDxf;
using netDxf.Entities;

namespace NorbeTia.Datenbank.Datenaustausch.DXF {
    public class DXFExport : IFileExport {
        private readonly Projekt.Projekt Projekt;

        public string Postfix { get; set; } = "";
        public DXFExport(NorbeTia.Datenbank.Projekt.Projekt Projekt) {
            this.Projekt = Projekt;
        }

        public string FileExtension { get => ".DXF"; }

        /// <summary>
        /// Ziel is the output path, and LST selects the positions to export by plain string
        /// equality.
        /// </summary>
        public async Task ExportAsync(string Ziel, string LST)
        {
            DxfDocument dxf = new DxfDocument();
            List<Berechnung> lstBerechnungen = await Projekt.Berechnungen.GetAllAsync();

            List<Punkt> punkte = await Projekt.Punkte.GetAllAsync();
            foreach (Punkt punkt in punkte)
            {
                if (punkt.PNR != null)
                {
                    foreach (Lage lage in punkt.Lagen)
                    {
                        if (lage.ALT == 0 && lage.LST == LST)
                        {
                            // Heights are reloaded for every matching position, not once per
                            // point.
                            List<Hoehe> hoehen = await Projekt.Hoehen.GetAsync(punkt);
                            foreach (Hoehe hoehe in hoehen)
                            {
                                if (hoehe.ALT == 0)
                                {
                                    Berechnungsschritt? berechnungsschritt = null;
                                    // Calculations are searched in list order and the first step
                                    // found for this point number wins. Without a step, this
                                    // height is skipped and the next one is tried.
                                    foreach (Berechnung berechnung in lstBerechnungen)
                                    {
                                        berechnungsschritt = (await Projekt.Berechnungsschritte.GetAllByPNR(berechnung, punkt.PNR)).FirstOrDefault();
                                        if (berechnungsschritt != null) break;
                                    }

                                    if (berechnungsschritt != null)
                                    {
                                        netDxf.Entities.Point dxfp = new netDxf.Entities.Point();
                                        // Coordinates are rounded to 3 decimals. East (Y) goes on
                                        // the DXF x axis, as in the Agisoft CSV export.
                                        dxfp.Position = new Vector3(lage.Y.AlsDouble(3), lage.X.AlsDouble(3), hoehe.Z.AlsDouble(3));

                                        // The label is placed at the point's own position with a
                                        // text height of 10.
                                        netDxf.Entities.Text dxfT = new Text(punkt.PNR, dxfp.Position, 10);

                                        dxf.Entities.Add(dxfp);
                                        dxf.Entities.Add(dxfT);
                                        // At most one height with a calculation step is drawn per
                                        // matching position.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Save is synchronous, so it runs in Task.Run to keep the awaiting caller's thread
            // free.
            await Task.Run(() =>
            {
                dxf.Save(Ziel);
            });
        }
    }
}
