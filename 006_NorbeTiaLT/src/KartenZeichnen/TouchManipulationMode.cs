using Xamarin.Forms;

namespace NorbeTiaLT.KartenZeichnen
{
    /// <summary>
    /// Describes which gesture manipulation the map applies to pinch and pan input.
    /// </summary>
    public enum TouchManipulationMode
    {
        /// <summary>
        /// No manipulation is occurring
        /// </summary>
        None,
        /// <summary>
        /// Manipulation is panning/translating
        /// </summary>
        PanOnly,
 
        /// <summary>
        /// Manipulation is scaling equally in both horizontal and vertical directions
        /// </summary>
        IsotropicScale,
        
        /// <summary>
        /// Manipulation is scaling differently between horizontal and vertical directions
        /// </summary>
        AnisotropicScale,
        
        /// <summary>
        /// Manipulation is both scaling and rotating.
        /// Rotation is accomplished by using only one finger as the center point, and moving the other.
        /// </summary>
        ScaleRotate,
        
        /// <summary>
        /// Manipulation is both scaling and rotating.
        /// Rotation is accomplished by using two fingers to move, and calculating the angle between them
        /// </summary>
        ScaleDualRotate,
        
        /// <summary>
        /// Manipulation is scaling, but unknown if equally in both horizontal and vertical directions
        /// </summary>
        Scale,
    }
}
