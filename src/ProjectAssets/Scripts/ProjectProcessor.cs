/*
 * Restyles a project model that is already loaded in the scene by giving each mesh object listed
 * in its ProjectMetaData a material built from a style table. Run is the only public entry point.
 * It finds the SCENE and MODEL objects and validates the metadata, then merges the chosen style
 * CSV with a fallback style and loads two template materials. After that it walks the listed
 * objects and sets each renderer's material from the style row of the object's group. Shared
 * groups reuse one cached material, while rows marked Individual get a new one each time. Wildcard
 * texture names resolve to the least-picked match from a texture list.
 */
using QUARALIX.GALVEFEN_App.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Rendering;

namespace QUARALIX.GALVEFEN_App.ProjectAssets.Scripts
{
    public class ProjectProcessor
    {
        private static readonly ClassLogger Log = new ClassLogger(typeof(ProjectProcessor));

        /// <summary>
        /// Name of the style CSV whose rows fill in any group that the chosen style lacks.
        /// </summary>
        private const string FALLBACK_STYLE_ASSETNAME = "DefaultStyle";
        /// <summary>
        /// Folder prefix under Resources for textures; the plain texture name, or the wildcard
        /// match without its .png, is appended to it.
        /// </summary>
        private const string TEXTURES_DIRECTORY = "Textures/";

        // CSV Values
        private const string CSV_TEXTURE = "Texture";
        private const string CSV_COLOR = "Color";
        /// <summary>
        /// Column holding either one factor, such as 2, or an X/Y pair, such as 2/3, for the tiling
        /// of the main texture.
        /// </summary>
        private const string CSV_SCALE = "Scale";
        private const string CSV_SMOOTHNESS = "Smoothness";
        /// <summary>
        /// Column naming the template: NONE makes the group's renderers be destroyed, TRANSPARENT
        /// picks the transparent template, and any other value picks the opaque one.
        /// </summary>
        private const string CSV_MATERIAL = "Material";
        /// <summary>
        /// Column that makes every object of the group get its own material when the cell holds the
        /// int value 1.
        /// </summary>
        private const string CSV_INDIVIDUAL = "Individual";

        private ProjectMetaData projectMetaData;
        /// <summary>
        /// Style rows keyed by group name, each mapping a column name to its cell value; filled by
        /// PrepareStyleConfig and set to null by CleanUp.
        /// </summary>
        private Dictionary<object, Dictionary<string, object>> styleConfig;
        private string projectIdString;
        private GameObject modelObject;
        /// <summary>
        /// For each wildcard pattern (with .png appended), the matching texture list entries and
        /// how often each has been picked, so that later picks favour the least used entries.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> texturePatternAssetPaths = new Dictionary<string, Dictionary<string, int>>();
        private DateTime timeStarted;
        private string styleConfigName;
        /// <summary>
        /// Number of renderers that received a material, reported in the log when Run finishes.
        /// </summary>
        private int materialsAssigned;

        /// <summary>
        /// Materials keyed by group; Individual rows add further entries under suffixed keys, so
        /// the plain group key keeps the first material made for that group.
        /// </summary>
        private Dictionary<string, Material> materials = new Dictionary<string, Material>();
        /// <summary>
        /// Templates loaded by PrepareMaterials and copied into every new material.
        /// </summary>
        private Material matStandardOpaque, matStandardTransparent;

        public ProjectProcessor(int projectId, string styleName)
        {
            // The id is kept only as text for log messages.
            projectIdString = Config.ProjectIdString(projectId);
            styleConfigName = styleName;
        }

        public Bounds ModelRoomBounds
        {
            get
            {
                // Reads the metadata that Run loads, so it holds a value only after Run has found
                // the ProjectMetaData component.
                return projectMetaData.ModelRoomBounds;
            }
        }

        public float[] Floors
        {
            get
            {
                return projectMetaData.Floors;
            }
        }

        /// <summary>
        /// Applies the given configuration style to a valid Project loaded in the current scene.
        /// </summary>
        /// <returns>false, if the given style couldn't be applied due to a load/validation error; otherwise true.</returns>
        public bool Run()
        {
            // Any exception thrown by the steps is logged and turned into a false result; CleanUp
            // runs on both paths.
            try
            {
                timeStarted = DateTime.UtcNow;

                if (!LoadAndValidateProjectData())
                {
                    return false;
                }

                // The style table and the templates must be ready before the model tasks, because
                // GetMaterial reads the one and copies the other.
                PrepareStyleConfig();

                PrepareMaterials();

                RunModelGameObjectTasks();

                // Runs after all objects are styled: it sets the skybox, switches off the lights
                // and releases the texture list.
                RunFinalProjectTasks();

                Log.Info("Style '{0}' applied to {1} mesh objects.",

                    styleConfigName,
                    materialsAssigned
                );

                CleanUp();

                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError("ProjectProcessor failed to run: " + ex.Message);

                CleanUp();

                return false;
            }
        }

        private void PrepareStyleConfig()
        {
            styleConfig = CSVReader.Read(styleConfigName);

            Dictionary<object, Dictionary<string, object>> fallbackStyleConfig = CSVReader.Read(FALLBACK_STYLE_ASSETNAME);

            // A group found in both tables keeps the chosen style's row; the fallback only adds
            // groups that the chosen style lacks.
            if (fallbackStyleConfig != null)
            {
                foreach (KeyValuePair<object, Dictionary<string, object>> styleEntry in fallbackStyleConfig)
                {
                    if (!styleConfig.ContainsKey(styleEntry.Key))
                    {
                        styleConfig.Add(styleEntry.Key, styleEntry.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true, if project data could be loaded and project is valid; otherwise false.
        /// </summary>
        private bool LoadAndValidateProjectData()
        {
            // Both SCENE and MODEL must exist under these exact names; the metadata component is
            // read from the SCENE object.
            GameObject sceneObject = GameObject.Find("SCENE");

            if (sceneObject == null)
            {
                Log.Error("ValidateProject failed for Project {0}: 'SCENE' not found in Project.", projectIdString);

                return false;
            }

            modelObject = GameObject.Find("MODEL");

            if (modelObject == null)
            {
                Log.Error("ValidateProject failed for Project {0}: 'MODEL' not found in Project.", projectIdString);

                return false;
            }

            projectMetaData = sceneObject.GetComponent<ProjectMetaData>();

            if (projectMetaData == null)
            {
                Log.Error("ValidateProject failed for Project {0}: {1} not found.", projectIdString, typeof(ProjectMetaData).Name);

                return false;
            }

            // The two arrays are parallel: entry i of ModelGameObjects names an object and entry i
            // of AssignedGameObjectGroups gives its style group, so their lengths must match.
            if (projectMetaData.ModelGameObjects == null ||
                projectMetaData.AssignedGameObjectGroups == null ||
                projectMetaData.ModelGameObjects.Length != projectMetaData.AssignedGameObjectGroups.Length)
            {
                Log.Error("ValidateProject failed for Project {0}: {1} is not valid.", projectIdString, typeof(ProjectMetaData).Name);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs a set of tasks for each defined GameObject in ProjectMetaData to adjust it to the current style config.
        /// </summary>
        private void RunModelGameObjectTasks()
        {
            for (int i = 0; i < projectMetaData.AssignedGameObjectGroups.Length; i++)
            {
                // A name that finds no object is logged and skipped, and the run goes on.
                GameObject go = GameObject.Find(projectMetaData.ModelGameObjects[i]);

                if (go != null)
                {
                    RunGameObjectTasks(go, projectMetaData.AssignedGameObjectGroups[i]);
                }
                else
                {
                    Log.Warning("Invalid ModelGameObject in ProjectMetaData: " + projectMetaData.ModelGameObjects[i]);
                }
            }
        }

        private void RunGameObjectTasks(GameObject go, string group)
        {
            AssignMaterialGameObjectTask(go, group);
        }

        private void RunFinalProjectTasks()
        {
            // Set skybox
            Material skybox = Resources.Load<Material>("M_Skybox");

            if (skybox != null)
            {
                RenderSettings.skybox = skybox;
            }
            else
            {
                Log.Error("Skybox M_Skybox not found in Resources!");
            }

            // Hide possibly set Light GameObjects of Unity Editor mode
            Light[] lights = UnityEngine.Object.FindObjectsOfType(typeof(Light)) as Light[];

            // FindObjectsOfType returns active lights, and each one is switched off by
            // deactivating its whole GameObject.
            foreach (Light light in lights)
            {
                light.gameObject.SetActive(false);
            }

            // Releases the cached texture list; GetTextureAssetPaths loads it again on the next
            // request.
            TextureAssetDatabase.Dispose();
        }

        private void PrepareMaterials()
        {
            matStandardOpaque = Resources.Load<Material>("M_Standard-Opaque");

            matStandardTransparent = Resources.Load<Material>("M_Standard-Transparent");
        }

        /// <summary>
        /// Assign the style textures to meshes of the project.
        /// </summary>
        private void AssignMaterialGameObjectTask(GameObject go, string group)
        {
            // When the metadata asks to keep the applied texture pack, no object is restyled and
            // the count stays 0.
            if (projectMetaData.KeepAppliedTexturePack)
            {
                return;
            }

            // Objects with an empty group are left unchanged.
            if (!string.IsNullOrEmpty(group))
            {
                MeshRenderer renderer = go.GetComponent<MeshRenderer>();

                if (renderer != null)
                {
                    Material material = GetMaterial(group);

                    if (material != null)
                    {
                        // Using sharedMaterial lets all renderers of a shared group point at the
                        // one cached instance.
                        renderer.sharedMaterial = material;

                        materialsAssigned++;
                    }
                    else
                    {
                        // Material NONE in style => remove the renderer
                        UnityEngine.Object.Destroy(renderer);
                    }
                }
            }
        }

        private Dictionary<string, object> GetStyleSettings(string group)
        {
            // Returns null for a group found in neither style, and GetMaterial turns that into a
            // plain copy of the opaque template.
            if (styleConfig.ContainsKey(group))
            {
                return styleConfig[group];
            }

            return null;
        }

        private Material GetMaterial(string group)
        {
            Material material = null;

            Dictionary<string, object> styleSettings = GetStyleSettings(group);

            if (styleSettings == null)
            {
                // An unknown group gets a fresh, uncached copy of the opaque template each time,
                // with no style values applied.
                return new Material(matStandardOpaque);
            }

            // Only the boxed int 1 counts here; because object.Equals compares types, a string "1"
            // or a long 1 does not.
            bool individual = styleSettings.Keys.Contains(CSV_INDIVIDUAL) && styleSettings[CSV_INDIVIDUAL] != null && styleSettings[CSV_INDIVIDUAL].Equals(1);

            // A shared group's material is built once and then reused, while an individual group
            // builds a new material on every call.
            if (individual == false && materials.ContainsKey(group))
            {
                material = materials[group];
            }
            else
            {
                // The Material, Texture, Color, Scale and Smoothness cells are read by key, so
                // every row needs these columns; a missing key throws, and Run then returns false.
                string materialName = styleSettings[CSV_MATERIAL].ToString();

                if (materialName == "NONE")
                {
                    return null;
                    // MATERIAL NONE => remove this GameObject
                }

                Material template;

                if (materialName == "TRANSPARENT")
                {
                    template = matStandardTransparent;
                }
                else
                {
                    template = matStandardOpaque;
                }

                material = new Material(template)
                {
                    name = "M_" + group
                };

                // The texture is set first, because the scale step below runs only when a main
                // texture exists.
                ApplyTexture(material, styleSettings[CSV_TEXTURE].ToString());

                // Apply color
                Color color = Color.white;

                string paramColor = styleSettings[CSV_COLOR].ToString();

                if (!string.IsNullOrEmpty(paramColor))
                {
                    // The hex is read without the leading '#', for example "FF8800". If parsing
                    // fails, the color stays white.
                    if (!ColorUtility.TryParseHtmlString("#" + paramColor, out color))
                    {
                        color = Color.white;
                    }
                }

                material.color = color;

                // Apply scale
                if (material.mainTexture != null)
                {
                    string paramScale = styleSettings[CSV_SCALE].ToString();

                    if (!string.IsNullOrEmpty(paramScale))
                    {
                        Vector2 scale = Vector2.one;

                        // Example: "2/3" gives tiling (2, 3), while "2/0", "a/3" or "1/2/3" keep
                        // (1, 1); a single "4" gives (4, 4), and a zero, negative or unparsable
                        // value keeps (1, 1).
                        if (paramScale.Contains("/"))
                        {
                            string[] scaleSplit = paramScale.Split('/');

                            if (scaleSplit.Length == 2)
                            {
                                float scaleX = 0;
                                float scaleY = 0;

                                float.TryParse(scaleSplit[0], out scaleX);
                                float.TryParse(scaleSplit[1], out scaleY);

                                if (scaleX > 0 && scaleY > 0)
                                {
                                    scale = new Vector2(scaleX, scaleY);
                                }
                            }
                        }
                        else
                        {
                            float singleScale = 1;

                            float.TryParse(paramScale, out singleScale);

                            if (singleScale > 0)
                            {
                                scale = new Vector2(singleScale, singleScale);
                            }
                        }

                        // Any non-empty scale cell resets the tiling, to (1, 1) when the cell
                        // cannot be used.
                        material.mainTextureScale = scale;
                    }
                }

                // Apply smoothness
                float smoothness = 0.3f;
                // TryParse writes 0 when it fails, so an empty or bad cell is given the 0.3 again.
                if (!float.TryParse(styleSettings[CSV_SMOOTHNESS].ToString(), out smoothness))
                {
                    smoothness = 0.3f;
                }
                // A parsed value such as "0.8" is written to _Glossiness without clamping.
                material.SetFloat("_Glossiness", smoothness);

                // The key gets a numeric suffix for uniqueness. For group "Walls" the keys become
                // Walls, Walls_1, Walls_2 and so on. Without it, Add would throw on the second
                // Individual material.
                // Other groups named like a suffixed key, e.g. "Walls_1", leave the plain key free
                // or move the suffix on.
                int sameGroupEntries = materials.ContainsKey(group) ? materials.Keys.Where(key => key.Equals(group) || key.StartsWith(group + "_")).Count() : 0;
                // sameGroupEntries might be 1 => cause the material instance of the same group is already populated to the materials dictionary
                while (sameGroupEntries > 0 && materials.ContainsKey(group + "_" + sameGroupEntries)) { sameGroupEntries++; }

                // Example: with Walls and Walls_1 already cached, the count is 2 and Walls_2 is
                // free, so the new material is stored under Walls_2; a group's first material
                // takes the plain key.
                materials.Add(group + (sameGroupEntries > 0 ? "_" + sameGroupEntries : string.Empty), material);
            }

            return material;
        }

        private void ApplyTexture(Material material, string textureNamePattern)
        {
            // An empty texture cell leaves the template's texture in place.
            if (!string.IsNullOrEmpty(textureNamePattern))
            {
                string textureAssetName = null;

                // Only names containing * or ? use the wildcard lookup, with .png appended to
                // match the list entries; plain names are loaded directly.
                if (textureNamePattern.Contains("*") || textureNamePattern.Contains("?"))
                {
                    textureAssetName = GetTextureAssetNameByPattern(textureNamePattern + ".png");
                }
                else
                {
                    textureAssetName = textureNamePattern;
                }
                        
                if (!string.IsNullOrEmpty(textureAssetName))
                {
                    // Resources.Load gives null for an unknown name, which clears the main
                    // texture, so the scale step is skipped.
                    material.mainTexture = Resources.Load<Texture>(TEXTURES_DIRECTORY + textureAssetName);
                }
            }
        }

        private string GetTextureAssetNameByPattern(string textureNamePattern)
        {
            Dictionary<string, int> textureAssetList = null;

            // Each pattern is matched against the list only once; later calls reuse the cached
            // matches and their pick counts.
            if (!texturePatternAssetPaths.ContainsKey(textureNamePattern))
            {
                string regexPattern = WildcardToRegex(textureNamePattern);

                string[] assetPaths = TextureAssetDatabase.GetTextureAssetPaths();

                textureAssetList = assetPaths.Where(path => Regex.IsMatch(path, regexPattern)).ToDictionary(path => path, path => 0);

                texturePatternAssetPaths.Add(textureNamePattern, textureAssetList);
            }
            else
            {
                textureAssetList = texturePatternAssetPaths[textureNamePattern];
            }

            // No match yields null, and ApplyTexture then leaves the texture unset.
            if (textureAssetList.Count == 0)
            {
                return null;
            }

            // The lowest pick count is found, every entry tied at it is kept, and one is chosen at
            // random. Example: with counts a=1, b=0 and c=0, b and c are kept; if b is picked it
            // rises to 1, so the next call takes c.
            IOrderedEnumerable<KeyValuePair<string, int>> sortedAssetUsageStats = textureAssetList.OrderBy(a => a.Value);

            int min = sortedAssetUsageStats.First().Value;

            List<KeyValuePair<string, int>> topCandidates = sortedAssetUsageStats.TakeWhile(a => a.Value == min).ToList();

            // Int Random.Range excludes its upper bound, so the index always falls inside the
            // candidates.
            int randomIndex = UnityEngine.Random.Range(0, topCandidates.Count);

            string selectedAsset = topCandidates[randomIndex].Key;

            // The count is stored under the full list entry before .png is stripped for the
            // Resources name.
            textureAssetList[selectedAsset]++;

            if (selectedAsset != null)
            {
                selectedAsset = selectedAsset.Replace(".png", string.Empty);
            }

            return selectedAsset;
        }

        /// <summary>
        /// The escaped pattern has \* turned into .* and \? into ., and it is anchored at both
        /// ends, so "Wood_*.png" matches only whole entries that start with Wood_ and end with a
        /// literal .png.
        /// </summary>
        public string WildcardToRegex(string pattern)
        {
            return "^" + Regex.Escape(pattern)
                .Replace("-", "\\-")
                .Replace("\\*", ".*")
                .Replace("\\?", ".")
                + "$";
        }

        /// <summary>
        /// Sets correct layer for Plan/Top view.
        /// </summary>
        private void AssignLayerGameObjectTask(GameObject go, string group)
        {
            if (IsGroupNameMatching(group, "Walls") ||
                IsGroupNameMatching(group, "Panes") ||
                IsGroupNameMatching(group, "Frames") ||
                IsGroupNameMatching(group, "Benches") ||
                IsGroupNameMatching(group, "Doors"))
            {
                go.layer = LayerMask.NameToLayer("Plan");
            }
        }

        /// <summary>
        /// Returns true, if the given group name is equal or start with matchName followed by an underscore character.
        /// </summary>
        private bool IsGroupNameMatching(string group, string matchName)
        {
            return group.Equals(matchName) || group.StartsWith(matchName + "_");
        }

        private void ValidationMessage_Failed(string gameObjectPath, string settingName, string value, string hint)
        {
            Log.Error("Cannot apply setting to GameObject '{0}': {1} = {2}.\n - {3}", gameObjectPath, settingName, value, hint);
        }

        private void CleanUp()
        {
            // projectMetaData is kept, so ModelRoomBounds and Floors still work after Run.
            styleConfig = null;

            modelObject = null;

            materials = null;
        }
    }
}
