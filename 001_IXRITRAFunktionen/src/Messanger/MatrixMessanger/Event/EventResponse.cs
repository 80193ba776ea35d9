/*
 * Holds the event id that an event sent to a room received.
 */
namespace IXRITRA.Funktionen.Messanger.MatrixMessanger.Event
{
	public class EventResponse
	{
		public EventResponse(string EventId)
		{
			this.EventId = EventId;
		}

		public string EventId { get; }
	}

}
