/*
 * Maps message keys to user-facing German texts and turns error names from server responses into
 * those keys. Initialize must run before Get, because the table stays null until then and Get
 * would throw. The request code uses GetStrEnum to convert an error string or an Http_ code into a
 * key. Get then looks up the text for a key, formatting it when arguments are passed.
 */
using System;
using System.Collections.Generic;

namespace QUARALIX.GALVEFEN_App.DataAccess
{
    /// <summary>
    /// Static and shared by the whole app. One language table is active at a time, and Initialize
    /// replaces it wholesale.
    /// </summary>
    public static class StringTable
    {
        //-- Enums

        public enum Str
        {
            /// <summary>
            /// Member names are part of the contract. GetStrEnum matches server error strings
            /// against them case-sensitively, so renaming a member changes which server errors it
            /// catches. Error_DefaultError is the fallback both for unmatched names and for missing
            /// table entries.
            /// </summary>
            Error_DefaultError,
            Error_NoInternetConnection,
            Error_NoServerConnection,
            Error_InvalidLogin,
            Error_InvalidPassword,
            Error_InvalidProjectIdAccess,
            Error_SendingFeedbackFailed,
            Error_SendingLogFileFailed,
            Error_NewAppVersionRequired,
            Error_CapturePanorama_CapturingFailed,
            Error_CapturePanorama_SavingFailed,
            Error_ShareCapturedPanoramaFailed,
            Error_SelectedProjectIsNull,
            Error_ProjectAssetBundleDownloadFailed_NoInternetConnection,
            Error_ProjectAssetBundleDownloadFailed_NoServerConnection,
            Error_ProjectAssetBundleDownloadFailed_NotFound,
            Error_ProjectAssetBundleDownloadFailed_NewAppVersionRequired,
            Error_ProjectAssetBundleDownloadFailed,
            Error_ProjectAssetBundleLoadingFailed_LoadFromMemory,
            Error_ProjectAssetBundleOpeningSceneFailed,

            /// <summary>
            /// Error_InvalidData is raised locally before any request is sent.
            /// Error_InvalidResponse marks a 200 response whose body could not be parsed.
            /// </summary>
            Error_InvalidData,
            Error_InvalidResponse,

            /// <summary>
            /// Reached when HandleResponse builds "Http_" plus the status code. Only these four
            /// codes have members; any other code falls back to Error_DefaultError.
            /// </summary>
            Http_500,
            Http_404,
            Http_401,
            Http_400,

            Validation_EmailRequired,
            Validation_PasswordRequired,
            Validation_FeedbackDataRequired,
            Validation_ProjectIdRequired,
            Validation_AccessCodeRequired,

            Message_SendingFeedbackSucceeded,
            Message_SendingLogFileSucceeded,
            Message_DemoModeEnabled,
            Message_DemoModeDisabled,
            Message_NoCapturedPanoramasAvailable,

            Dialog_ConfirmLogout,
            Dialog_ConfirmDeleteCapturedPanorama,
            Dialog_AskEnjoyment,
            Dialog_AskForFeedback,
            Dialog_AskForErrorFeedback,
            Dialog_AskForRating,
            DialogAction_Ok,
            DialogAction_AppUpdate,
            DialogAction_Back,

            /// <summary>
            /// The two texts with a percent sign and Text_StyleNameLabel contain a {0} placeholder,
            /// so they are meant to be fetched with one argument.
            /// </summary>
            Text_LoadingAssetBundleFromLocalFile,
            Text_LoadingAssetBundleFromServer,
            Text_LoadingAssetBundle,

            Text_StyleNameLabel,
        }

        //-- Fields

        private static Dictionary<Str, string> stringTable = null;

        //-- Functions

        public static void Initialize()
        {
            // Calling again rebuilds the table from scratch. Dictionary.Add in the builder throws
            // if a key is listed twice, so a duplicate entry fails here.
            stringTable = GetGermanStringTable();
        }

        /// <summary>
        /// The name invalid_grant maps to Error_InvalidLogin. Any other name equal to a member name
        /// parses to that member, and everything else returns defaultError. Enum.IsDefined throws
        /// for a null keyName, so callers must pass a string.
        /// </summary>
        public static Str GetStrEnum(string keyName, Str defaultError = Str.Error_DefaultError)
        {
            if (keyName == "invalid_grant")
            {
                return Str.Error_InvalidLogin;
            }
            else if (Enum.IsDefined(typeof(Str), keyName))
            {
                return (Str)Enum.Parse(typeof(Str), keyName);
            }
            else
            {
                return defaultError;
            }
        }

        /// <summary>
        /// Without arguments the stored text is returned unformatted, so placeholders stay literal.
        /// Get(Text_StyleNameLabel) returns "Stil: {0}", while Get(Text_StyleNameLabel, "Modern")
        /// returns "Stil: Modern". Too few arguments for the placeholders make string.Format throw.
        /// </summary>
        public static string Get(Str key, params object[] values)
        {
            if (stringTable.ContainsKey(key))
            {
                if (values == null || values.Length == 0)
                {
                    return stringTable[key];
                }
                else
                {
                    return string.Format(stringTable[key], values);
                }
            }
            else
            {
                // Fallback for a key without an entry. Every member currently has one, so this is
                // reached only if the enum and the builder drift apart.
                return stringTable[Str.Error_DefaultError];
            }
        }

        /// <summary>
        /// Each Str member gets exactly one entry here. A member added to the enum but not here
        /// shows the default error text instead.
        /// </summary>
        private static Dictionary<Str, string> GetGermanStringTable()
        {
            Dictionary<Str, string> table = new Dictionary<Str, string>();

            table.Add(Str.Error_DefaultError, "Es ist leider ein Fehler aufgetreten.\nWir helfen gerne weiter.");
            table.Add(Str.Error_NoInternetConnection, "Bitte Internet-Verbindung prüfen, um das Laden der Daten zu ermöglichen.");
            table.Add(Str.Error_NoServerConnection, "Server-Verbindung ist fehlgeschlagen.\nBitte einfach später noch einmal probieren.");
            table.Add(Str.Error_InvalidLogin, "Benutzername oder Passwort ist ungültig.");
            table.Add(Str.Error_InvalidPassword, "Das Passwort ist ungültig.");
            table.Add(Str.Error_InvalidProjectIdAccess, "Bitte gültige Projekt-Nummer und Code eingeben.");
            table.Add(Str.Error_SendingFeedbackFailed, "Das Senden des Feedbacks war leider nicht möglich.");
            table.Add(Str.Error_SendingLogFileFailed, "Das Senden der Fehlerdaten war leider nicht möglich.");
            table.Add(Str.Error_NewAppVersionRequired, "Diese Funktion benötigt die neue Version der App.\nJetzt updaten?");
            table.Add(Str.Error_CapturePanorama_CapturingFailed, "Beim Aufnehmen des Panoramas ist ein Fehler aufgetreten.\nFunktion wird von der Hardware nicht unterstützt.");
            table.Add(Str.Error_CapturePanorama_SavingFailed, "Beim Speichern des Panoramas ist ein Fehler aufgetreten.\nZu wenig Speicherplatz oder fehlerhafter Zugriff auf das Speichermedium.");
            table.Add(Str.Error_ShareCapturedPanoramaFailed, "Beim Teilen des Panoramas ist ein Fehler aufgetreten.\nWir helfen gerne weiter!");
            table.Add(Str.Error_SelectedProjectIsNull, "Das gewählte Projekt steht nicht mehr zur Auswahl.\nBitte aus der aktualisierten Liste wählen.");
            table.Add(Str.Error_ProjectAssetBundleDownloadFailed_NoInternetConnection, "Der Projekt-Download wurde unterbrochen.\nBitte die Internet-Verbindung prüfen und erneut versuchen.");
            table.Add(Str.Error_ProjectAssetBundleDownloadFailed_NoServerConnection, "Beim Download des Projekts ist ein Verbindungs-Fehler aufgetreten.\nBitte einfach später noch einmal probieren.");
            table.Add(Str.Error_ProjectAssetBundleDownloadFailed_NotFound, "Das Projekt ist nicht am Server vorhanden/freigegeben.\nWir bitten um ein Feedback mit angehängten Fehlerdaten.");
            table.Add(Str.Error_ProjectAssetBundleDownloadFailed_NewAppVersionRequired, "Für das Projekt wird eine neue Version der App benötigt.\nBitte die App zuerst updaten.");
            table.Add(Str.Error_ProjectAssetBundleDownloadFailed, "Beim Download des Projekts ist ein Fehler aufgetreten.\nBitte einfach später noch einmal probieren.");
            table.Add(Str.Error_ProjectAssetBundleLoadingFailed_LoadFromMemory, "Beim Laden des Projekts ist ein Fehler aufgetreten.\nMöglicherweise hilft ein Neustart der App.");
            table.Add(Str.Error_ProjectAssetBundleOpeningSceneFailed, "Beim Öffnen des Projekts ist ein Fehler aufgetreten.\nWir bitten um ein Feedback mit angehängten Fehlerdaten.");

            table.Add(Str.Error_InvalidData, "Die angegebenen oder gespeicherten Daten sind für diesen Vorgang ungültig.");
            table.Add(Str.Error_InvalidResponse, "Bei der Anfrage der Daten ist ein Fehler aufgetreten.");

            table.Add(Str.Http_500, "Die Bearbeitung am Server ist fehlgeschlagen.\nWir kümmern uns darum.");
            table.Add(Str.Http_404, "Die Bearbeitung ist fehlgeschlagen.\nDie angeforderten Daten wurden nicht gefunden.");
            table.Add(Str.Http_400, "Die Bearbeitung ist fehlgeschlagen.\nBitte die Eingabe überprüfen.");
            table.Add(Str.Http_401, "Die aktuelle Online-Sitzung ist nicht mehr gültig. Bitte erneut einloggen.");

            table.Add(Str.Validation_EmailRequired, "Bitte eine gültige E-mail Adresse eingeben.");
            table.Add(Str.Validation_PasswordRequired, "Bitte Passwort eingeben.");
            table.Add(Str.Validation_FeedbackDataRequired, "Bitte einen Text eingeben und/oder \"Fehlermeldungen anhängen\" wählen.");
            table.Add(Str.Validation_ProjectIdRequired, "Bitte gültige Projekt-Nummer eingeben.");
            table.Add(Str.Validation_AccessCodeRequired, "Bitte Zugriffs-Code eingeben.");

            table.Add(Str.Message_SendingFeedbackSucceeded, "Vielen Dank für das Feedback.");
            table.Add(Str.Message_SendingLogFileSucceeded, "Vielen Dank für die Fehlerdaten.");
            table.Add(Str.Message_DemoModeEnabled, "Demo-Modus wurde aktiviert.");
            table.Add(Str.Message_DemoModeDisabled, "Demo-Modus wurde deaktiviert.");
            table.Add(Str.Message_NoCapturedPanoramasAvailable, "Es sind keine Panorama-Aufnahmen vorhanden.\nPanorama-Aufnahmen können im 3D-Modus erstellt werden.");

            table.Add(Str.Dialog_ConfirmLogout, "Ausloggen?\nDie erneute Anmeldung erfordert eine Internet-Verbindung.");
            table.Add(Str.Dialog_ConfirmDeleteCapturedPanorama, "Panorama löschen?");
            table.Add(Str.Dialog_AskEnjoyment, "Freude an der App?");
            table.Add(Str.Dialog_AskForFeedback, "Möchtest Du uns Deine Meinung sagen?");
            table.Add(Str.Dialog_AskForErrorFeedback, "Dürfen wir bei Problemen helfen?");
            table.Add(Str.Dialog_AskForRating, "Möchtest Du die App im Store bewerten?");

            table.Add(Str.DialogAction_Ok, "OK");
            table.Add(Str.DialogAction_AppUpdate, "Update");
            table.Add(Str.DialogAction_Back, "Zurück");

            // The percentage comes in as the single argument, so
            // Get(Text_LoadingAssetBundleFromServer, 42) ends in "...42%".
            table.Add(Str.Text_LoadingAssetBundleFromLocalFile, "Das Projekt wird geladen.\n...{0}%");
            table.Add(Str.Text_LoadingAssetBundleFromServer, "Das Projekt wird vom Server geladen.\n...{0}%");
            table.Add(Str.Text_LoadingAssetBundle, "Das Projekt wird geladen.");
            table.Add(Str.Text_StyleNameLabel, "Stil: {0}");

            return table;
        }
    }
}
