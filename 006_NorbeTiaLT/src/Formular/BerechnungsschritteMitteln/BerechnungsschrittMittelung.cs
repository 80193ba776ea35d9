/*
 * Builds an averaging view model over a list of calculation steps: each step is wrapped in an item
 * with a Mitteln flag, and toggling any flag recomputes everything. NeuMitteln averages Y, X and Z
 * over the selected steps that have coordinates. It finds the largest horizontal spread between
 * any two selected steps and compares the mean with an optional old position and height. It then
 * writes each selected step's residual against the mean back onto its item as text. Items locate
 * their own 1-based position through the averaging object held by FormularPunkteMitteln.Current,
 * so that object must be this instance for Position and Bezeichnung to be right.
 */
using NorbeTia.Datenbank.Projekt;
using IXRITRA.Funktionen.MVVM;
using IXRITRA.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace NorbeTiaLT.Formular.BerechnungsschritteMitteln
{
    public class BerechnungsschrittMittelung : gsBindableBase
    {

        private Serilog.ILogger Log = App.Log.ForContext<BerechnungsschrittMittelung>();

        Lage AltLage;
        Hoehe AltHoehe;

        /// <summary>
        /// Rejects an old position or height whose ALT is 0. Steps with Punktcode e_UmsMessung
        /// start selected and all others start deselected. Mitteln is set before the handler is
        /// attached, so construction never runs NeuMitteln, and the means and texts keep their
        /// defaults until something calls it.
        /// </summary>
        public BerechnungsschrittMittelung(List<Berechnungsschritt> lstSchritte, Lage AltLage, Hoehe AltHoehe)
        {
            if (AltLage != null && AltLage.ALT == 0) throw new Exception("Wenn eine Alt-Lage angegeben ist, dann muss diese eine ALT-Lage sein");
            if (AltHoehe != null && AltHoehe.ALT == 0) throw new Exception("Wenn eine Alt-AltHoehe angegeben ist, dann muss diese eine ALT-AltHoehe sein");

            this.AltLage = AltLage;
            this.AltHoehe = AltHoehe;

            lstItems = new List<BerechnungsschrittMittelungItem>();
            foreach (Berechnungsschritt schritt in lstSchritte)
            {
                BerechnungsschrittMittelungItem itm2 = new BerechnungsschrittMittelungItem(schritt);
                if (itm2.Schritt.Punktcode == ePunktcode.e_UmsMessung)
                    itm2.Mitteln = true;
                else
                    itm2.Mitteln = false;
                
                itm2.PropertyChanged += Itm2_PropertyChanged;
                
                lstItems.Add(itm2);
            }

        }

        /// <summary>
        /// Only a change of Mitteln triggers a full recalculation; changes to v1–v3 made by
        /// NeuMitteln itself do not, so there is no feedback loop.
        /// </summary>
        private void Itm2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BerechnungsschrittMittelungItem.Mitteln))
            {
                NeuMitteln();
            }
        }

        public List<BerechnungsschrittMittelungItem> lstItems { get; }

        #region " D  i  f  f "

        private string _dY;
        public string DY
        {
            get { return _dY; }
            set
            {
                SetProperty(ref _dY, value);
            }
        }

        private string _dX;
        public string DX
        {
            get { return _dX; }
            set
            {
                SetProperty(ref _dX, value);
            }
        }

        private string _dZ;
        public string DZ
        {
            get { return _dZ; }
            set
            {
                SetProperty(ref _dZ, value);
            }
        }

        private string _dS;
        public string DS
        {
            get { return _dS; }
            set
            {
                SetProperty(ref _dS, value);
            }
        }

        #endregion

        #region " M  i  t  t  e  l  "

        private decimal _MittelY;
        public decimal MittelY
        {
            get { return _MittelY; }
            set
            {
                SetProperty(ref _MittelY, value);
            }
        }


        private decimal _MittelX;
        public decimal MittelX
        {
            get { return _MittelX; }
            set
            {
                SetProperty(ref _MittelX, value);
            }
        }

        private decimal _MittelZ;
        public decimal MittelZ
        {
            get { return _MittelZ; }
            set
            {
                SetProperty(ref _MittelZ, value);
            }
        }

        #endregion

        #region " A  b  w  e  i  c  h  u  n  g "

        private string _AbweichungsText;
        public string AbweichungsText
        {
            get { return _AbweichungsText; }
            set
            {
                SetProperty(ref _AbweichungsText, value);
            }
        }

        #endregion


        /// <summary>
        /// A selected step without both Y and X is left out of every mean and every spread, even
        /// though it stays selected.
        /// </summary>
        public List<BerechnungsschrittMittelungItem> GetZumittelendeSchritte()
        {
            return lstItems.Where(x => x.Mitteln == true && x.Schritt.Werte.Y != null && x.Schritt.Werte.X != null).ToList();
        }


        public void NeuMitteln()
        {
            Log.TraceStart();
            List<BerechnungsschrittMittelungItem> lstZumitteln = GetZumittelendeSchritte();
            if (lstZumitteln.Any())
            {
                // Plain decimal arithmetic mean: for selected Y values 10.000 and 10.004, MittelY
                // is 20.004 / 2 = 10.002.
                MittelY = lstZumitteln.Sum(x => x.Schritt.Werte.Y.Value) / lstZumitteln.Count();
                MittelX = lstZumitteln.Sum(x => x.Schritt.Werte.X.Value) / lstZumitteln.Count();
                // Z is averaged over the selected items that have a Z; without any it is 0.
                var mitZ = lstZumitteln.Where(x => x.Schritt.Werte.Z != null).ToList();
                MittelZ = mitZ.Any() ? mitZ.Sum(x => x.Schritt.Werte.Z.Value) / mitZ.Count() : 0;
            }
            else
            {
                // With nothing to average, the means fall back to 0, and the later residual and
                // difference texts are computed against 0.
                MittelY = 0;
                MittelX = 0;
                MittelZ = 0;
            }
            
            
            // Abweichung
            double maxAbweichungsdistanz = 0;
            int max1 = 0;
            int max2 = 0;
            // Compares every ordered pair, so each pair is seen twice. Because the test is
            // strictly greater, the first pair reaching the maximum keeps its positions. For three
            // selected steps where steps 1 and 3 are 0.012 apart and that is the largest distance,
            // the text reads "0.012 (1<->3)", in the current culture's N3 format.
            foreach (BerechnungsschrittMittelungItem schrittOwn in lstZumitteln)
            {
                foreach (BerechnungsschrittMittelungItem schrittOther in lstZumitteln)
                {
                    if (schrittOwn == schrittOther) continue;
                    double distance = schrittOwn.DistanzTo(schrittOther);
                    if (distance > maxAbweichungsdistanz)
                    {
                        maxAbweichungsdistanz = distance;
                        max1 = schrittOwn.Position;
                        max2 = schrittOther.Position;
                    }
                }
            }
            // With fewer than two selected steps, or with all of them at the same X/Y, the spread
            // stays 0 and is shown as "-".
            if (maxAbweichungsdistanz > 0)
            {
                AbweichungsText = maxAbweichungsdistanz.ToString("N3") + $" ({max1}<->{max2})";
            }
            else
            {
                AbweichungsText = "-";
            }

            

            // All differences are reset to "-" first so that removing the old position shows no
            // stale values. DS is the horizontal distance sqrt(DX² + DY²), e.g. DX 0.003 and DY
            // 0.004 give 0.005. DZ is filled only when both an old position and an old height
            // exist.
            this.DY = "-";
            this.DX = "-";
            this.DZ = "-";
            this.DS = "-";
            if (AltLage != null)
            {
                this.DX = (AltLage.X - this._MittelX).ToString("N3");
                this.DY = (AltLage.Y - this._MittelY).ToString("N3");
                this.DS = Math.Sqrt( Math.Pow(Convert.ToDouble( AltLage.X - this._MittelX ), 2) + Math.Pow( Convert.ToDouble( AltLage.Y - this._MittelY), 2)).ToString("N3");

                if (AltHoehe != null)
                {
                    this.DZ = (AltHoehe.Z - this._MittelZ).ToString("N3");
                }
            }
            
            // Steps lacking X or Y are skipped entirely and keep their previous texts. Deselected
            // steps get blank residuals. Selected ones get value minus mean for Y (v1), X (v2)
            // and, if present, Z (v3).
            foreach (BerechnungsschrittMittelungItem itm in lstItems.Where(x => x.Schritt.Werte.Y != null && x.Schritt.Werte.X != null).ToArray())
            {
                if (!itm.Mitteln)
                {
                    itm.v1 = String.Empty;
                    itm.v2 = String.Empty;
                    itm.v3 = String.Empty;
                    continue;
                }

                itm.v1 = (itm.Schritt.Werte.Y.Value - MittelY).ToString("N3");
                itm.v2 = (itm.Schritt.Werte.X.Value - MittelX).ToString("N3");
                if (itm.Schritt.Werte.Z != null)
                    itm.v3 = (itm.Schritt.Werte.Z.Value - MittelZ).ToString("N3");
            }
            Log.TraceStop();
        }

    }

    /// <summary>
    /// Wraps one calculation step with its selection flag and the residual texts v1–v3, which
    /// NeuMitteln fills and the list cell binds to.
    /// </summary>
    public class BerechnungsschrittMittelungItem : gsBindableBase
    {

        public BerechnungsschrittMittelungItem(Berechnungsschritt Schritt)
        {
            this.Schritt = Schritt;
        }


        private bool _Mitteln;
        public bool Mitteln
        {
            get { return _Mitteln; }
            set
            {
                SetProperty(ref _Mitteln, value);
            }
        }


        private string _v1;
        public string v1
        {
            get { return _v1; }
            set
            {
                SetProperty(ref _v1, value);
            }
        }
        private string _v2;
        public string v2
        {
            get { return _v2; }
            set
            {
                SetProperty(ref _v2, value);
            }
        }
        private string _v3;
        public string v3
        {
            get { return _v3; }
            set
            {
                SetProperty(ref _v3, value);
            }
        }


        /// <summary>
        /// Shows the 1-based position plus the GNSS time as hours and minutes. It shows "-" when
        /// the step has no time and "?" when there is no step.
        /// </summary>
        public string Bezeichnung
        {
            get
            {
                if (Schritt != null)
                {
                    if (Schritt.Werte.GNSS_DAT != null) return Position.ToString() + " (" + Schritt.Werte.GNSS_DAT.Value.ToString("HH:mm") + ")";
                    else return $"-";
                }
                return $"?";
            }
        }


        /// <summary>
        /// IndexOf returns -1 for an item not in that list, which yields 0 here.
        /// </summary>
        public int Position
        {
            get
            {
                return FormularPunkteMitteln.Current._Mittelung.lstItems.IndexOf(this) + 1;
            }
        }

        /// <summary>
        /// Horizontal distance from X and Y only. The operand order in the Y difference does not
        /// matter because it is squared.
        /// </summary>
        public double DistanzTo(BerechnungsschrittMittelungItem itm)
        {
            return Math.Sqrt(Math.Pow(Convert.ToDouble(this.Schritt.Werte.X - itm.Schritt.Werte.X), 2) + Math.Pow(Convert.ToDouble(itm.Schritt.Werte.Y - this.Schritt.Werte.Y), 2));
        }

        public Berechnungsschritt Schritt { get; set; }

    }

}
