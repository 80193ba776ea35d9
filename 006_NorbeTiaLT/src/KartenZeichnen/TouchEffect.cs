using System;
using Xamarin.Forms;

namespace NorbeTiaLT.KartenZeichnen
{
    /// <summary>
    /// The event arguments for touch events.
    /// </summary>
    public class TouchActionEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TouchActionEventArgs" /> class.
        /// </summary>
        public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        /// <summary>
        /// Unique identifier of the touch.
        /// </summary>
        public long Id { get; private set; }

        /// <summary>
        /// The type of action for the triggered event.
        /// </summary>
        public TouchActionType Type { get; private set; }

        /// <summary>
        /// The location of the touch.
        /// </summary>
        public Point Location { get; private set; }

        /// <summary>
        /// The flag to inditate if the finger is in contact with the device.
        /// </summary>
        public bool IsInContact { get; private set; }
    }


    /// <summary>
    /// Handler to represent touch trigger events.
    /// </summary>
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    /// <summary>
    /// The touch effect used as an attached property.
    /// </summary>
    public class TouchEffect : RoutingEffect
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TouchEffect" /> class.
        /// </summary>
        public TouchEffect()
            : base("XamarinDocs.TouchEffect")
        {
        }

        /// <summary>
        /// The event handler for touch events.
        /// </summary>
        public event TouchActionEventHandler TouchAction;
        

        /// <summary>
        /// Indicates if the element should capture touch events.
        /// </summary>
        public bool Capture { get; set; }

        /// <summary>
        /// On touch action.
        /// </summary>
        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            // The sender is the element the effect is attached to, not the effect itself.
            TouchAction?.Invoke(element, args);
        }
    }
}
