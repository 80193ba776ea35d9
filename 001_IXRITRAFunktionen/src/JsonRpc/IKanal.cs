namespace IXRITRA.Funktionen.JsonRpc
{
    /// <summary>
    /// Names a channel so that several can be told apart.
    /// </summary>
    public interface IKanal
    {
        string KanalBezeichnung { get; }

    }
    /// <summary>
    /// Wire format chosen for the RPC connection.
    /// </summary>
    public enum eMessageFormatter
    {
        NewtonsoftJsonFormatter,
        /// <summary>
        /// System.Text.Json
        /// </summary>
        SystemTextJsonFormatter,
        /// <summary>
        /// Eventuell muss auf http://localhost:8080 eingebettet werden - Nicht verwenden
        /// </summary>
        MessagePackFormatter,
        SystemTextJSON = SystemTextJsonFormatter
    }
}
