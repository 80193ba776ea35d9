namespace IXRITRA.XF.Controls
{
	/// <summary>
	/// The library's fonts; GsControls.GetFontFamily maps each to an embedded font family.
	/// </summary>
	public enum eFont
	{
		Standard,
		StandardMedium,
		StandardMonoSpace,

		Roboto_Black,
		Roboto_BlackItalic,
		Roboto_Bold,
		Roboto_BoldItalic,
		Roboto_Italic,
		Roboto_Light,
		Roboto_LightItalic,
		Roboto_Medium,
		Roboto_MediumItalic,
		Roboto_Regular,
		Roboto_Thin,
		Roboto_ThinItalic,

		CascadiaCode,
		DinNextRegular,
		DinNextMedium,

		// Names the app uses for its texts
		Regular,
		Light,
		Text,
		Small,
		SubTitle,
		GoogleSans,
		B,
		Bold,
		Fett,
		TextBold,
		SmallBold,
		GoogleSansMedium,
		Daten,
		CourierBold24,
	}
}
