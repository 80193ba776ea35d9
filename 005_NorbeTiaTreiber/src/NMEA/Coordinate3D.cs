using System;

namespace NorbeTia.Treiber.NMEA
{
    /// <summary>
    /// 3D Positionsangabe
    /// </summary>


    public class Coordinate3D : Coordinate
    {

        /// <summary>
        /// Z Anteil
        /// </summary>
        public double Z { get; set; } = 0.0;


        /// <summary>
        /// Only X and Y are projected to UTM. Z is copied unchanged as the height.
        /// </summary>
        public Coordinate3D ToUTM3D()
        {
            Coordinate KoordinatenUTM = base.ToUTM();
            Coordinate3D P3dUTM = new Coordinate3D
            {
                X = KoordinatenUTM.X,
                Y = KoordinatenUTM.Y,
                Z = Z
            };

            return P3dUTM;
        }

        /// <summary>
        /// Horizontal distance only, with Z ignored, as EpochenUtmKoordinate3D.GetDestinceTo.
        /// </summary>
        public double GetDestinceTo(Coordinate3D koordinate)
        {
            return Math.Sqrt(Math.Pow(X - koordinate.X, 2) + Math.Pow(Y - koordinate.Y, 2));
        }


    }
}
