/*
 * Wraps the project row in a list cell and adds two context actions, delete and send. Both act on
 * the Projekt that the list sets as the cell's binding context. Delete first asks for confirmation
 * on the app's main page and only then hands the project to the shared project manager. Send
 * starts the project's export.
 */
using Xamarin.Forms;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using static NorbeTiaLT.Klassen.Konstanten.Icons;
using System;
using System.Windows.Input;
using static SQLite.SQLite3;

namespace NorbeTiaLT.Formular.ViewCells
{
    class ctrlProjektauswahlItemViewCell : ViewCell
    {
        public ctrlProjektauswahlItemViewCell()
        {
            View = new ctrlProjektauswahlItem(); 
            ContextActions.Add(new MenuItem() { Text = Texte.AllgemeinLöschen, IconImageSource = Icons.Papierkorb.Hell, Command = cmdLöschen });
            ContextActions.Add(new MenuItem() { Text = Texte.AllgemeinSenden, IconImageSource = Icons.Teilen_Punkte.Hell, Command = cmdSenden });

        }

        /// <summary>
        /// Each get builds a new Command. The constructor reads each property once, so every cell
        /// holds one command instance per action.
        /// </summary>
        private ICommand cmdLöschen
        {
            get {
                return new Command( async () =>
                {
                    Projekt Projekt= BindingContext as Projekt;
                    // The project name is inserted into the confirmation text with String.Format.
                    // erg is true only when the user picks the confirming button, not the NEIN
                    // button.
                    var erg = await App.Instance.MainPage.DisplayAlert("", String.Format(NorbeTiaLT.Klassen.Konstanten.Texte.ProjektLöschen, Projekt.Bezeichnung), Texte.AllgemeinJaUnwiderruflich, NorbeTiaLT.Einstellungen.Konstanten.NEIN );
                    if (erg)
                    {
                        await NorbeTiaLT.Klassen.Projektmanager.Instanz.ProjektLöschenAsync(Projekt);
                    }
                });
            }
        }

        private ICommand cmdSenden
        {
            get
            {
                return new Command( async () =>
                {
                    // A context that is not a Projekt gives null, and then nothing is exported.
                    Projekt? Projekt = BindingContext as Projekt;
                    if (Projekt != null) 
                        await Projekt.ExportBenutzerabfrageAsync();
                });
            }
        }

    }
}
