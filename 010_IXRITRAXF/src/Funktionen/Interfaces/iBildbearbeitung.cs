using Xamarin.Essentials;

namespace IXRITRA.XF.Funktionen.Interfaces
{
	/// <summary>
	/// Platform image processing (Android: IXRITRAXamarinBildbearbeitungImplementation).
	/// </summary>
	public interface iBildbearbeitung
	{
		byte[] CompressImage(byte[] imageData, int Quality);
		byte[] ResizeImageByRatio(byte[] imageData, int Quality, float ratio, int Rotation);
		byte[] ResizeImageByMegaPixel(byte[] imageData, int Quality, int MP, int Rotation);
		byte[] ResizeImage(byte[] imageData, int Quality, int dstWidth, int Rotation);
		int GetImageRotation(byte[] File);
		int GetImageRotation(string FilePath);
		byte[] SaveImageWithGpsTags(byte[] imageData, Location loc);
	}
}
