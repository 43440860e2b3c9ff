/*
 * Renders the scene around this camera into a cubemap, converts it through a shader material into
 * an equirectangular JPG, puts the bytes of an XMP header resource in front of it, and hands the
 * result to subscribers of PanoramaCaptured. Capture runs the work as a coroutine spread over
 * several frames. The quality level is lowered only while the cubemap is rendered, and progress is
 * reported from 0 to 0.85 after each step that succeeds. The isCapturing flag blocks overlapping
 * captures until the coroutine ends, and any step that yields null ends in PanoramaCaptureFailed
 * instead of a result.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using QUARALIX.GALVEFEN_App.Utilities;

namespace QUARALIX.GALVEFEN_App.VR.Scripts
{
	[RequireComponent(typeof(Camera))]
	public class PanoramaCaptureCamScript : MonoBehaviour
	{
		/// <summary>
		/// Output size in pixels, used for both the render texture and the readback texture.
		/// </summary>
		public int outputWidth = 2048;
		public int outputHeight = 1024;

		/// <summary>
		/// Receives the finished JPG bytes; Capture refuses to start when nothing is subscribed.
		/// </summary>
		public event Action<byte[]> PanoramaCaptured;
		public event Action PanoramaCaptureFailed;
		public event Action<float> ReportPanoramaCaptureProgress;

		private readonly ClassLogger Log = new ClassLogger(typeof(PanoramaCaptureCamScript));

		private Camera		captureCam;
		private Shader		conversionShader;
		private Material	conversionMaterial;
		private RenderTexture	renderTexture;
		private bool		isCapturing;

		void Start() {
			this.captureCam = this.GetComponent<Camera> ();
			// The shader is looked up by name once, and the material built from it is reused for
			// every capture.
			this.conversionShader = Shader.Find ("QUARALIX/cubemapToEquirectangular");
			this.conversionMaterial = new Material(this.conversionShader);
		}


		public void Capture()
		{
			// Calls made while a capture is running are ignored, not queued.
			if (this.isCapturing) { return; }
			// With no receiver there is no use for the image, so the failure event fires right
			// away.
			if (this.PanoramaCaptured == null) {
				this.OnPanoramaCaptureFailed ();
				return;
			}
			this.isCapturing = true;
			this.StartCoroutine(this.Capture_Async());
		}

		// Performs capture in an async coroutine
		// Hack: We disable the Camera comonent to prevent Unity's Overlay-Camera maechanism from interfering by auto-rendering an overlay.:
		private IEnumerator Capture_Async()
		{
			this.OnReportPanoramaCaptureProgress (0f);

			// Force low-quality before capture, in order to speed things up:
			int initialQuality = QualitySettings.GetQualityLevel();
			Config.ApplyQuality (Config.QualityLevel_Capture);

			// Wait 1 Frame for the quality change to be applied.
			yield return null;

			// Capture with camera. For performance-reasons, this must be done with low-quality settings.
			this.captureCam.enabled = true;
			this.OnReportPanoramaCaptureProgress (0.1f);

			// Wait 1 Frame for the quality change to be applied.
			yield return null;

			// Rendered on the frame after the camera was enabled; the camera is switched off again
			// right after, whether or not a cubemap came back.
			Cubemap cubemap = this.GetCubemap (this.captureCam);
			this.captureCam.enabled = false;

			// re-apply high-quality:
			Config.ApplyQuality(initialQuality);

			if (cubemap != null) {
				this.OnReportPanoramaCaptureProgress (0.4f);
			}

			yield return null;

			// Conver cubemap to equirectangular JPG, then destroy cubemap.
			byte[] image = null;
			// A failed render skips conversion; image stays null and the later steps pass it
			// through to the failure event.
			if (cubemap != null) {
				image = this.CubemapToEquirectangularImage (cubemap);
				// The cubemap carries HideAndDontSave, so it has to be destroyed explicitly here.
				GameObject.DestroyImmediate (cubemap);
			}

			if (image != null) {
				this.OnReportPanoramaCaptureProgress (0.65f);
			}

			yield return null;

			// Free resources.
			if (this.renderTexture != null) {
				// The render texture from the conversion lives until here, a frame after its
				// pixels were read.
				GameObject.Destroy (this.renderTexture);
				this.renderTexture = null;
			}

			if (image != null)
			{
				// Example: a 500,000-byte JPG and a 1,000-byte header resource give 1,000 +
				// 499,980 = 500,980 bytes.
				image = this.CreateXMPHeaderImage (image);
			}

			if (image != null)
			{
				this.OnReportPanoramaCaptureProgress (0.85f);
			}

			yield return null;

			// Return JPG.
			this.isCapturing = false;
			// isCapturing is cleared before the events fire, so a handler may start the next
			// capture.
			if (image != null)
			{
				this.PanoramaCaptured (image);
			}
			else
			{
				this.OnPanoramaCaptureFailed ();
			}
		}

		private void OnPanoramaCaptureFailed ()
		{
			if (this.PanoramaCaptureFailed != null) {
				this.PanoramaCaptureFailed ();
			}
		}

		private void OnReportPanoramaCaptureProgress(float progress)
		{
			if (this.ReportPanoramaCaptureProgress != null) {
				this.ReportPanoramaCaptureProgress (progress);
			}
		}

		private Cubemap GetCubemap(Camera cam)
		{
			Cubemap cubemap = null;
			try
			{
				// Each face is 1024 pixels square, ARGB32, with no mipmaps; HideAndDontSave keeps
				// it out of the hierarchy and out of saved scenes.
				cubemap = new Cubemap (1024, TextureFormat.ARGB32, false);
				cubemap.hideFlags = HideFlags.HideAndDontSave;
				cubemap.filterMode = FilterMode.Bilinear;
				cubemap.anisoLevel = 1;

				// RenderToCubemap returns false when the platform cannot render to cubemaps, which
				// is reported as null rather than as an exception.
				if (cam.RenderToCubemap (cubemap)) 
				{
					return cubemap;
				}
				else
				{
					Log.Error("Failed to create cubemap. Hardware does not support this functionality.");
					return null;
				}
			}
			catch (Exception ex) 
			{
				// On an exception the partly set up cubemap is destroyed here, because the caller
				// only gets null and has nothing to free.
				if (cubemap != null)
				{
					UnityEngine.Object.Destroy (cubemap);
				}
				Log.Error(ex, "Failed to create cubemap.");
				return null;
			}
		}

		private byte[] CubemapToEquirectangularImage(Cubemap cubemap)
		{
			Texture2D panorama = null;
			try
			{
				// Kept in a field rather than a local so Capture_Async can destroy it a frame
				// later.
				this.renderTexture = new RenderTexture(this.outputWidth, this.outputHeight, 24);
				// Blit draws the cubemap through the conversion material into renderTexture and
				// leaves that texture as the active render target, which is what ReadPixels below
				// reads from.
				Graphics.Blit(cubemap, this.renderTexture, this.conversionMaterial);

				panorama = new Texture2D(this.outputWidth, this.outputHeight, TextureFormat.ARGB32, false);
				panorama.ReadPixels(new Rect(0, 0, this.outputWidth, this.outputHeight), 0, 0, false);
				panorama.Apply ();

				// 100 is the highest JPG quality EncodeToJPG accepts.
				return panorama.EncodeToJPG(100);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Failed to convert cubemap to image.");
				return null;
			}
			finally
			{
				// Runs on success and on failure, so the readback texture is destroyed either way
				// and the material keeps no texture after the call.
				if (panorama != null)
				{
					GameObject.Destroy (panorama);
				}
				if (conversionMaterial != null)
				{
					GameObject.Destroy (conversionMaterial.mainTexture);
					conversionMaterial.mainTexture = null;
				}
			}
		}

		// Creates an XMP panoram image by merging the XMP header with an existing JPG image, discarding its existing JPEG header
		private byte[] CreateXMPHeaderImage(byte[] image)
		{
			// Number of leading bytes removed from the encoded JPG before the header resource's
			// bytes are put in front.
			const int JPG_HEADER_SIZE = 20;
			try
			{
				// If the resource is missing, xmp is null, the access below throws, and the catch
				// turns that into a failed capture.
				TextAsset xmp = Resources.Load("xmp-header") as TextAsset;

				int body_size = image.Length - JPG_HEADER_SIZE;
				int image_size = xmp.bytes.Length + body_size;

				using (MemoryStream stream = new MemoryStream(image_size))
				{
					stream.Write(xmp.bytes, 0, xmp.bytes.Length);
					stream.Write(image, JPG_HEADER_SIZE, body_size);
					return stream.ToArray();
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Failed to merge XMP header.");
				return null;
			}
		}

		private int GetQualityLevelIndex(string qualitySettingName)
		{
			return Array.IndexOf (QualitySettings.names, qualitySettingName);
		}
	}
}
