/*
 * Maps one row of the SQLite table PUNKTE, holding a point number PNR and several text columns
 * with a bindable setter for each, and can produce an independent copy of itself.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using IXRITRA.Funktionen.MVVM;
using SQLite;

namespace NorbeTia.Datenbank.Projekt
{
    [Table("PUNKTE")]
    public class Punkt : gsBindableBase
    {

		private int _id;
		private string _pnr;
		private string _sy;
		private string _oa;
		private string _abm;
		private string _relhoehe;

		/// <summary>
		/// Copies by serializing to JSON and back, so the public properties, including the Lagen
		/// list, are duplicated rather than shared. The ID is copied as well, so the copy still
		/// refers to the same row. The stream position is reset to 0 so that deserialization reads
		/// from the start.
		/// </summary>
		public async Task<Punkt> KopieAsync()
        {
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
			{
				await JsonSerializer.SerializeAsync(ms, this);
				ms.Position = 0;
				return await JsonSerializer.DeserializeAsync<Punkt>(ms);
			}
        }

		[PrimaryKey]
		[AutoIncrement]
		[Column("ID")]
		public int ID
		{
			get => _id;
			set => SetProperty(ref _id, value); 
		}

		[Column("PNR")]
		[MaxLength(int.MaxValue)]
		public string PNR
		{
			get => _pnr;
			set => SetProperty(ref _pnr, value); 
		}

		[Column("SY")]
		[MaxLength(int.MaxValue)]
		public string SY
		{
			get => _sy;
			set => SetProperty(ref _sy, value); 
		}

		[Column("OA")]
		[MaxLength(int.MaxValue)]
		public string OA
		{
			get => _oa;
			set => SetProperty(ref _oa, value); 
		}

		[Column("ABM")]
		[MaxLength(int.MaxValue)]
		public string ABM
		{
			get => _abm;
			set => SetProperty(ref _abm, value); 
		}

		[Column("RELHOEHE")]
		[MaxLength(int.MaxValue)]
		public string RELHOEHE
		{
			get => _relhoehe;
			set => SetProperty(ref _relhoehe, value); 
		}

		/// <summary>
		/// Not a column: sqlite-net neither stores nor loads this list.
		/// </summary>
		[Ignore]
		public List<Lage> Lagen { get; set; }

		public Punkt()
        {

        }

    }


}
