/*
 * Event arguments carrying an event type and the NMEA sentence text.
 */
using System;

namespace NorbeTia.Treiber.NMEA
{
    public class GPSData : EventArgs
    {
        public GPSEventType TypeOfEvent;
        public string Sentence;
    }
}
