/*
 * Turns finger movements into SkiaSharp transformation matrices for the map view.
 * OneFingerManipulate yields a translation, plus a rotation about the pivot when Mode is
 * ScaleDualRotate and the touch is far enough from the pivot. TwoFingerManipulate yields a
 * rotation and a scale about the pivot, chosen by Mode. Neither method keeps state between calls
 * apart from Mode, so the caller must pass the previous and new touch positions each time and
 * combine the returned matrices. TouchManipulationInfo holds the first, previous and new point of
 * one touch and measures how far it has moved since the first.
 */
using SkiaSharp;
using System;

namespace NorbeTiaLT.KartenZeichnen
{
    /// <summary>
    /// DistanceMoved compares NewPoint with FirstPoint, not with PreviousPoint, so it gives the
    /// total travel since the touch began; for example, first (0,0) and new (3,4) give 5.
    /// </summary>
    class TouchManipulationInfo
    {
        public SKPoint PreviousPoint { get; set; }

        public SKPoint NewPoint { get; set; }

        public SKPoint FirstPoint { get; set; }

        public double DistanceMoved()
        {
            var distance = 0.0;
            var p0 = NewPoint;
            var p1 = FirstPoint;
            distance = Math.Sqrt(Math.Pow(FirstPoint.X - NewPoint.X, 2) + Math.Pow(FirstPoint.Y - NewPoint.Y, 2));

            return distance;
        }
    }

    public class TouchManipulationManager
    {
        #region Methods

        /// <summary>
        /// With None, OneFingerManipulate returns identity; TwoFingerManipulate then returns
        /// identity as well, because no branch changes the matrix.
        /// </summary>
        public TouchManipulationMode Mode { get; set; }

        public SKMatrix OneFingerManipulate(SKPoint prevPoint, SKPoint newPoint, SKPoint pivotPoint)
        {
            if (Mode == TouchManipulationMode.None)
            {
                return SKMatrix.MakeIdentity();
            }

            var inverseMatrix = SKMatrix.MakeIdentity();

            // Plain drag: the matrix is only this translation unless the rotation branch below
            // replaces the vector.
            var vector = newPoint - prevPoint;

            if (Mode == TouchManipulationMode.ScaleDualRotate)
            {
                var oldTouchVector = prevPoint - pivotPoint;
                var newTouchVector = newPoint - pivotPoint;
                // Rotation only starts when both the old and new touch are more than 25 units from
                // the pivot; close to the pivot a tiny move would swing the angle wildly, so
                // nearer touches only translate.
                if (Magnitude(newTouchVector) > 25 && Magnitude(oldTouchVector) > 25)
                {
                    var angle1 = (float)Math.Atan2(oldTouchVector.Y, oldTouchVector.X);
                    var angle2 = (float)Math.Atan2(newTouchVector.Y, newTouchVector.X);
                    var angle = angle2 - angle1;
                    inverseMatrix = SKMatrix.MakeRotation(angle, pivotPoint.X, pivotPoint.Y);

                    // The old vector is rescaled to the new direction with its old length, so the
                    // remaining vector is only the radial movement. Example: pivot (0,0), prev
                    // (100,0), new (0,120) gives an angle of π/2, ratio 100/120, old (0,100), and
                    // a translation of (0,20).
                    var ratio = Magnitude(oldTouchVector) / Magnitude(newTouchVector);
                    oldTouchVector.X = ratio * newTouchVector.X;
                    oldTouchVector.Y = ratio * newTouchVector.Y;

                    vector = newTouchVector - oldTouchVector;
                }
            }

            // PostConcat applies the translation after the rotation, so the rotation still pivots
            // on the original pivot point.
            SKMatrix.PostConcat(ref inverseMatrix, SKMatrix.MakeTranslation(vector.X, vector.Y));
            return inverseMatrix;
        }

        public SKMatrix TwoFingerManipulate(SKPoint prevPoint, SKPoint newPoint, SKPoint pivotPoint)
        {
            var matrix = SKMatrix.CreateIdentity();

            var prevTouchVector = prevPoint - pivotPoint;
            var newTouchVector = newPoint - pivotPoint;

            if (Mode == TouchManipulationMode.ScaleRotate || Mode == TouchManipulationMode.ScaleDualRotate || Mode == TouchManipulationMode.Scale)
            {
                var rotationAngle = 0f;

                if (Mode != TouchManipulationMode.Scale)
                {
                    var prevAngle = (float)Math.Atan2(prevTouchVector.Y, prevTouchVector.X);
                    var newAngle = (float)Math.Atan2(newTouchVector.Y, newTouchVector.X);
                    rotationAngle = newAngle - prevAngle;
                }

                // In Scale mode the angle stays 0, so this is an identity rotation and only the
                // scale below takes effect.
                matrix = SKMatrix.CreateRotation(rotationAngle, pivotPoint.X, pivotPoint.Y);

                var ratio = Magnitude(prevTouchVector) / Magnitude(newTouchVector);
                prevTouchVector.X = ratio * newTouchVector.X;
                prevTouchVector.Y = ratio * newTouchVector.Y;
            }

            var scaleX = 1f;
            var scaleY = 1f;

            if (Mode == TouchManipulationMode.AnisotropicScale)
            {
                // Per-axis ratio: prev (50,20) and new (100,20) give scaleX 2 and scaleY 1. A zero
                // component in prev gives infinity or NaN, which the check below catches.
                scaleX = newTouchVector.X / prevTouchVector.X;
                scaleY = newTouchVector.Y / prevTouchVector.Y;
            }
            else if (Mode == TouchManipulationMode.IsotropicScale || Mode == TouchManipulationMode.ScaleRotate || Mode == TouchManipulationMode.ScaleDualRotate || Mode == TouchManipulationMode.Scale)
            {
                // Uniform ratio of distances from the pivot: 100 before and 150 after give 1.5.
                scaleX = scaleY = Magnitude(newTouchVector) / Magnitude(prevTouchVector);
            }

            // When the touch started on the pivot or on an axis, the scale is not finite and is
            // skipped, leaving only the rotation.
            if (!float.IsNaN(scaleX) && !float.IsInfinity(scaleX) && !float.IsNaN(scaleY) && !float.IsInfinity(scaleY))
            {
                SKMatrix.PostConcat(ref matrix, SKMatrix.MakeScale(scaleX, scaleY, pivotPoint.X, pivotPoint.Y));
            }

            return matrix;
        }


        /// <summary>
        /// Euclidean length of the vector from the origin.
        /// </summary>
        private float Magnitude(SKPoint point)
        {
            return (float)Math.Sqrt(Math.Pow(point.X, 2) + Math.Pow(point.Y, 2));
        }
        #endregion
    }
}
