/*
 * On-screen FPS and memory readout, refreshed once per updateInterval seconds of real time. Update
 * counts frames. When the interval has passed, HandleFPS turns the count into a rate and resets
 * it, and then the interval start moves to now. Memory figures appear only in debug builds;
 * otherwise their label is hidden at Start.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Profiling;

namespace QUARALIX.GALVEFEN_App.UI.Views.Development
{
    public class AppProfiler : MonoBehaviour
    {
        [SerializeField]
        private Text lblFPS;
        [SerializeField]
        private Text lblMemory;
        private float lastUpdateTime;
        private int framesInInterval;

        public float updateInterval = 0.5f;
        void Start()
        {
            lblMemory.text = string.Empty;
            lblFPS.text = string.Empty;

            // realtimeSinceStartup is unaffected by Time.timeScale, so the readout stays correct
            // while the game is paused or slowed.
            lastUpdateTime = Time.realtimeSinceStartup;
            if (!Debug.isDebugBuild)
            {
                lblMemory.gameObject.SetActive(false);
            }
        }

        void Update()
        {
            ++framesInInterval;
            if (lastUpdateTime + updateInterval <= Time.realtimeSinceStartup)
            {
                HandleFPS();
                if (Debug.isDebugBuild)
                {
                    // Dividing by 1048576 turns byte counts into megabytes.
                    lblMemory.text = string.Format("Mem [MB]: {0:F2}/{1:F2} (Mono {2:F2}/{3:F2})",
                        Profiler.usedHeapSizeLong / 1048576f,
                        Profiler.GetTotalReservedMemoryLong() / 1048576f,
                        Profiler.GetMonoUsedSizeLong() / 1048576f,
                        Profiler.GetMonoHeapSizeLong() / 1048576f);
                }
                // Must come after HandleFPS, which measures elapsed time from the old value.
                lastUpdateTime = Time.realtimeSinceStartup;
            }
        }

        private void HandleFPS()
        {
            // Example: 15 frames counted over 0.5 s gives 30.00 FPS, shown in green.
            float curFPS = framesInInterval / (Time.realtimeSinceStartup - lastUpdateTime);

            lblFPS.text = string.Format("{0:F2} FPS", curFPS);
            if (curFPS < 10f)
            {
                lblFPS.color = Color.red;
            }
            else if (curFPS < 30f)
            {
                lblFPS.color = Color.yellow;
            }
            else
            {
                lblFPS.color = Color.green;
            }

            framesInInterval = 0;
        }
    }
}
