namespace IXRITRA.XF.Controls
{
	/// <summary>
	/// The Grid attached properties of a control as plain properties.
	/// </summary>
	public interface IGsControlExtensionGrid
	{
		int ColumnSpan { get; set; }
		int Colum { get; set; }
		int Row { get; set; }
		int RowSpan { get; set; }
	}
}
