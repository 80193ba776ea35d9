using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IXRITRA.Funktionen.MVVM;

namespace NorbeTia.Datenbank.Projekt
{
	/// <summary>
	/// The values of a calculation step. Each change raises PropertyChanged with the field name.
	/// Stored as "FIELD=value" strings (GetWerte); attribute data (lstSachdaten) follow as
	/// "key=value" under their own keys.
	/// </summary>
	public class BerechnungsschrittWerte : gsBindableBase
	{
		private static readonly CultureInfo Kultur = CultureInfo.InvariantCulture;

		private string _P1Alt;
		private string _OAAlt;
		private bool _HatAltenP1Zustand;

		private string _P1;
		public string P1
		{
			get => _P1;
			set => SetProperty(ref _P1, value);
		}
		private string _OA;
		public string OA
		{
			get => _OA;
			set => SetProperty(ref _OA, value);
		}
		private string _SY;
		public string SY
		{
			get => _SY;
			set => SetProperty(ref _SY, value);
		}
		private string _BEM;
		public string BEM
		{
			get => _BEM;
			set => SetProperty(ref _BEM, value);
		}
		private int? _PCODE;
		public int? PCODE
		{
			get => _PCODE;
			set => SetProperty(ref _PCODE, value);
		}
		private int? _ABM;
		public int? ABM
		{
			get => _ABM;
			set => SetProperty(ref _ABM, value);
		}
		private int? _GST;
		public int? GST
		{
			get => _GST;
			set => SetProperty(ref _GST, value);
		}
		private int? _DES;
		public int? DES
		{
			get => _DES;
			set => SetProperty(ref _DES, value);
		}
		private decimal? _X;
		public decimal? X
		{
			get => _X;
			set => SetProperty(ref _X, value);
		}
		private decimal? _Y;
		public decimal? Y
		{
			get => _Y;
			set => SetProperty(ref _Y, value);
		}
		private decimal? _Z;
		public decimal? Z
		{
			get => _Z;
			set => SetProperty(ref _Z, value);
		}
		private decimal? _SH;
		public decimal? SH
		{
			get => _SH;
			set => SetProperty(ref _SH, value);
		}
		private DateTime? _DAT;
		public DateTime? DAT
		{
			get => _DAT;
			set => SetProperty(ref _DAT, value);
		}
		private decimal? _GNSS_X;
		public decimal? GNSS_X
		{
			get => _GNSS_X;
			set => SetProperty(ref _GNSS_X, value);
		}
		private decimal? _GNSS_Y;
		public decimal? GNSS_Y
		{
			get => _GNSS_Y;
			set => SetProperty(ref _GNSS_Y, value);
		}
		private decimal? _GNSS_Z;
		public decimal? GNSS_Z
		{
			get => _GNSS_Z;
			set => SetProperty(ref _GNSS_Z, value);
		}
		private decimal? _GNSS_AH;
		public decimal? GNSS_AH
		{
			get => _GNSS_AH;
			set => SetProperty(ref _GNSS_AH, value);
		}
		private decimal? _GNSS_GEOID;
		public decimal? GNSS_GEOID
		{
			get => _GNSS_GEOID;
			set => SetProperty(ref _GNSS_GEOID, value);
		}
		private decimal? _GNSS_PDOP;
		public decimal? GNSS_PDOP
		{
			get => _GNSS_PDOP;
			set => SetProperty(ref _GNSS_PDOP, value);
		}
		private decimal? _GNSS_HDOP;
		public decimal? GNSS_HDOP
		{
			get => _GNSS_HDOP;
			set => SetProperty(ref _GNSS_HDOP, value);
		}
		private decimal? _GNSS_VDOP;
		public decimal? GNSS_VDOP
		{
			get => _GNSS_VDOP;
			set => SetProperty(ref _GNSS_VDOP, value);
		}
		private decimal? _GNSS_KQ2D;
		public decimal? GNSS_KQ2D
		{
			get => _GNSS_KQ2D;
			set => SetProperty(ref _GNSS_KQ2D, value);
		}
		private decimal? _GNSS_KQ3D;
		public decimal? GNSS_KQ3D
		{
			get => _GNSS_KQ3D;
			set => SetProperty(ref _GNSS_KQ3D, value);
		}
		private int? _GNSS_SV;
		public int? GNSS_SV
		{
			get => _GNSS_SV;
			set => SetProperty(ref _GNSS_SV, value);
		}
		private int? _GNSS_VRS;
		public int? GNSS_VRS
		{
			get => _GNSS_VRS;
			set => SetProperty(ref _GNSS_VRS, value);
		}
		private int? _GNSS_ANZEP;
		public int? GNSS_ANZEP
		{
			get => _GNSS_ANZEP;
			set => SetProperty(ref _GNSS_ANZEP, value);
		}
		private DateTime? _GNSS_DAT;
		public DateTime? GNSS_DAT
		{
			get => _GNSS_DAT;
			set => SetProperty(ref _GNSS_DAT, value);
		}
		private bool? _SCHRAEG;
		public bool? SCHRAEG
		{
			get => _SCHRAEG;
			set => SetProperty(ref _SCHRAEG, value);
		}
		private decimal? _SCHRAEGRICHTUNG;
		public decimal? SCHRAEGRICHTUNG
		{
			get => _SCHRAEGRICHTUNG;
			set => SetProperty(ref _SCHRAEGRICHTUNG, value);
		}
		private decimal? _SCHRAEGWINKEL;
		public decimal? SCHRAEGWINKEL
		{
			get => _SCHRAEGWINKEL;
			set => SetProperty(ref _SCHRAEGWINKEL, value);
		}

		public List<KeyValuePair<string, string>> lstSachdaten { get; set; } = new List<KeyValuePair<string, string>>();

		/// <summary>
		/// P1 as a number; a non-numeric point number counts as 0.
		/// </summary>
		public double GetNumerischePunktnummer()
		{
			if (double.TryParse(P1, NumberStyles.Float, Kultur, out double ret)) return ret;
			return 0;
		}

		/// <summary>
		/// Every set value as "FIELD=value" (invariant culture), then the attribute data.
		/// </summary>
		public IEnumerable<string> GetWerte()
		{
			var ret = new List<string>();
			if (_P1 != null) ret.Add("P1=" + _P1);
			if (_OA != null) ret.Add("OA=" + _OA);
			if (_SY != null) ret.Add("SY=" + _SY);
			if (_BEM != null) ret.Add("BEM=" + _BEM);
			if (_PCODE != null) ret.Add("PCODE=" + _PCODE.Value.ToString(Kultur));
			if (_ABM != null) ret.Add("ABM=" + _ABM.Value.ToString(Kultur));
			if (_GST != null) ret.Add("GST=" + _GST.Value.ToString(Kultur));
			if (_DES != null) ret.Add("DES=" + _DES.Value.ToString(Kultur));
			if (_X != null) ret.Add("X=" + _X.Value.ToString(Kultur));
			if (_Y != null) ret.Add("Y=" + _Y.Value.ToString(Kultur));
			if (_Z != null) ret.Add("Z=" + _Z.Value.ToString(Kultur));
			if (_SH != null) ret.Add("SH=" + _SH.Value.ToString(Kultur));
			if (_DAT != null) ret.Add("DAT=" + _DAT.Value.ToString("yyyy-MM-ddTHH:mm:ss.fff", Kultur));
			if (_GNSS_X != null) ret.Add("GNSS_X=" + _GNSS_X.Value.ToString(Kultur));
			if (_GNSS_Y != null) ret.Add("GNSS_Y=" + _GNSS_Y.Value.ToString(Kultur));
			if (_GNSS_Z != null) ret.Add("GNSS_Z=" + _GNSS_Z.Value.ToString(Kultur));
			if (_GNSS_AH != null) ret.Add("GNSS_AH=" + _GNSS_AH.Value.ToString(Kultur));
			if (_GNSS_GEOID != null) ret.Add("GNSS_GEOID=" + _GNSS_GEOID.Value.ToString(Kultur));
			if (_GNSS_PDOP != null) ret.Add("GNSS_PDOP=" + _GNSS_PDOP.Value.ToString(Kultur));
			if (_GNSS_HDOP != null) ret.Add("GNSS_HDOP=" + _GNSS_HDOP.Value.ToString(Kultur));
			if (_GNSS_VDOP != null) ret.Add("GNSS_VDOP=" + _GNSS_VDOP.Value.ToString(Kultur));
			if (_GNSS_KQ2D != null) ret.Add("GNSS_KQ2D=" + _GNSS_KQ2D.Value.ToString(Kultur));
			if (_GNSS_KQ3D != null) ret.Add("GNSS_KQ3D=" + _GNSS_KQ3D.Value.ToString(Kultur));
			if (_GNSS_SV != null) ret.Add("GNSS_SV=" + _GNSS_SV.Value.ToString(Kultur));
			if (_GNSS_VRS != null) ret.Add("GNSS_VRS=" + _GNSS_VRS.Value.ToString(Kultur));
			if (_GNSS_ANZEP != null) ret.Add("GNSS_ANZEP=" + _GNSS_ANZEP.Value.ToString(Kultur));
			if (_GNSS_DAT != null) ret.Add("GNSS_DAT=" + _GNSS_DAT.Value.ToString("yyyy-MM-ddTHH:mm:ss.fff", Kultur));
			if (_SCHRAEG != null) ret.Add("SCHRAEG=" + (_SCHRAEG.Value ? "1" : "0"));
			if (_SCHRAEGRICHTUNG != null) ret.Add("SCHRAEGRICHTUNG=" + _SCHRAEGRICHTUNG.Value.ToString(Kultur));
			if (_SCHRAEGWINKEL != null) ret.Add("SCHRAEGWINKEL=" + _SCHRAEGWINKEL.Value.ToString(Kultur));
			foreach (var sd in lstSachdaten)
				ret.Add(sd.Key + "=" + sd.Value);
			return ret;
		}

		/// <summary>
		/// Reads strings as GetWerte writes them; a key that is no field is attribute data.
		/// </summary>
		internal void SetWerte(IEnumerable<string> Werte)
		{
			foreach (var w in Werte)
			{
				int i = w.IndexOf('=');
				if (i < 0) continue;
				SetWert(w.Substring(0, i), w.Substring(i + 1));
			}
		}

		private void SetWert(string Name, string Wert)
		{
			switch (Name)
			{
				case "P1": _P1 = Wert; break;
				case "OA": _OA = Wert; break;
				case "SY": _SY = Wert; break;
				case "BEM": _BEM = Wert; break;
				case "PCODE": _PCODE = int.Parse(Wert, Kultur); break;
				case "ABM": _ABM = int.Parse(Wert, Kultur); break;
				case "GST": _GST = int.Parse(Wert, Kultur); break;
				case "DES": _DES = int.Parse(Wert, Kultur); break;
				case "X": _X = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "Y": _Y = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "Z": _Z = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "SH": _SH = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "DAT": _DAT = DateTime.Parse(Wert, Kultur); break;
				case "GNSS_X": _GNSS_X = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "GNSS_Y": _GNSS_Y = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "GNSS_Z": _GNSS_Z = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "GNSS_AH": _GNSS_AH = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "GNSS_GEOID": _GNSS_GEOID = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "GNSS_PDOP": _GNSS_PDOP = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "GNSS_HDOP": _GNSS_HDOP = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "GNSS_VDOP": _GNSS_VDOP = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "GNSS_KQ2D": _GNSS_KQ2D = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "GNSS_KQ3D": _GNSS_KQ3D = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "GNSS_SV": _GNSS_SV = int.Parse(Wert, Kultur); break;
				case "GNSS_VRS": _GNSS_VRS = int.Parse(Wert, Kultur); break;
				case "GNSS_ANZEP": _GNSS_ANZEP = int.Parse(Wert, Kultur); break;
				case "GNSS_DAT": _GNSS_DAT = DateTime.Parse(Wert, Kultur); break;
				case "SCHRAEG": _SCHRAEG = Wert == "1"; break;
				case "SCHRAEGRICHTUNG": _SCHRAEGRICHTUNG = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				case "SCHRAEGWINKEL": _SCHRAEGWINKEL = decimal.Parse(Wert, NumberStyles.Float, Kultur); break;
				default: lstSachdaten.Add(new KeyValuePair<string, string>(Name, Wert)); break;
			}
		}

		/// <summary>
		/// Gives an existing step a new point number; the number it had before is kept until
		/// ClearAltenP1Zustand, so the stored point can be renamed.
		/// </summary>
		public void SetP1ForUpdate(string pnr, string oa)
		{
			if (!_HatAltenP1Zustand && (P1 != pnr || OA != oa))
			{
				_P1Alt = P1;
				_OAAlt = OA;
				_HatAltenP1Zustand = true;
			}
			P1 = pnr;
			OA = oa;
		}

		public bool HatAltenP1Zustand(out string p1Alt, out string oaAlt)
		{
			p1Alt = _P1Alt;
			oaAlt = _OAAlt;
			return _HatAltenP1Zustand;
		}

		public void ClearAltenP1Zustand()
		{
			_P1Alt = null;
			_OAAlt = null;
			_HatAltenP1Zustand = false;
		}
	}
}
