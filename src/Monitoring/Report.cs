/*
 * Turns app actions into named analytics events. Each public method packs its arguments into a
 * string-keyed dictionary and passes it, with a per-event Config flag, to the private CustomEvent.
 * CustomEvent is the single exit point: in a development config or the editor it only writes the
 * event to the Unity log, and otherwise it sends the event through Unity Analytics when the flag
 * is set. No state is kept between calls, so the methods can be called in any order.
 */
using static QUARALIX.GALVEFEN_App.UI.Scripts.Enums;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Analytics;

namespace QUARALIX.GALVEFEN_App.Monitoring
{
    /// <summary>
    /// Methods for reporting custom events to Analytics.
    /// </summary>
    public static class Report
    {
        /// <summary>
        /// Report a 'nav.view' event which is triggered by a fragment based context switch.
        /// </summary>
        /// <param name="view">Type of view.</param>
        public static void NavView(View view)
        {
            // Views whose underlying enum value is below 100 are not reported, and no dictionary
            // is built for them.
            if ((int)view < 100)
                return;

            IDictionary<string, object> eventData = new Dictionary<string, object> { { "view", view.ToString() } };
            // The Config flag decides only whether the event reaches Analytics; development or
            // editor runs log it either way.
            CustomEvent(Config.Report_NavView, "nav.view", eventData);
        }

        /// <summary>
        /// Report a 'nav.openProject' event which is triggered by a user selecting a project to open.
        /// </summary>
        /// <param name="projectId">Project id.</param>
        /// <param name="mode">Visualization mode.</param>
        /// <param name="styleName">Name of applied style.</param>
        public static void NavOpenProject(int projectId, int mode, string styleName)
        {
            string visualizationMode = string.Empty;
            // Maps the numeric mode to a label. Any value outside 0 to 3 falls to default, which
            // leaves the label as an empty string that is still sent.
            switch (mode)
            {
                case 0:
                    visualizationMode = "VR";
                    break;
                case 1:
                    visualizationMode = "3D";
                    break;
                case 2:
                    visualizationMode = "Pano";
                    break;
                case 3:
                    visualizationMode = "PanoTour";
                    break;
                default:
                    break;
            }

            // The id is the Config project string prefixed with P. The style name goes in
            // unchanged, so a null name shows as <null> in the log.
            IDictionary<string, object> eventData = new Dictionary<string, object>
            {
                { "id", "P" + Config.ProjectIdString(projectId) },
                { "mode", visualizationMode },
                { "style", styleName },
            };
            CustomEvent(Config.Report_NavOpenProject, "nav.openProject", eventData);
        }

        public static void NavCapturePanorama()
        {
            // Events with no payload pass a null dictionary, and CustomEvent then logs just the
            // event name.
            CustomEvent(Config.Report_NavCapturePanorama, "nav.capturePanorama");
        }

        public static void NavShareCapturedPanorama()
        {
            CustomEvent(Config.Report_NavShareCapturedPanorama, "nav.shareCapturedPanorama");
        }

        public static void NavDeleteCache()
        {
            CustomEvent(Config.Report_NavDeleteCache, "nav.deleteCache");
        }

        public static void NavDemoMode(bool bEnabled)
        {
            IDictionary<string, object> eventData = new Dictionary<string, object> { { "enabled", bEnabled } };
            CustomEvent(Config.Report_NavDemoMode, "nav.demoMode", eventData);
        }

        public static void NavIntroEvaluationOk(bool bOk)
        {
            IDictionary<string, object> eventData = new Dictionary<string, object> { { "ok", bOk } };
            CustomEvent(Config.Report_NavIntroEvaluationOk, "nav.navIntroEvaluationOk", eventData);
        }

        public static void ProfilingProjectWalkthrough(int projectId, int duration, bool bVRMode, int avgFps, float batteryDrainPer10Minutes)
        {
            // A project id of zero or less is sent as an empty id. The boolean picks only between
            // VR and 3D, unlike the four labels in NavOpenProject.
            IDictionary<string, object> eventData = new Dictionary<string, object>
            {
                { "id", projectId > 0 ? "P" + Config.ProjectIdString(projectId) : string.Empty },
                { "mode", bVRMode ? "VR" : "3D" },
                { "duration", duration },
                { "fps", avgFps }
            };
            // Battery drain is optional: a zero or negative reading leaves out the bd key rather
            // than sending zero.
            if (batteryDrainPer10Minutes > 0.0f)
                eventData.Add("bd", batteryDrainPer10Minutes);
            
            CustomEvent(Config.Report_ProfilingProjectWalkthrough, "pfl.project", eventData);
        }


        // ########################

        static void CustomEvent(bool bEnabledForAnalytics, string customEventName, IDictionary<string, object> eventData = null)
        {
            // Logging takes priority over sending: in development or editor runs nothing goes to
            // Analytics, even when the flag is true.
            if (Config.bIsDevelopmentConfig || Application.isEditor)
            {
                StringBuilder sb = new StringBuilder();
                if (eventData != null)
                {
                    foreach (var kvp in eventData)
                    {
                        // Each pair is written as key: value; with a trailing space, so
                        // NavDemoMode(true) logs ### Report - nav.demoMode > enabled: True;
                        sb.AppendFormat("{0}: {1}; ", kvp.Key, kvp.Value != null ? kvp.Value.ToString() : "<null>");
                    }
                }
                // The > separator is added only when at least one pair was written.
                Debug.LogFormat("### Report - {0}{1}", customEventName, sb.Length > 0 ? " > " + sb.ToString() : string.Empty);
            }
            else if (bEnabledForAnalytics)
            {
                Analytics.CustomEvent(customEventName, eventData);
            }
        }       
    }
}
