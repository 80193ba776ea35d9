/*
 * Holds the settings a Microsoft Graph sign-in needs: the application ID, the redirect URI and the
 * list of permission scopes to request. Every new instance starts with four base scopes. The
 * static strings name further scopes that a caller can add to Scopes. RedirectUriWindows is a
 * ready value for RedirectUri.
 */
using System;
using System.Collections.Generic;

namespace IXRITRA.Funktionen.CloudSpeicher.MSGraph
{

    /// <summary>
    /// Speichert die Einstellungen für den Graph-Client.
    /// </summary>
    public class GsGraphClientEinstellungen
    {

        /// <summary>
        /// Initialisiert ein neues Objekt der GsGraphClientEinstellungen-Klasse.
        /// </summary>
        public GsGraphClientEinstellungen()
        {
            // These run after the property initializer has created the list, so every instance
            // requests sign-in, profile and refresh-token access by default; assigning a new list
            // to Scopes drops all four.
            Scopes.Add("User.Read");
            Scopes.Add("openid");
            Scopes.Add("profile");
            Scopes.Add("offline_access");
        }


        /// <summary>
        /// Speichert den Geltungsbereich 
        /// </summary>
        public List<string> Scopes { get; set; } = new List<string>();


        /// <summary>
        /// Berechtigung um OneDrive Dateien zu lesen und zu schreiben
        /// </summary>

        public static string OneDriveScope = "Files.ReadWrite";

        /// <summary>
        /// Berechtigung um Dateien im OneDrive-App-Ordner zu lesen und zu schreiben
        /// </summary>

        public static string OneDriveAppFolderScope = "Files.ReadWrite.AppFolder";

        /// <summary>
        /// Berechtigung um Kalenderdaten zu lesen und zu schreiben
        /// </summary>
        public static string KalenderScope = "Calendars.ReadWrite";

        /// <summary>
        /// Berechtigung um Kontaktdaten zu lesen und zu schreiben
        /// </summary>
        public static string KontakteScope = "Contacts.ReadWrite";


        /// <summary>
        /// Speichert die Anwendungs-ID.
        /// </summary>
        public string ApplicationId { get; set; }

        /// <summary>
        /// Ruft die RedirectUri ab oder legt diese fest.
        /// </summary>
        public String RedirectUri { get; set; }

        /// <summary>
        /// Speichert Standard-Umleitungsuri für Windows
        /// </summary>
        public static string RedirectUriWindows = "https://login.microsoftonline.com/common/oauth2/nativeclient";
    }
}
