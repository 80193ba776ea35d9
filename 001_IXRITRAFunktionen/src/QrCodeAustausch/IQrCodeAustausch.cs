using System;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.QrCodeAustausch
{
    /// <summary>
    /// Data exchange where a QR code carries either the data or a reference to an uploaded blob.
    /// </summary>
    public interface IQrCodeAustausch<T> 
    {

        /// <summary>
        /// Type dessen TypeName oder direkt ein Type ersetzt werden soll, auf Clientseite festgelegt
        /// </summary>
        string DatenTyp { get; }

        /// <summary>
        /// Id des Blobs, wird auf der Clientseite vom Server angefordert - Leerstring = neu
        /// </summary>
        string BlobId { get; set; }


        /// <summary>
        /// nur die Daten - Leerstring = keine Daten auf der Clientseite vorhanden
        /// </summary>
        /// <returns></returns>
        string GetQrCodeData();

        /// <summary>
        /// nur die Daten - Leerstring = keine Daten auf der Clientseite vorhanden
        /// Kann ein vorher verbundener StreamJsonRpc Server sein, hier werden die Zugangsdaten in den Datenteil geladen
        /// </summary>
        /// <returns></returns>
        string GetQrCodeData(string StreamJsonRpcZugangsdata);


        /// <summary>
        /// Infos zum Datenexport teilen
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        Uri GetQrCodeImageURL(int size = 300);

        /// <summary>
        /// Blindet die Daten beim Server
        /// </summary>
        /// <returns>
        /// Erfolgreich -> OK
        /// UploadFehler -> Fehler beim Upload
        /// FalscherDatentyp -> der Datentyp passt zum Serverseitigen nicht, der Client muss im gegensatz zum Server anders behandelt werden
        /// </returns>
        Task<eSaveUploadResult> SaveUploadAsync(T Data);

    }

    /// <summary>
    /// Outcome of SaveUploadAsync. The data-type case shows that client and server types differ.
    /// </summary>
    public enum eSaveUploadResult
    {
        Erfolgreich,
        UploadFehler,
        /// <summary>
        /// The data type does not match the server side.
        /// </summary>
        FalscherDatentyp,
        OK = Erfolgreich,
        Fehler = UploadFehler,
        FailedUnknown = UploadFehler,
        AccessCodeInvalid = FalscherDatentyp,
        Reference_QrCode_Not_Valid = FalscherDatentyp
    }
}
