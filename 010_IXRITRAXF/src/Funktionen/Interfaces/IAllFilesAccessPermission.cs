namespace IXRITRA.XF.Funktionen.Interfaces
{
	/// <summary>
	/// Android 11+ permission to manage all files (Android: IXRITRAXamarinSystemImplementation).
	/// </summary>
	public interface IAllFilesAccessPermission
	{
		bool MindestAndroidVersion();
		void RechteAnfordern();
		bool RechteVorhanden();
	}
}
