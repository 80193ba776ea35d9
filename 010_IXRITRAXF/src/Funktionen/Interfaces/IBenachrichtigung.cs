namespace IXRITRA.XF.Funktionen.Interfaces
{
	/// <summary>
	/// Platform notifications: a channel by name, then notifications on it.
	/// </summary>
	public interface IBenachrichtigung
	{
		void KanalErstellen(string Name, string Beschreibung);
		void BenachrichtigungSenden(int Icon, string Kanal, string Titel, string Text);
	}
}
