using UnityEngine;
using QUARALIX.GALVEFEN_App.Monitoring;
using QUARALIX.GALVEFEN_App.Utilities;
using QUARALIX.GALVEFEN_App.DataAccess;

namespace QUARALIX.GALVEFEN_App.VR.Scripts
{
	public class ProjectWalkthroughProfiler : MonoBehaviour
	{
		private const float FPS_INTERVAL = 1.0f;
		private const int MAX_FRAMECOUNT = 100000;

		private readonly ClassLogger Log = new ClassLogger(typeof(ProjectWalkthroughProfiler));

		// Reporting
		private ProjectModel project;
		private bool bVRMode;

		// measuring
		private int currentIntervalFrames = 0;
		private float currentIntervalTime = 0.0f;
		private float currMinFPS = float.MaxValue;
		private int measuredFrameCount = 0;
		private float measuredFrameTime = 0.0f;
		private float totalRenderTime = 0.0f;
		private float currMaxFPS = 0.0f;
		private float lastBatteryLevel = 0.0f;
		private float totalBatteryDrain = 0.0f;
		private bool bStarted = false;
		private bool isAppPaused;

		public int TotalRenderTimeInSeconds
		{
			get
			{
				return Mathf.RoundToInt(this.totalRenderTime);
			}
		}

		public void StartProfiler(ProjectModel project, bool bVRMode)
		{
			this.project = project;
			this.bVRMode = bVRMode;
			// Takes the baseline battery reading that later drain is measured from.
			this.CalculateBatteryUsage ();
			this.bStarted = true;
		}

		private void Update()
		{
			if (!this.bStarted) { return; }

			// Frame-rate per session, excluding time paused (Pressing Escape-Key)
			if (this.measuredFrameCount < MAX_FRAMECOUNT)
			{
				// Counting stops at MAX_FRAMECOUNT, so the average FPS uses only the first 100000
				// frames. totalRenderTime keeps growing.
				this.measuredFrameCount++;
				this.measuredFrameTime += Time.deltaTime;
			}

			// Total Render Time inc
			this.totalRenderTime += Time.deltaTime;

			// Measure min/max FPS
			this.currentIntervalTime += Time.deltaTime;
			this.currentIntervalFrames++;
			if (this.currentIntervalTime > FPS_INTERVAL)
			{
				// Example: 61 frames over 1.02 s gives 59.8 FPS.
				float frameRate = this.currentIntervalFrames / this.currentIntervalTime;

				if (frameRate > this.currMaxFPS) 	{ this.currMaxFPS = frameRate; }
				if (frameRate < this.currMinFPS) 	{ this.currMinFPS = frameRate; }

				this.currentIntervalTime = 0;
				this.currentIntervalFrames = 0;
			}
				
			// update totalBatteryDrain when app is being paused.
			if (this.isAppPaused)
			{
				this.CalculateBatteryUsage ();
			}
		}

		private void CalculateBatteryUsage()
		{
			float batteryLevel = SystemInfo.batteryLevel;
			// Unity reports battery level as 0..1.
			if (batteryLevel <= 0) { return; }		// <0=Not supported on device, 0=Battery empty.

			// Ignore drain while app is paused, or during charging
			if (!this.isAppPaused && this.lastBatteryLevel > 0 && SystemInfo.batteryStatus == BatteryStatus.Discharging)
			{
				this.totalBatteryDrain += (this.lastBatteryLevel - batteryLevel);
			}

			// Reset values after every interval.
			this.lastBatteryLevel = batteryLevel;

			this.isAppPaused = false;
		}

		private void OnApplicationFocus(bool hasFocus)
		{
			// We have to calculate the battery usage on pause, because OnDestroy() is not guaranteed to fire, when the app is being closed.
			if (!hasFocus) {
				this.CalculateBatteryUsage ();
				this.isAppPaused = true;
			}
		}

		private void OnApplicationPause(bool pauseStatus)
		{
			// We have to calculate the battery usage on pause, because OnDestroy() is not guaranteed to fire, when the app is being closed.
			if (pauseStatus)
			{
				this.CalculateBatteryUsage ();
				this.isAppPaused = true;
			}
		}

		private void OnDestroy()
		{
			if (!this.bStarted) { return; }

			// Ignore brief retries.
			if (this.totalRenderTime < 2.0f) { return; }

			// Update totalBatteryDrain one more time.
			CalculateBatteryUsage ();

			// Calculate Battery Drain in 10min:
			int drainIn10Min = -1;
			if (this.totalBatteryDrain > 0) {
				// Drain fraction × 100 % × 600 s / rendered seconds. Example: 0.05 drained over
				// 300 s gives 0.05 × 60000 / 300 = 10 %. It stays -1 when no drain was seen.
				drainIn10Min = Mathf.RoundToInt (this.totalBatteryDrain * 60000.0f / this.totalRenderTime);
			}

			// Calculate AverageFrameRate
			float averageFrameRate = this.measuredFrameTime > 0.0f ? 
				this.measuredFrameCount / this.measuredFrameTime :
				0.0f;

			// Log
			var renderMode = this.bVRMode ? "VR" : "Touch";
			this.Log.Info ("Project {0}-{1}: Mode = {2}; Duration = {3} sec; {4} Frames/{5} sec = {6} FPS; MinFPS = {7}; MaxFPS = {8}; Battery/10min = {9}%", 
				Config.ProjectIdString (this.project.id), this.project.UsedBundleVersion, renderMode,
				Mathf.RoundToInt (this.totalRenderTime),
				this.measuredFrameCount, Mathf.RoundToInt (this.measuredFrameTime), Mathf.RoundToInt (averageFrameRate),
				Mathf.RoundToInt(this.currMinFPS), Mathf.RoundToInt(this.currMaxFPS),
				drainIn10Min >= 0 ? drainIn10Min.ToString() : "?");

			// Report
			Report.ProfilingProjectWalkthrough (
				this.project.isPublic ? this.project.id : 0,
				Mathf.RoundToInt(this.totalRenderTime),
				this.bVRMode,
				Mathf.RoundToInt(averageFrameRate),
				drainIn10Min
			);
		}
	}
}
