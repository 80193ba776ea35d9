/*
 * Maps one row of the SQLite table HOEHEN to a bindable object: an auto-incremented ID, an indexed
 * PUNKT_ID that ties the row to a point, a text column HST, a decimal Z and an integer ALT, each
 * setter going through the base class's SetProperty.
 */
using IXRITRA.Funktionen.MVVM;
using SQLite;

namespace NorbeTia.Datenbank.Projekt
{
    [Table("HOEHEN")]
    public class Hoehe : gsBindableBase
    {

		private int _id;
		private int _punktid;
		private string _hst;
		private decimal _z;
		private int _Alt;

		[PrimaryKey]
		[AutoIncrement]
		[Column("ID")]
		public int ID
		{
			get => _id;
			set => SetProperty(ref _id, value); 
		}
		
		[Column("PUNKT_ID")]
		[Indexed]
		public int PunktId
		{
			get => _punktid;
			set => SetProperty(ref _punktid, value); 
		}
		
		[Column("HST")]
		[MaxLength(int.MaxValue)]
		public string HST
		{
			get => _hst;
			set => SetProperty(ref _hst, value); 
		}
		
		[Column("Z")]
		public decimal Z
		{
			get => _z;
			set => SetProperty(ref _z, value); 
		}
		
		[Column("ALT")]
		public int ALT
		{
			get => _Alt;
			set => SetProperty(ref _Alt, value); 
		}

		public Hoehe()
        {

        }

    }


}
