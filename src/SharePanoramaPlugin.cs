/*
 * Shares an image through an Android send intent. shareImage starts the coroutine only while no
 * share is running. The coroutine waits for the end of the frame and writes the bytes of the
 * image01 text asset to a timestamped .png in persistent data. Outside the editor it then builds
 * an ACTION_SEND intent with the file URI, text and subject, and starts it from the current Unity
 * activity.
 */
using System.Collections;
using UnityEngine;
using System.IO;

public class SharePanoramaPlugin : MonoBehaviour
{
    /// <summary>
    /// Blocks a second share while one is in progress.
    /// </summary>
    bool isProcessing = false;

    string shareText = "galveFen\n";
    string website = "www.vrviewer.example\nhttp://www.vrviewer.example";
    string subject = "Test text";

    string imageName = "image01";

    public void shareImage()
    {
        if (isProcessing != true)
        {
            StartCoroutine(ShareScreenshot());
        }
    }

    IEnumerator ShareScreenshot()
    {
        isProcessing = true;
        yield return new WaitForEndOfFrame();
        // The flag is cleared even when loading or writing the image fails.
        try
        {
            Texture2D screenTexture = new Texture2D(1080, 1080, TextureFormat.RGB24, true);
            screenTexture.Apply();
            Destroy(screenTexture);



            // The asset bytes are written unchanged, and the intent below declares them as
            // image/png.
            byte[] dataToSave = Resources.Load<TextAsset>(imageName).bytes;
            // The file name has a resolution of one second, so two shares within the same second
            // write to the same file.
            string destination = Path.Combine(Application.persistentDataPath, System.DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".png");

            Debug.Log(destination);

            File.WriteAllBytes(destination, dataToSave);

            if (!Application.isEditor)
            {
                AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
                AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
                intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
                AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
                AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + destination);
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareText + website);
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
                intentObject.Call<AndroidJavaObject>("setType", "image/png");
                // The intent must be started from the running Unity activity, which is fetched
                // from UnityPlayer.
                AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
                currentActivity.Call("startActivity", intentObject);
            }
        }
        finally
        {
            isProcessing = false;
        }


    }
}
