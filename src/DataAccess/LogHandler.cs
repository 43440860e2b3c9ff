/*
 * Appends Unity log messages from any thread to the file at Config.LogFilePath, throttling floods
 * of messages. Awake checks the file size, opens the file and subscribes to Unity's threaded log
 * event; OnDestroy unsubscribes and closes it. The message handler and Update share one counter
 * and two flags: the handler counts messages and marks the frame, and Update counts consecutive
 * frames that had messages, clearing both only after a frame with none. OpenLogFile, CloseLogFile
 * and the handler all lock the same instance, so the writer is never touched by two of them at
 * once.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.DataAccess
{
    public class LogHandler : MonoBehaviour
    {
        private StreamWriter writer = null;
        private bool shouldBeOpened = false;
        /// <summary>
        /// Limit in bytes, compared with FileInfo.Length; a larger file is deleted on startup.
        /// </summary>
        private long maxLogFileSize = 2000000;

        /// <summary>
        /// Counts messages plus consecutive frames with messages; reset only by a frame without any
        /// message or when a block begins.
        /// </summary>
        private int logFrameCounter = 0;
        private int maxLogFrameCount = 5;
        /// <summary>
        /// Set by every incoming message, even blocked ones, so a block lasts until one frame
        /// passes with no message at all.
        /// </summary>
        private bool bFrameHasLog = false;
        private bool bBlockLogging = false;

        /// <summary>
        /// A line whose write failed, kept so that it is written with an error marker before the
        /// next successful write.
        /// </summary>
        private string crashedLogEntry = null;

        private void Awake()
        {
            // With neither development config nor live logging, no file is opened and no handler
            // subscribes, so nothing is logged.
            if (!Config.bIsDevelopmentConfig &&
                !Config.IsLiveLoggingEnabled)
            {
                return;
            }

            if (Config.bIsDevelopmentConfig)
            {
                // Example: 5 becomes 10 and 2000000 becomes 8000000; Start then sets the frame
                // count from Config, so only the size change outlasts Awake.
                maxLogFrameCount *= 2;
                maxLogFileSize *= 4;
            }

            CheckLogfileSize();
            // CheckLogfileSize has already opened the file, so this returns at once because the
            // writer is set.
            OpenLogFile();
            Application.logMessageReceivedThreaded += Application_logMessageReceivedThreaded;
        }

        private void Start()
        {
            maxLogFrameCount = Config.MaxLogFramesCount;
        }

        private void Update()
        {
            if (bFrameHasLog)
            {
                if (!bBlockLogging)
                {
                    logFrameCounter++;

                    if (logFrameCounter >= maxLogFrameCount)
                    {
                        // This goes through the handler, which also sets the frame flag and bumps
                        // the counter; the counter is then zeroed here.
                        Application_logMessageReceivedThreaded("-- LOG SPAM (each frame) --", null, LogType.Warning);
                        bBlockLogging = true;
                        logFrameCounter = 0;
                    }
                }
            }
            else
            {
                logFrameCounter = 0;
                bBlockLogging = false;
            }

            // Cleared after the check, so the next Update sees only messages that arrived since
            // this one.
            bFrameHasLog = false;
        }

        private void CheckLogfileSize()
        {
            // must be closed for delete to succeed
            CloseLogFile();

            var wasFileTooBig = false;

            try
            {
                if (File.Exists(Config.LogFilePath))
                {
                    var fileInfo = new FileInfo(Config.LogFilePath);

                    if (fileInfo.Length > maxLogFileSize)
                    {
                        File.Delete(Config.LogFilePath);

                        wasFileTooBig = true;
                    }
                }
            }
            catch
            { }

            // Reopening here creates a new file if the old one was deleted, and the header is
            // written before the size note.
            OpenLogFile();

            if (wasFileTooBig)
            {
                // note that this write is invisible in the debug console, because it's bypassing Unitys
                // log facility.
                Application_logMessageReceivedThreaded("-- Logfile deleted by file size limit --", null, LogType.Log);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void OpenLogFile ()
        {
            // Set even if opening fails, so the handler retries opening on each later message.
            shouldBeOpened = true;
            if (writer != null)
            {
                return;
            }

            try
            {
                // AppendText creates the file if it is missing and otherwise appends to it.
                writer = File.AppendText(Config.LogFilePath);
                writer.AutoFlush = true; // for SATs
                writer.Write(string.Format("\n\nStart logging {0:yyyy-MM-dd HH:mm:ss}\n\n", DateTime.UtcNow));
            }
            catch
            {
                // On failure the writer is left null, so the handler drops messages until a later
                // open succeeds.
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void CloseLogFile ()
        {
            // Cleared first, so the handler drops any message until OpenLogFile is called again.
            shouldBeOpened = false;
            if (writer != null)
            {
                try
                {
                    // A line held back after a failed write gets one more try before the file
                    // closes; errors are ignored so that Close always runs.
                    WriteCrashedLogEntry();
                    writer.Flush();
                }
                catch
                {

                }

                writer.Close();
                writer = null;
            }
        }

        // Messages arrive on any thread, so the writer is only used by one call at a time.
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void Application_logMessageReceivedThreaded(string condition, string stackTrace, LogType type)
        {
            bFrameHasLog = true;

            if (bBlockLogging || !shouldBeOpened)
            {
                return;
            }

            if (writer == null)
            {
                // Reopens after an earlier write failure had closed the writer.
                OpenLogFile();
            }

            if (writer == null)
            {
                return;
            }

            logFrameCounter++;
            string logEntry = null;
            // Example: with a limit of 5 and the counter already at 5, the sixth message raises it
            // to 6 and writes the spam note instead of its own text, then blocks.
            if (logFrameCounter > maxLogFrameCount)
            {
                type = LogType.Warning;
                logEntry = "-- LOG SPAM (same frame) --";
                bBlockLogging = true;
            }
            else
            {
                logEntry = string.Format("{0:MM-dd HH:mm:ss} [{1}] {2}", DateTime.UtcNow, type, condition);
            }

            try
            {
                // Writes any earlier failed line first, so it comes before the current one in the
                // file.
                WriteCrashedLogEntry();

                writer.WriteLine(logEntry);
            }
            catch
            {
                // don't call Debug.Log with errors, else we get an endless loop that crashes the app
                crashedLogEntry = logEntry;
                // Dropping the writer makes the next message reopen the file and then write this
                // held line.
                writer.Close();
                writer = null;
            }
        }

        private void WriteCrashedLogEntry()
        {
            if (!string.IsNullOrEmpty(crashedLogEntry))
            {
                writer.WriteLine(crashedLogEntry);
                writer.WriteLine("-- LOGFILE WRITE ERROR --");
                crashedLogEntry = null;
            }
        }

        private void OnDestroy()
        {
            // Unsubscribed before closing, so no new message reaches the handler while the file
            // shuts.
            Application.logMessageReceivedThreaded -= Application_logMessageReceivedThreaded;
            CloseLogFile();
        }
    }
}
