/*
 * Event arguments carrying one received text line, fixed at construction.
 */
using System;

namespace NorbeTia.Treiber.Socket
{
    public class TextEmpfangenEventHandler : EventArgs
    {
        public string Line { get; }

        public TextEmpfangenEventHandler(string Line)
        {
            this.Line = Line;
        }
    }
}
