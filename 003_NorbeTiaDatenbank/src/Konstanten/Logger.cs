using Serilog;

namespace NorbeTia.Datenbank.Konstanten
{
    /// <summary>
    /// The logger of the project database; it writes to the program's global Serilog logger.
    /// </summary>
    public static class Logger
    {
        public static ILogger ForContext<T>()
        {
            return Log.Logger.ForContext<T>();
        }

        public static void Information(string messageTemplate, params object[] propertyValues)
        {
            Log.Logger.Information(messageTemplate, propertyValues);
        }

        public static void Debug(string messageTemplate, params object[] propertyValues)
        {
            Log.Logger.Debug(messageTemplate, propertyValues);
        }
    }
}
