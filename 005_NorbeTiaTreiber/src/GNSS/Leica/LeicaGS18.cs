/*
 * Leica GS 18 driver that inherits its behaviour from the GS14 driver and overrides only the
 * reported driver enum value and display name.
 */
namespace NorbeTia.Treiber.GNSS.Leica
{
    public class LeicaGS18 : LeicaGS14
    {
        public const string AntennenTreiberBezeichnung18 = "Leica GS 18";

        public override eGNSSTreiber Treiber => eGNSSTreiber.LeicaGS18;

        public LeicaGS18() : base() { }

        /// <summary>
        /// Hands the socket and both access profiles straight to the GS14 constructor, adding no
        /// setup of its own.
        /// </summary>
        public LeicaGS18(
            NorbeTia.Treiber.Socket.iGsTextStreamSocket Socket,
            NorbeTia.Treiber.Zugangsprofile.APNProfil APNProfil,
            NorbeTia.Treiber.Zugangsprofile.RTKProfil RTKProfil
        ) : base(Socket, APNProfil, RTKProfil) { }

        public override string Bezeichnung => AntennenTreiberBezeichnung18;
    }
}
