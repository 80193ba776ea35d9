/*
 * Decides whether the app may access all files on Android, asking the user at most once through a
 * dialog and remembering a refusal in persistent preferences. CheckAllFilesAccessAsync returns
 * true below the minimum Android version or when the permission is already held. Once a refusal is
 * recorded it returns false without asking; otherwise it shows ctrlZugriffAlleDateien and records
 * the answer.
 */
using IXRITRA.Logging;
using IXRITRA.XF.Klassen;
using NorbeTiaLT.Formular.Berechtigungen;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using Serilog;

namespace NorbeTiaLT.Klassen
{
    internal class CheckAllFilesBerechtigung
    {
        readonly AllFilesAccessPermission _checker;
        private ILogger logger;

        internal CheckAllFilesBerechtigung()
        {
            _checker = new AllFilesAccessPermission();
            logger = SerilogExtension.Logger.ForContext<CheckAllFilesBerechtigung>();
        }

        /// <summary>
        /// Berechtigung ZUgriff auf alle Dateien auf der Karte gefragt
        /// </summary>
        public bool BerechtigungAllFilesAccessGefragt
        {
            // The flag is stored under a fixed Preferences key, so it survives app restarts; it is
            // true only after the user has declined the dialog.
            get
            {
                return Preferences.Get("BerechtigungAllFilesAccessGefragt", false);
            }
            set
            {
                Preferences.Set("BerechtigungAllFilesAccessGefragt", value);
            }
        }

        /// <summary>
        /// Prüfung Berechtigung Android "MANAGE_EXTERNAL_STORAGE"
        /// </summary>
        /// <returns></returns>
        public async  Task<bool> CheckAllFilesAccessAsync()
        {
            
            logger.TraceStart("CheckAllFilesAccessAsync");

            // Below the minimum version the check does not apply, and the method falls through to
            // return true at the end.
            if (_checker.MindestAndroidVersion())
            {
                logger.Information("Mindest Android Version erreicht");

                if (_checker.RechteVorhanden())
                {
                    logger.Information("Recht MANAGE_EXTERNAL_STORAGE gewährt {0}", true);
                    return true;
                }
                logger.Information("Recht MANAGE_EXTERNAL_STORAGE gewährt {0}", false);

                if (BerechtigungAllFilesAccessGefragt)
                {
                    logger.Information("Benutzer wurde bereits nach Berechtigung gefragt, es wurde abgelehnt.");
                    return false;
                }

                logger.Information("Bitte Benutzer zur gewährung der Berechtigung");
                var itm = new ctrlZugriffAlleDateien();
                // The current Shell page must be a ContentPage, or the cast throws. The dialog
                // result is awaited before the method continues.
                var erg = await itm.ShowDialog((ContentPage)Shell.Current.CurrentPage, true);

                if (erg)
                {
                    // A grant clears the flag, so the user would be asked again if the permission
                    // were missing later. A refusal sets it, and later calls then return false
                    // without a dialog.
                    BerechtigungAllFilesAccessGefragt = false;
                    logger.Information("Recht MANAGE_EXTERNAL_STORAGE gewährt {0}", true);
                    return erg;
                }
                logger.Information("Recht MANAGE_EXTERNAL_STORAGE gewährt {0}", false);

                BerechtigungAllFilesAccessGefragt = true;
                return false;
            }

            return true;
        }
    }
}
