/*
 * Uploads the application's log file to a server through ServiceAccess and controls when the log
 * is open for writing. Start caches the sibling LogHandler, ServiceAccess and FileSystemAccess
 * components, so SendLogFileToServer and the open/close helpers only work after Start has run. A
 * send closes the log, reads its bytes and hands them to the service. The success callback deletes
 * the log and reopens a fresh one, while each failure path reopens the log unchanged. Each outcome
 * reaches OnSystemMessage listeners as a localized text.
 */
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.Utilities;
using System;
using UnityEngine;
using System.IO;

namespace QUARALIX.GALVEFEN_App.BusinessLogic
{
    public class LogFileManager : MonoBehaviour
    {
        #region ClassMembers
        public static LogFileManager Instance { get; private set; }
        /// <summary>
        /// Receives a localized success or failure text after a send attempt; nothing is raised
        /// when the log file does not exist.
        /// </summary>
        public event Action<string> OnSystemMessage;

        private LogHandler logHandler;
        private ServiceAccess service;
        private FileSystemAccess filesystem;

        private readonly ClassLogger Log = new ClassLogger(typeof(LogFileManager));
        #endregion

        #region PublicInterface
        /// <summary>
        /// The singleton is set in the constructor, and a second instance throws, so only one
        /// LogFileManager may exist at a time.
        /// </summary>
        public LogFileManager()
        {
            if (LogFileManager.Instance != null)
            {
                throw new System.Exception("LogFileManager constructor called but Singleton is already set!");
            }
            LogFileManager.Instance = this;
        }

        private void OnDestroy()
        {
            // A later instance, e.g. after a scene reload, can then set the singleton again.
            if (LogFileManager.Instance == this)
            {
                LogFileManager.Instance = null;
            }
        }

        void Start()
        {
            // The components are looked up on this GameObject, and any that is missing stays null;
            // a null logHandler makes SendLogFileToServer log an error and return.
            logHandler = GetComponent<LogHandler>();
            service = GetComponent<ServiceAccess>();
            filesystem = GetComponent<FileSystemAccess>();
        }

        public void SendLogFileToServer()
        {
            if (logHandler == null)
            {
                Log.Error("LogHandler not found.");
                return;
            }

            Log.Info("Send logfile to server: " + Config.LogFilePath);

            try
            {
                // When no log file exists, nothing is closed, sent or reported.
                if (File.Exists(Config.LogFilePath))
                {
                    // The handler closes the file before the bytes are read, so it is not writing
                    // to it meanwhile; each branch below that does not clear the log reopens it.
                    logHandler.CloseLogFile();

                    byte[] logfileBytes = File.ReadAllBytes(Config.LogFilePath);

                    // An empty file counts as a failure: the log is reopened and the failure
                    // message is raised without contacting the server.
                    if (logfileBytes != null && logfileBytes.Length > 0)
                    {
                        service.SendLogFile(
                            "log.txt",
                            logfileBytes,
                            () =>
                            {
                                // ClearLogFile deletes the uploaded content and reopens a fresh
                                // log, so the same entries are not sent again.
                                ClearLogFile();
                                Log.Info("Logfile successfully sent to server: " + Config.LogFilePath);
                                SendingLogFileSucceeded();
                            },
                            (error, errorParams) =>
                            {
                                logHandler.OpenLogFile();
                                Log.Error("Failed to send logfile to server: " + Config.LogFilePath);
                                SendingLogFileFailed();
                            }
                        );
                    }
                    else
                    {
                        logHandler.OpenLogFile();
                        Log.Warning("Failed to send logfile to server - Logfile is empty: " + Config.LogFilePath);
                        SendingLogFileFailed();
                    }
                }
            }
            catch (Exception e)
            {
                logHandler.OpenLogFile();
                Log.Error(e, "Failed to send logfile: {0}", Config.LogFilePath);
                SendingLogFileFailed();
            }
        }

        private void SendingLogFileSucceeded()
        {
            if (OnSystemMessage != null)
            {
                OnSystemMessage(StringTable.Get(StringTable.Str.Message_SendingLogFileSucceeded));
            }
        }

        private void SendingLogFileFailed()
        {
            if (OnSystemMessage != null)
            {
                OnSystemMessage(StringTable.Get(StringTable.Str.Error_SendingLogFileFailed));
            }
        }

        /// <summary>
        /// Closes before deleting so the handler no longer holds the file, then reopens an empty
        /// log at the same path.
        /// </summary>
        public void ClearLogFile()
        {
            CloseLogFile();
            filesystem.DeleteFile(Config.LogFilePath);
            StartLogFile();
        }

        /// <summary>
        /// Does nothing when Start found no LogHandler.
        /// </summary>
        public void StartLogFile()
        {
            if (logHandler != null)
            {
                logHandler.OpenLogFile();
            }
        }

        public void CloseLogFile()
        {
            if (logHandler != null)
            {
                logHandler.CloseLogFile();
            }
        }
        #endregion
    }
}
