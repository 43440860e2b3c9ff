/*
 * Sets the scene's skybox either from a ready material or from a texture placed in a copy of a
 * serialized template material, and keeps at most one such skybox alive. Each new one destroys the
 * previous skybox material and its main texture, as OnDestroy does. After each change the touch
 * panorama viewer is reset to its starting orientation, and ActivateTouchViewer switches that
 * viewer on with the input object that drives it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace QUARALIX.GALVEFEN_App.VR.Scripts
{
	public class PanoramaSceneScript : MonoBehaviour
	{
		[SerializeField]
		private TouchPanoMovementHandler	TouchViewer;
		[SerializeField]
		private Material					CubemapSkyboxMaterial;
		[SerializeField]
		private Material					PanoramicSkyboxMaterial;


		// application of skybox .....................
		public void ApplySkyboxMaterial(Material material)
		{
			// The old skybox and its texture are destroyed, so the material passed in becomes
			// owned by the scene and is destroyed on the next change.
			this.DestroyCurrentPanorama ();
			RenderSettings.skybox = material;
			this.TouchViewer.Reset ();
		}

		public void ApplyCubemapSkyboxTexture(Texture2D panoramicTexture)
		{
			// Nothing happens when no template is assigned.
			if (this.CubemapSkyboxMaterial != null)
			{
				// A copy is used because the template itself would otherwise be destroyed with the
				// skybox on the next change.
				Material material = new Material (this.CubemapSkyboxMaterial);
				panoramicTexture.wrapMode = TextureWrapMode.Repeat;
				material.mainTexture = panoramicTexture;
				this.ApplySkyboxMaterial (material);
			}
		}

		public void ApplyPanoramicSkyboxTexture(Texture2D panoramicTexture)
		{
			if (this.PanoramicSkyboxMaterial != null)
			{
				Material material = new Material (this.PanoramicSkyboxMaterial);
				material.mainTexture = panoramicTexture;
				this.ApplySkyboxMaterial (material);
			}
		}

		public void ActivateTouchViewer(TouchMovementInput input)
		{
			this.TouchViewer.gameObject.SetActive (true);
			this.TouchViewer.MovementInput = input;
		}

		/// <summary>
		/// True only when a skybox is set and it has a main texture.
		/// </summary>
		public bool IsPanoramaApplied {
			get {
				return RenderSettings.skybox != null && RenderSettings.skybox.mainTexture != null;
			}
		}

		public void ActivateVRViewer()
		{
			// No Setting for VR-Viewer yet.
		}

		private void DestroyCurrentPanorama()
		{
			if (RenderSettings.skybox != null)
			{
				if (RenderSettings.skybox.mainTexture != null) {
					DestroyImmediate(RenderSettings.skybox.mainTexture);
					RenderSettings.skybox.mainTexture = null;
				}
				DestroyImmediate(RenderSettings.skybox);
				RenderSettings.skybox = null;
			}
		}

		private void OnDestroy()
		{
			this.DestroyCurrentPanorama ();
		}
	}
}
