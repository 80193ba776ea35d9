/*
 * Shares one static Serilog logger; until one is assigned, reads return a logger with no sinks
 * instead of null.
 */
using Serilog;
namespace Pririlor.Mobile.Data;
public static class IXRITRALogger
{
    public static Serilog.ILogger Logger { 
        get {
            if (_Logger == null) return NullLogger;
            else return _Logger;
        } 
        set { 
            _Logger = value; 
         } 
    }

    private static Serilog.ILogger NullLogger = new LoggerConfiguration().CreateLogger();
    /// <summary>
    /// Public, so callers can also set it directly; setting it back to null makes reads return the
    /// fallback again.
    /// </summary>
    public static Serilog.ILogger? _Logger = null;
}
