/*
 * Lets a child view be zoomed by pinching, keeping the zoomed content clamped so it always covers
 * the container. The scale grows by each pinch update, and the pan offset from a finished pinch is
 * kept for the next one.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
namespace NorbeTiaLT.Formular.Foto
{
    public class PinchToZoomContainer : ContentView
    {
        double currentScale = 1;
        double startScale = 1;
        double xOffset = 0;
        double yOffset = 0;
        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }
        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                // The content is anchored at its top left, so all positioning is done through
                // TranslationX and TranslationY.
                startScale = Content.Scale;
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }
            if (e.Status == GestureStatus.Running)
            {
                // e.Scale is the change since the last update, weighted by the scale at pinch
                // start. For example, startScale 2 and e.Scale 1.1 add 0.2; the result never drops
                // below 1.
                currentScale += (e.Scale - 1) * startScale;
                currentScale = Math.Max(1, currentScale);

                double renderedX = Content.X + xOffset;
                // ScaleOrigin is relative to the container, so it is shifted by the content's
                // rendered position and rescaled to a point relative to the content.
                double deltaX = renderedX / Width;
                double deltaWidth = Width / (Content.Width * startScale);
                double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                double renderedY = Content.Y + yOffset;
                double deltaY = renderedY / Height;
                double deltaHeight = Height / (Content.Height * startScale);
                double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                // The content shifts so the pinch point stays under the fingers, by that point's
                // distance times the scale gained since the pinch began.
                double targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                double targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                // The offset is kept between -Width*(scale-1) and 0; at Content.Width 300 and
                // scale 2 that is -300 to 0, so no edge leaves the container.
                Content.TranslationX = targetX.Clamp(-Content.Width * (currentScale - 1), 0);
                Content.TranslationY = targetY.Clamp(-Content.Height * (currentScale - 1), 0);

                Content.Scale = currentScale;
            }
            if (e.Status == GestureStatus.Completed)
            {
                // The final translation is saved as the starting offset for the next pinch.
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }
        }
    }
}
