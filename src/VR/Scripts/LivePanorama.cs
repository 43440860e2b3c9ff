/*
 * Switches the viewer into a static panorama after a period of stillness and back again when input
 * is held. After viewerIdleTime seconds with no movement or input, the scene is rendered from
 * viewCenterReferenceObject into a cubemap, MODEL and SCENE are hidden, and the cubemap is shown
 * on a sphere at that point. Holding any key for inputThresholdTime seconds undoes this. The
 * controller's enabled flag doubles as the mode flag, and lastActionTime limits switches to one
 * per minSecondsPerAction.
 */
using System;
using System.Collections.Generic;
using QUARALIX.GALVEFEN_App.Utilities;
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.VR.Scripts
{
    public class LivePanorama : MonoBehaviour
    {
        #region -- Members --
        private readonly ClassLogger  Log = new ClassLogger(typeof(LivePanorama));

        public string lowCaptureQualityName = "LowCapturePanorama";
        
        public string highCaptureQualityName = "HighCapturePanorama";

        public string displayQualityName = "DisplayPanorama";

        /// <summary>
        /// Edge length of each cubemap face; at 1024 the six ARGB32 faces take 6 x 1024 x 1024 x 4
        /// = 25,165,824 bytes, about 24 MiB, per capture.
        /// </summary>
        public int panoramaResolution = 1024;

        private List<GameObject> secondaryDisplayObjects = new List<GameObject>();
        private List<GameObject> primaryDisplayObjects = new List<GameObject>();
        /// <summary>
        /// Parallel to primaryDisplayObjects: entry i holds the lightmap index that object i's
        /// renderer had at Start, and SetLightMapEnabled relies on that alignment.
        /// </summary>
        private List<int> primaryDisplayObjectsLightIndex = new List<int>();

        public GameObject viewCenterReferenceObject;
        
        public UnityEngine.Object panoramaSpherePrefab;
        
        // Used to disable panorama mode on input
        private CharacterController character;

        // During ActivatePanorama mode, all design assets are hidden, for storage in a Cubemap image (generatedCubemap)
        private GameObject modelObject;
        private GameObject sceneObject;
        /// <summary>
        /// Stays -1 until resolved; GetQualityLevelIndex also yields -1 when the named preset does
        /// not exist.
        /// </summary>
        private int captureQualityLevel = -1;
        private int displayQualityLevel = -1;
        /// <summary>
        /// Cap in seconds on Time.deltaTime while a mode switch runs, so the long capture frame is
        /// not clamped to the default maximum.
        /// </summary>
        private float captureMaxFrameDeltaTime = 2;
        private bool bLogCurrentCaptureTime = false;
        
        // Preview of Live Panoramic Render during Panorama Mode. When the user activates Panorama Mode, assets
        // are hidden, the cubemap is rendered, and they are then displayed onto a sphere, which is drawn overlapping the
        // original position of the model object.
        private GameObject instantiatedPanoramaMesh;

        // Instance of the Camera class that wil set into the model object to compute the cubemap content
        private Camera instantiatedCamera;

        // Preview material (dynamic) instance contains preview texture (cubemap)
        private Material panoramaMeshMaterial;

        // Preview texture - cubemap dynamically created at panorama summon
        private Cubemap generatedCubemap = null;

        private float defaultMaxFrameDeltaTime;
        
        private int defaultQualityLevel=-1;

        public float viewerIdleTime = 3;
        
        public float inputThresholdTime = .30f; // 0.30 seconds

        /// <summary>
        /// Time of the last switch attempt; Update ignores input and stillness until
        /// minSecondsPerAction seconds after it.
        /// </summary>
        private float lastActionTime;

        private float minSecondsPerAction = 1.0f;

        private Vector3 lastViewerPosition;

        /// <summary>
        /// Start time of the current continuous key hold in panorama mode; 0 means no hold is being
        /// timed.
        /// </summary>
        private float lastInputActionTime;

        private float lastViewerIdleTime;

        /// <summary>
        /// Consecutive failed captures; only a successful ActivatePanorama resets it.
        /// </summary>
        private int failCount = 0;
        #endregion

        #region -- Properties --
        public bool IsInPanoramaMode
        {
            get
            {
                // Any other code that disables the controller also makes this read as panorama
                // mode.
                return !character.enabled;
            }
        }
        #endregion

        #region -- Methods --
        private void Start()
        {
            modelObject = GameObject.Find("MODEL");
            sceneObject = GameObject.Find("SCENE");
            if (modelObject == null || sceneObject == null)
            {
                Log.Warning("'MODEL' and 'SCENE' GameObjects required for LivePanorama Script!");
                // An inactive object gets no Update, so nothing touches the missing objects; a
                // disabled script has nothing to release in OnDestroy.
                gameObject.SetActive(false);
                enabled = false;
                return;

            }
            
            // Saved so each mode switch and OnDestroy can restore the project's frame delta cap.
            defaultMaxFrameDeltaTime = Time.maximumDeltaTime;
            
            defaultQualityLevel = QualitySettings.GetQualityLevel();
            // The high capture preset is tried only when the current quality index is above 0; if
            // that index is 0, or the high preset is absent, the low preset is looked up instead.
            if (defaultQualityLevel > 0)
            {
                captureQualityLevel = GetQualityLevelIndex(highCaptureQualityName);
            }
            if (captureQualityLevel < 0)
            {
                captureQualityLevel = GetQualityLevelIndex(lowCaptureQualityName);
            }

            displayQualityLevel = GetQualityLevelIndex(displayQualityName);

            character = gameObject.GetComponent<CharacterController>();

            if (viewCenterReferenceObject == null)
            {
                viewCenterReferenceObject = gameObject;
            }

            lastViewerPosition = gameObject.transform.position;
            
            CreatePanoramaMesh();
            
            //  Create the camera instance used in the rendering process
            instantiatedCamera = new GameObject("CubemapCamera", typeof(Camera)).GetComponent<Camera>();
            // A near plane of 0.01 keeps geometry close to the view centre from being clipped out
            // of the capture.
            instantiatedCamera.nearClipPlane = 0.01f;
            instantiatedCamera.gameObject.SetActive(false);

            // Must run while MODEL and SCENE are still active, because their renderers are
            // collected here.
            InitializeAllMeshes();
            
            SetSecondaryDisplayObjectsActive(false);
        }

        private void Update()
        {
            if (bLogCurrentCaptureTime)
            {
                bLogCurrentCaptureTime = false;
            }

            //Blocking out multiple texture generation
            if (lastActionTime + minSecondsPerAction < Time.timeSinceLevelLoad)
            {
                // Input.anyKey is true while any key or mouse button is held.
                var inputThisUpdate = Input.anyKey;
                if (IsInPanoramaMode)
                {
                    if ( inputThisUpdate )
                    {
                        // With inputThresholdTime 0.30, a hold first seen at 10.00 s deactivates
                        // on the first frame at or after 10.30 s; releasing the key before then
                        // resets the timer.
                        if (lastInputActionTime == 0)
                        {
                            lastInputActionTime = Time.timeSinceLevelLoad;
                        }
                        else if (lastInputActionTime + inputThresholdTime <= Time.timeSinceLevelLoad)
                        {
                            DeactivatePanorama();
                        }
                    }
                    else
                    {
                        lastInputActionTime = 0;
                    }
                }
                else
                {
                    // Unity's Vector3 equality tolerates differences below about 1e-5, so tiny
                    // drift still counts as standing still.
                    if (inputThisUpdate == false && gameObject.transform.position == lastViewerPosition)
                    {
                        //Check if enough idle time has passed
                        if (lastViewerIdleTime == 0)
                        {
                            // With viewerIdleTime 3, a still period first seen at 20 s activates
                            // the panorama at or after 23 s; any input or movement restarts the
                            // count from the new position.
                            lastViewerIdleTime = Time.timeSinceLevelLoad;
                        }
                        else if (lastViewerIdleTime + viewerIdleTime <= Time.timeSinceLevelLoad)
                        {
                            ActivatePanorama();
                        }
                    }
                    else
                    {
                        lastViewerIdleTime = 0;
                        lastViewerPosition = gameObject.transform.position;
                    }
                }
            }
        }

        // This method must get a List of primary and secondary (i.e. not omitted) game objects
        private void InitializeAllMeshes()
        {
            // GetComponentsInChildren without includeInactive skips inactive objects, so anything
            // inactive at Start is never sorted or toggled.
            List<Renderer>  renderObjects = new List< Renderer >();
            renderObjects.AddRange( modelObject.GetComponentsInChildren<Renderer>() );
            renderObjects.AddRange( sceneObject.GetComponentsInChildren<Renderer>() );

            foreach (Renderer child in renderObjects)
            {
                if (child.gameObject.CompareTag("QUARALIX_SecondaryDisplayObjects"))
                {
                    secondaryDisplayObjects.Add(child.gameObject);
                }
                else
                {
                    primaryDisplayObjects.Add(child.gameObject);
                    primaryDisplayObjectsLightIndex.Add(child.lightmapIndex);
                }
            }
        }


        private void ActivatePanorama()
        {
            // Every exit path below ends with OnEndProcessing, which restores the frame delta cap.
            OnStartProcessing();
            // Clearing both timers makes stillness and key holds be measured afresh after the
            // switch.
            lastInputActionTime = 0;
            lastViewerIdleTime = 0;
            
            if (IsInPanoramaMode)
            {
                OnEndProcessing();
                return;
            }

            // Releases any earlier cubemap before a new one replaces it.
            DisposePanoramaTexture();

            //Disable Input and Colliders
            character.enabled = false;

            // The capture runs at the capture preset, with secondary objects shown and the
            // recorded lightmap indices restored.
            ApplyQuality(captureQualityLevel);
            SetSecondaryDisplayObjectsActive(true);
            SetLightMapEnabled(true);

            //Cache position and rotation
            Vector3 cachedPosition = gameObject.transform.position;
            Quaternion cachedRotation = gameObject.transform.rotation;

            //Render position and texture generation
            generatedCubemap = GetCubemapAt(viewCenterReferenceObject.transform.position, Quaternion.Euler(0, 0, 0));

            if (generatedCubemap == null)
            {
                //Something went wrong! Reset to default
                ApplyQuality(defaultQualityLevel);
                SetSecondaryDisplayObjectsActive(false);
                SetLightMapEnabled(false);

                // Re-enabling the controller leaves panorama mode off; with the timers cleared and
                // the throttle stamped, a retry needs at least minSecondsPerAction plus
                // viewerIdleTime, about 1 + 3 = 4 s with the defaults.
                character.enabled = true;

                OnEndProcessing();
                return;
            }
            
            //Hide Objects...
            modelObject.SetActive(false);
            sceneObject.SetActive(false);

            // The display preset is applied only after the capture has been taken at the capture
            // preset.
            ApplyQuality(displayQualityLevel);

            //Restore Location and rotation
            gameObject.transform.rotation = cachedRotation;
            gameObject.transform.position = cachedPosition;

            
            DisplayPanoramaMesh();
            failCount = 0;
            OnEndProcessing();
        }

        private void DeactivatePanorama()
        {
            OnStartProcessing();
            lastInputActionTime = 0;
            lastViewerIdleTime = 0;

            // The cubemap is dropped before the hierarchies return; after this call the lightmap
            // indices hold 255 rather than their Start values.
            HidePanoramaMesh();
            SetSecondaryDisplayObjectsActive(false);
            SetLightMapEnabled(false);

            //Enable Object Display
            modelObject.SetActive(true);
            sceneObject.SetActive(true);

            //Re-enable Input and Colliders
            character.enabled = true;

            ApplyQuality(defaultQualityLevel);
            OnEndProcessing();
        }
        
        #region -- Screenshot/Render to cubemap --
        //Render the panorama from the given location
        public Cubemap GetCubemapAt(Vector3 position, Quaternion rotation)
        {

            // The caller owns the returned cubemap and must destroy it; on any failure the partly
            // built cubemap is destroyed here and null is returned.
            Cubemap mapToGenerate = null;
            //tell the camera we want to use it
            instantiatedCamera.gameObject.SetActive(true);
            
            try
            {
                //Prepare the destination spot...
                instantiatedCamera.transform.position = position;
                instantiatedCamera.transform.rotation = rotation;

                //Create the cubemap
                mapToGenerate = new Cubemap(panoramaResolution, TextureFormat.ARGB32, false);
                // HideAndDontSave keeps the cubemap out of scene unloading and UnloadUnusedAssets,
                // so only an explicit destroy frees it.
                mapToGenerate.hideFlags = HideFlags.HideAndDontSave;
                mapToGenerate.filterMode = FilterMode.Bilinear;
                mapToGenerate.anisoLevel = 1;

                //Render into cubemap; a failed render is handled as any other failure below
                if (!instantiatedCamera.RenderToCubemap(mapToGenerate))
                    throw new Exception("RenderToCubemap failed.");

                return mapToGenerate;
            }
            catch (Exception e)
            {
                if (mapToGenerate != null)
                    DestroyImmediate(mapToGenerate);
                
                failCount++;

                // The check runs after the increment, so the first and second failures are logged
                // and later ones stay silent until a success resets the count.
                if (failCount < 3)
                    Log.Error(e, "Failed to generate panorama.");

                return null;
            }
            finally
            {
                //tell the camera to not use it anymore
                instantiatedCamera.gameObject.SetActive(false);
            }
        }
        #endregion

        #region -- Helpers --
        
        private void OnStartProcessing()
        {
            // Stamps the throttle time and raises the frame delta cap for the length of a switch.
            lastActionTime = Time.timeSinceLevelLoad;
            Time.maximumDeltaTime = captureMaxFrameDeltaTime;
        }
        private void OnEndProcessing()
        {
            Time.maximumDeltaTime = defaultMaxFrameDeltaTime;
            bLogCurrentCaptureTime = true;
        }

        private void SetSecondaryDisplayObjectsActive(bool bActive)
        {
            foreach (var obj in secondaryDisplayObjects)
            {
                obj.SetActive(bActive);
            }
        }

        private void SetLightMapEnabled(bool bEnabled)
        {
            for(var i = 0; i < primaryDisplayObjects.Count; i++)
            {
                // GetComponent takes the first Renderer on the object; disabling writes 255 in
                // place of the recorded index.
                primaryDisplayObjects[i].GetComponent<Renderer>().lightmapIndex = bEnabled ? primaryDisplayObjectsLightIndex[i] : 255;
            }
        }
        
        private int GetQualityLevelIndex(string qualitySettingName)
        {
            // Returns the preset's position in QualitySettings.names, or -1 when no preset has
            // that name.
            return Array.IndexOf(QualitySettings.names, qualitySettingName);
        }

        // We sometimes switch the Quality Preset used to apply graphical effects based on the
        // current state..
        private void ApplyQuality(int qualityLevel)
        {
            // The switch is skipped when the preset is already current; the true argument applies
            // expensive setting changes at once.
            if ( qualityLevel != QualitySettings.GetQualityLevel() )
            {
                QualitySettings.SetQualityLevel(qualityLevel, true);
            }
        }
        


        //Create Panorama Rendering
        private void CreatePanoramaMesh()
        {
            // The prefab must be a GameObject with a Renderer, because the as-cast and the
            // GetComponent call below depend on it.
            instantiatedPanoramaMesh = Instantiate(panoramaSpherePrefab, new Vector3(), Quaternion.Euler(0, 0, 0)) as GameObject;
            // Negating the z scale mirrors the sphere along z, which also reverses the winding of
            // its triangles.
            instantiatedPanoramaMesh.transform.localScale = new Vector3(instantiatedPanoramaMesh.transform.localScale.x, instantiatedPanoramaMesh.transform.localScale.y, -instantiatedPanoramaMesh.transform.localScale.z);
            // Renderer.material returns a per-renderer instance, so setting its texture leaves the
            // prefab's shared material unchanged.
            panoramaMeshMaterial = instantiatedPanoramaMesh.GetComponent<Renderer>().material;
            instantiatedPanoramaMesh.SetActive(false);
        }

        private void DisplayPanoramaMesh()
        {
            panoramaMeshMaterial.mainTexture = generatedCubemap;
            instantiatedPanoramaMesh.transform.position = viewCenterReferenceObject.transform.position;
            instantiatedPanoramaMesh.SetActive(true);
        }
        private void HidePanoramaMesh()
        {
            DisposePanoramaTexture();
            instantiatedPanoramaMesh.SetActive(false);
        }
        private void DisposePanoramaTexture()
        {
            // The material's reference is cleared before the cubemap is destroyed, so the sphere
            // never points at a destroyed texture.
            panoramaMeshMaterial.mainTexture = null;
            if (generatedCubemap != null)
            { 
                DestroyImmediate(generatedCubemap);
                generatedCubemap = null;
            }
        }
        #endregion 
        
        #region -- Experimental --
        public void SavePanoramaToFile()
        {
        }

        #endregion

        #region -- Destructor --

        // on destroy also need to discard the cubemap, it takes a lot of computer memory to have it there
        // unneeded.
        private void OnDestroy()
        {
            // When Start bailed out, defaultMaxFrameDeltaTime was never captured, so restoring it
            // is skipped along with the disposal.
            if (enabled)
            {
                DisposePanoramaTexture();           
                Time.maximumDeltaTime = defaultMaxFrameDeltaTime;
            }    
        }
        #endregion
        #endregion
    }
}
