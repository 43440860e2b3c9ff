/*
 * Round-trip check of an Android Java plugin. On Start it calls the plugin's static getMessage and
 * logs the result. It then calls testCallback with Plugins, the name of the callback method below
 * and a message, and TestPlugin_CallbackFromJava logs whatever arrives. Any exception thrown
 * during these calls is swallowed, so Start always returns normally.
 */
using QUARALIX.GALVEFEN_App.Utilities;
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.SystemAccess
{
    /* Documentation
     * https://docs.unity3d.com/Manual/PluginsForIOS.html
     * http://answers.unity3d.com/questions/1120629/access-native-ios-objective-c-code-from-a-unity-an.html
     * https://developer.android.com/guide/topics/ui/notifiers/notifications.html?hl=de
     */
    public class TestPlugin : MonoBehaviour
    {
        public TestPlugin()
        {
        }

        // Use this for initialization
        void Start()
        {
            try
            {
                AndroidJavaClass plugin = new AndroidJavaClass("com.galvefen.app.plugins.test.Test_Plugin");

                if (plugin != null)
                {
                    string message = plugin.CallStatic<string>("getMessage");

                    Debug.Log("PluginHandler: " + message);

                    // The second argument must match the name of the method below, which receives
                    // the reply.
                    plugin.CallStatic("testCallback", "Plugins", "TestPlugin_CallbackFromJava", "Message from Unity to Plugin and back");
                }
            }
            catch
            {
            }
        }

        public void TestPlugin_CallbackFromJava(string message)
        {
            Debug.Log("TestPlugin_CallbackFromJava: " + message);
        }
    }
}
