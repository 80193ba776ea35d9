/*
 * Supplies the shared Serilog logger, or a verbose debug-output logger when none is set.
 */
using Serilog;

namespace IXRITRA.XF.Konstanten
{

    internal class Log
    {
        /// <summary>
        /// Each access re-runs this check, so a fresh fallback logger is built every call.
        /// </summary>
        public static ILogger Logger => IXRITRA.Logging.SerilogExtension.Logger ?? new LoggerConfiguration()
            .MinimumLevel.Verbose()
            .WriteTo.Debug()
            .CreateLogger();
    }
}
