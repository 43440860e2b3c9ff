/*
 * Wraps Unity's console logging for one class, prefixing each message with the class name and,
 * when set, an extra context string. Info, Warning and Error share the same formatting path and
 * differ only in the Unity log call they end with. The trace methods route through Info with a "##
 * " marker and are dropped from builds that lack their compile symbols. Exceptions raised while
 * logging are swallowed inside each method.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace QUARALIX.GALVEFEN_App.Utilities
{
    public class ClassLogger
    {
        #region -- Members --

        private string className;
        private string classNameString;

        #endregion

        #region -- Constructors --

        public ClassLogger(Type classType)
        {
            className = classType.Name;
            // Precomputed prefix for the case with no context string; for LivePanorama it is
            // "LivePanorama: ".
            classNameString = className + ": ";
        }

        #endregion

        #region -- Properties --

        /// <summary>
        /// Extra string to be logged after the className.
        /// </summary>
        public string DataContextString
        {
            get;
            set;
        }
        #endregion

        #region -- Methods --

        /// <summary>
        /// Calls are removed at compile time, argument evaluation included, unless UNITY_EDITOR is
        /// defined where the call is made.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public void EditorTrace(string message, params object[] values)
        {
            Info("## " + message, values);
        }

        /// <summary>
        /// With two Conditional attributes, the call is kept when either symbol is defined.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        [Conditional("DEVELOPMENT_BUILD")]
        public void DevTrace(string message, params object[] values)
        {
            Info("## " + message, values);
        }

        public void Info(string message, params object[] values)
        {
            try
            {
                string logString;

                // With context "Cam", a message "moved" from LivePanorama becomes "LivePanorama
                // (Cam): moved".
                if (!String.IsNullOrEmpty(DataContextString))
                {
                    logString = String.Format("{0} ({1}): {2}", className, DataContextString, message);
                }
                else
                {
                    logString = classNameString + message;
                }

                // A params call with no extra arguments passes an empty array, not null, so the
                // message still goes through LogFormat and literal braces in it are read as
                // placeholders; a resulting FormatException lands in the empty catch and nothing
                // is logged.
                if (values != null)
                {
                    Debug.LogFormat(logString, values);
                }
                else
                {
                    Debug.Log(logString);
                }
            }
            catch { }
        }

        public void Warning(string message, params object[] values)
        {
            try
            {
                string logString;

                if (!String.IsNullOrEmpty(DataContextString))
                {
                    logString = String.Format("{0} ({1}): {2}", className, DataContextString, message);
                }
                else
                {
                    logString = classNameString + message;
                }

                if (values != null)
                {
                    Debug.LogWarningFormat(logString, values);
                }
                else
                {
                    Debug.LogWarning(logString);
                }
            }
            catch { }
        }

        /// <summary>
        /// Appends the exception's ToString text on a new line; a null exception logs the message
        /// alone.
        /// </summary>
        public void Error(Exception exception, string message, params object[] values)
        {
            if (exception != null)
            {
                Error(message + "\n" + exception, values);
            }
            else
            {
                Error(message, values);
            }
        }

        public void Error(string message, params object[] values)
        {
            try
            {
                string logString;

                if (!String.IsNullOrEmpty(DataContextString))
                {
                    logString = String.Format("{0} ({1}): {2}", className, DataContextString, message);
                }
                else
                {
                    logString = classNameString + message;
                }

                if (values != null)
                {
                    Debug.LogErrorFormat(logString, values);
                }
                else
                {
                    Debug.LogError(logString);
                }
            }
            catch { }
        }
        #endregion
    }
}
