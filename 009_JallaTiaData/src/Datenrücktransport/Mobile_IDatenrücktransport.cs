/*
 * Contracts for returning an order or an order photo, each answered with a string, for fetching
 * app parameters as bytes, plus two enums naming sources and connection kinds.
 */
using JallaTia.Data.Datenhaltung.GTG_Auftrag;
using JallaTia.Data.Datenhaltung.GTG_Freieparameter;

namespace JallaTia.Data.Datenrücktransport
{
    public interface IGTG_Datenrücktransport
    {
        string AuftragRücktransport(GTG_FreieparameterItem[] Parameter, byte[] Auftrag);

        string AuftragsFotoRuecktransport(string Auftragsnummer, GTG_Auftrags_Foto Foto);
    }

    public enum eDatenrücktransportHerkuft
    {
        GtgAndroid = 0,
        GtgWeb = 1
    }

    internal enum ePririlorVerbindungsArt
    {
        HTTP = 0,
        RPC = 1,
        Signalr = 2
    }

    public interface IGTG_App
    {
        byte[] GetGTG_App_Parameter();
    }
}
