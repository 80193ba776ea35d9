namespace IXRITRA.Funktionen.Rundung
{
	/// <summary>
	/// Excel Math.Round implementierung
	/// </summary>
	public static class ExcelRundung
	{
		/// <summary>
		/// Runden
		/// </summary>
		/// <param name="wert">Wert, der gerundet werden soll</param>
		/// <param name="stellen">Anzahl der Dezimalstellen nach dem Runden</param>
		/// <returns>gerundeter Wert</returns>
		public static decimal Runden(decimal wert, int stellen)
		{
			// Negative stellen round to tens, hundreds and so on. Runden(1250m, -2) divides by 100
			// to get 12.5, rounds that to 13 and returns 1300.
			if (stellen < 0)
			{
				decimal teiler = (decimal)System.Math.Pow(10, System.Math.Abs(stellen));
				decimal produkt = wert / teiler;
				decimal mitte = System.Math.Round(produkt, 0, System.MidpointRounding.AwayFromZero);
				return mitte * teiler;
			}

			// Midpoints go away from zero, so 2.5 gives 3 and -2.5 gives -3.
			return System.Math.Round(wert, stellen, System.MidpointRounding.AwayFromZero);
		}
	}
}
