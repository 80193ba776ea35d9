using Microsoft.VisualStudio.Threading;
using Serilog;

namespace NorbeTia.Treiber
{
    /// <summary>
    /// Statische Variablen für generelle Funktionen
    /// </summary>
    class Helfer
    {
     
        /// <summary>
        /// The one factory of IXRITRA.Funktionen.Extentions.Helfer, shared by every user of this class.
        /// </summary>
        public static JoinableTaskFactory JoinableTaskFactory = IXRITRA.Funktionen.Extentions.Helfer.JoinableTaskFactory;

        /// <summary>
        /// The logger reference is copied once at type initialization, so a later reassignment of
        /// the source is not seen here.
        /// </summary>
        public static ILogger Logger = IXRITRA.Logging.SerilogExtension.Logger;
    }
}
