// Stand-in for Unity's UnityEngine.XR.XRSettings: no headset is driven; it keeps which device is loaded and
// whether XR rendering is on (only possible while a device is loaded), and records and prints each switch.
using UnityEngine.StandIn;

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        private static bool xrEnabled;

        public static string loadedDeviceName { get; private set; } = string.Empty;

        public static bool enabled
        {
            get { return xrEnabled; }
            set
            {
                bool on = value && loadedDeviceName.Length > 0;
                if (on != xrEnabled)
                    Engine.Record("[XR] " + (on ? "on (" + loadedDeviceName + ")" : "off"));
                xrEnabled = on;
            }
        }

        public static void LoadDeviceByName(string deviceName)
        {
            loadedDeviceName = deviceName ?? string.Empty;
            enabled = xrEnabled;
        }
    }
}
