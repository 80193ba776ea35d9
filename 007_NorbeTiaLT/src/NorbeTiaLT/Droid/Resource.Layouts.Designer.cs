#pragma warning disable 1591

namespace NorbeTiaLT.Droid
{
	// Ids of the resources in Resources/ that the code uses (layouts, views, style, drawable); the ids in
	// Resource.Designer.cs and Resource.Xml.Designer.cs keep their values.
	public partial class Resource
	{
		public partial class Drawable
		{
			// aapt resource value: 0x7f080000
			public const int InfoAdd = 2131230720;
		}

		public partial class Id
		{
			// aapt resource value: 0x7f090000
			public const int pbBatterieStatus = 2131296256;

			// aapt resource value: 0x7f090001
			public const int tvAntennenName = 2131296257;

			// aapt resource value: 0x7f090002
			public const int tvBatterieStatus = 2131296258;
		}

		public partial class Layout
		{
			// aapt resource value: 0x7f0c0000
			public const int BatterieStatus = 2131492864;

			// aapt resource value: 0x7f0c0001
			public const int TabLayout = 2131492865;

			// aapt resource value: 0x7f0c0002
			public const int Toolbar = 2131492866;
		}

		public partial class Style
		{
			// aapt resource value: 0x7f110000
			public const int MainTheme = 2131820544;

			// aapt resource value: 0x7f110001
			public const int StartPage = 2131820545;
		}
	}
}
#pragma warning restore 1591
