/*
 * Wraps one notification channel. The public factory creates the channel on the platform through
 * IBenachrichtigung, and the returned object then sends notifications into that channel. The
 * channel's name links the two calls. The icon is kept only for sending and is not passed when the
 * channel is created.
 */
using IXRITRA.XF.Funktionen.Interfaces;
using Xamarin.Forms;

namespace IXRITRA.XF.Klassen
{
    public class Benachrichtigung
    {
        public string Name { get; private set; }
        public string Beschreibung { get; private set; }
        public int Icon { get; private set; }

        /// <summary>
        /// Erstellt einen Benachrichtigungskanal
        /// </summary>
        /// <param name="Icon">Icon, das in der Benachrichtigung verwendet werden soll</param>
        /// <param name="Name">Name des Benachrichtigungskanals</param>
        /// <param name="Beschreibung">Beschreibung des Benachrichtigungskanals</param>
        public static Benachrichtigung KanalErstellen(int Icon, string Name, string Beschreibung)
        {
            // The constructor is private, so the factory is the only way to get an instance, and
            // every instance has had its channel created before it is returned.
            var b = new Benachrichtigung(Icon, Name, Beschreibung);
            b.KanelErstellen();
            return b;
        }

        /// <summary>
        /// Erstellt einen Benachrichtigungskanal
        /// </summary>
        /// <param name="Icon">Icon, das in der Benachrichtigung verwendet werden soll</param>
        /// <param name="Name">Name des Benachrichtigungskanals</param>
        public static Benachrichtigung KanalErstellen(int Icon, string Name)
        {
            // Without a description, an empty string is passed to the platform instead of null.
            return KanalErstellen(Icon, Name, string.Empty);
        }

        private void KanelErstellen()
        {
            // Only the name and the description reach the platform here; the icon is not part of
            // channel creation.
            DependencyService.Get<IBenachrichtigung>().KanalErstellen(this.Name, this.Beschreibung);
        }

        private Benachrichtigung(int Icon, string name, string Beschreibung)
        {
            this.Icon = Icon;
            this.Name = name;
            this.Beschreibung = Beschreibung;
        }

        public void BenachrichtigungSenden(string Title, string NotificationText)
        {
            // Uses this.Name as the channel id, so the notification goes to the channel made in
            // KanalErstellen.
            DependencyService.Get<IBenachrichtigung>().BenachrichtigungSenden(Icon, this.Name, Title, NotificationText);
        }
    }
}
