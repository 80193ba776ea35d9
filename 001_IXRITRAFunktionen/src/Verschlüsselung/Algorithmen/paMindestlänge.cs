namespace IXRITRA.Funktionen.Verschlüsselung.Algorithmen
{
	/// <summary>
	/// paMindestlänge
	/// </summary>
	/// <seealso cref="IXRITRA.Funktionen.Verschlüsselung.Prüfalgorithmus" />
	internal class paMindestlänge : Prüfalgorithmus
	{
		/// <summary>
		/// Hinweis
		/// </summary>
		/// <value>Hinweis</value>
		public override string Hinweis => "Ein Passwort mit unter 8 Zeichen ist zu kurz.";

		/// <summary>
		/// Gewichtung
		/// </summary>
		/// <value>Gewichtung</value>
		public override int Gewichtung => 3;

		/// <summary>
		/// Initializes a new instance of the <see cref="paMindestlänge"/> class.
		/// </summary>
		public paMindestlänge() : base(Sicherheitshinweis.eSchweregrad.Kritisch)
		{

		}


		/// <summary>
		/// prüft das übergebene Passwort
		/// </summary>
		/// <param name="Passwort">das zu prüfende Passwort</param>
		/// <param name="kp">Passwortdaten</param>
		/// <returns>wenn das Password OK ist <c>true</c>, sonst <c>false</c></returns>
		public override bool Prüfen(string Passwort, KomplexePasswörter kp)
		{
			// Length counts UTF-16 code units, so a 7-character password fails and 8 passes. A
			// null password throws here instead of failing the check.
			if (Passwort.Length < 8) return false;

			return true;
		}

	}
}
