namespace IXRITRA.XF.Klassen.Lockscreen_Benachrichtigung
{
	/// <summary>
	/// Platform notification shown on the lock screen.
	/// </summary>
	public interface ILockscreenBenachrichtigung
	{
		void ZeigeBenachrichtigung(string Title, string content);
	}
}
