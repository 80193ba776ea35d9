namespace NorbeTia.Treiber.GNSS.EMLID.BTSmart
{
    /// <summary>
    /// RTK-Genauigkeit der Position in Metern (Ost, Nord, Höhe).
    /// </summary>
    public class Accuracy
    {
        public double E { get; set; }
        public double N { get; set; }
        public double U { get; set; }
    }

    /// <summary>
    /// Fehlerkoeffizienten der Neigungskompensation je Meter Stablänge (Ost, Nord, Unten).
    /// </summary>
    public class tilt_info_error
    {
        public double E_coef { get; set; }
        public double N_coef { get; set; }
        public double D_coef { get; set; }
    }
}
