/*
 * Static entry point for device-specific features such as an iOS store review request.
 */
using QUARALIX.GALVEFEN_App.Utilities;
using UnityEngine;
using UnityEngine.Rendering;

namespace QUARALIX.GALVEFEN_App.SystemAccess
{
    public static class DeviceFeatures
    {
        public static void iOS_RequestStoreReview()
        {
        }
    }
}
