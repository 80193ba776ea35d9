/*
 * Maps one row of the SQLite table LAGEN to a bindable object: an auto-incremented ID, an indexed
 * PUNKT_ID that refers to a point, six text columns, decimal X and Y coordinates and an integer
 * ALT. Every setter goes through the base class's SetProperty, and the parameterless constructor
 * lets sqlite-net create instances when it reads rows.
 */
using IXRITRA.Funktionen.MVVM;
using SQLite;

namespace NorbeTia.Datenbank.Projekt
{
    [Table("LAGEN")]
    public class Lage : gsBindableBase
    {
		private int _id;
		private int _punktid;
		private string _lst;
		private string _gst;
		private string _kst;
		private string _des;
		private string _vw;
		private string _lz;
		private decimal _x;
		private decimal _y;
		private int _Alt;

		[PrimaryKey]
		[AutoIncrement]
		[Column("ID")]
		public int ID
		{
			get => _id;
			set => SetProperty(ref _id, value); 
		}
		
		/// <summary>
		/// The column is only indexed, not unique, so several Lage rows can share one PunktId.
		/// </summary>
		[Column("PUNKT_ID")]
		[Indexed]
		public int PunktId
		{
			get => _punktid;
			set => SetProperty(ref _punktid, value); 
		}
		
		/// <summary>
		/// Declares the text column with the largest possible length; SQLite stores text without
		/// enforcing declared lengths.
		/// </summary>
		[Column("LST")]
		[MaxLength(int.MaxValue)]
		public string LST
		{
			get => _lst;
			set => SetProperty(ref _lst, value); 
		}

		[Column("GST")]
		[MaxLength(int.MaxValue)]
		public string GST
		{
			get => _gst;
			set => SetProperty(ref _gst, value); 
		}
		[Column("KST")]
		[MaxLength(int.MaxValue)]
		public string KST
		{
			get => _kst;
			set => SetProperty(ref _kst, value); 
		}

		[Column("DES")]
		[MaxLength(int.MaxValue)]
		public string DES
		{
			get => _des;
			set => SetProperty(ref _des, value); 
		}

		[Column("VW")]
		[MaxLength(int.MaxValue)]
		public string VW
		{
			get => _vw;
			set => SetProperty(ref _vw, value); 
		}

		[Column("LZ")]
		[MaxLength(int.MaxValue)]
		public string LZ
		{
			get => _lz;
			set => SetProperty(ref _lz, value); 
		}

		[Column("Y")]
		public decimal Y
		{
			get => _y;
			set => SetProperty(ref _y, value); 
		}

		[Column("X")]
		public decimal X
		{
			get => _x;
			set => SetProperty(ref _x, value); 
		}

		[Column("ALT")]
		public int ALT
		{
			get => _Alt;
			set => SetProperty(ref _Alt, value); 
		}



		public Lage()
        {

        }

    }


}
