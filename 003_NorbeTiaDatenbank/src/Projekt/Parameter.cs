/*
 * Stores one named setting as a row of table PARAMETER, with the property Key in column BEZ and
 * Value in column WERT; no unique constraint is declared on BEZ, so the same key can appear in
 * several rows.
 */
using IXRITRA.Funktionen.MVVM;
using SQLite;

namespace NorbeTia.Datenbank.Projekt
{
    [Table("PARAMETER")]
    public class Parameter : gsBindableBase
    {

		private int _id;
		private string _key;
		private string _value;

		[PrimaryKey]
		[AutoIncrement]
		[Column("ID")]
		public int ID
		{
			get => _id;
			set => SetProperty(ref _id, value); 
		}

		[Column("BEZ")]
		[MaxLength(int.MaxValue)]
		public string Key
		{
			get => _key;
			set => SetProperty(ref _key, value); 
		}

		[Column("WERT")]
		[MaxLength(int.MaxValue)]
		public string Value
		{
			get => _value;
			set => SetProperty(ref _value, value); 
		}

		public Parameter()
        {

        }

    }
}
