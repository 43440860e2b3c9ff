// Builds what the app's main scene holds, runs frames until nothing is pending, carries out the
// typed commands and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.UI.Scenes;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using QUARALIX.GALVEFEN_App.UI.UIComponents;
using QUARALIX.GALVEFEN_App.UI.Views;
using QUARALIX.GALVEFEN_App.UI.Views.Development;
using QUARALIX.GALVEFEN_App.VR.Scripts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Host
{
    /// <summary>
    /// Program drives this class by calling Build, then Settle, then Screen, and after that Execute
    /// followed by Screen for each input line; every method reads or changes the shared Engine
    /// state.
    /// </summary>
    public static class MainScene
    {
        /// <summary>
        /// Sets the order of the layer summary in Screen; a layer name with no matching root is
        /// skipped, and roots with other names appear only in the object tree.
        /// </summary>
        private static readonly string[] Layers = { "SceneLayer", "ContentLayer", "PopupLayer", "LoadingScreenLayer", "SystemLayer" };

        /// <summary>
        /// All Engine table entries are registered before any GameObject is created, so they are
        /// already in place when the later AddComponent calls build the objects.
        /// </summary>
        public static void Build(string dataPath, string deepLink)
        {
            Directory.CreateDirectory(dataPath);
            // Stores an absolute path, so a relative --data value keeps pointing at the same
            // directory even if the working directory changes later.
            Engine.PersistentDataPath = Path.GetFullPath(dataPath);
            // deepLink is null when Program was started without --deeplink.
            Branch.StandInDeepLink = deepLink;

            // What the prefabs carry that the stand-in's blank placeholders can't know.
            Engine.PrefabComponents["View_Projects.projectListItem"] = new[] { typeof(TouchProjectListItem) };
            Engine.PrefabComponents["View_MasterView.lblAppInfo"] = new[] { typeof(Text) };
            // The chained assignment gives both keys the same Type array instance.
            Engine.PrefabComponents["View_Project.btnStartVR"] = Engine.PrefabComponents["View_Project.btnCapturedPanorams"] = new[] { typeof(Button) };
            Engine.PrefabComponents["View_Debug.DebugPanel"] = new[] { typeof(AppProfiler), typeof(UserExperienceDisplay) };
            foreach (string prefab in new[] { "View_Projects.projectListItem", "View_Projects.appFeedbackListItem", "StyleList.styleListItem",
                "StyleList.dotListItem", "View_StyleSwitch.styleListItem", "View_StyleSwitch.dotListItem" })
            {
                // The keys name fields as "Type.field"; the same table receives further names
                // through UnionWith further down.
                Engine.PrefabFields.Add(prefab);
            }
            Engine.PrefabAssets["View_GDPRInfo.textAsset"] = "GDPRInfo";
            Engine.PrefabAssets["View_SafetyInfo.safetyInfoTextAsset"] = "SafetyInfo";
            // The walkthrough views and their viewer prefabs (touch: capture camera; VR: live panorama).
            Engine.PrefabComponents["View_ProjectWalkthrough_Touch"] = new[] { typeof(ProjectWalkthroughProfiler), typeof(ViewerIdleRotator) };
            Engine.PrefabComponents["View_ProjectWalkthrough_Touch/Minimap"] = new[] { typeof(Minimap) };
            Engine.PrefabComponents["View_ProjectWalkthrough_VR"] = new[] { typeof(ProjectWalkthroughProfiler) };
            Engine.PrefabComponents["View_ProjectWalkthrough_Touch.VRViewerPrefab"] = new[] { typeof(TouchMovementHandler), typeof(VRHUD) };
            Engine.PrefabComponents["View_ProjectWalkthrough_Touch.VRViewerPrefab/Camera"] = new[] { typeof(PanoramaCaptureCamScript) };
            Engine.PrefabComponents["View_ProjectWalkthrough_VR.VRViewerPrefab"] = new[] { typeof(VRMovementHandler), typeof(LivePanorama), typeof(VRHUD) };
            Engine.PrefabComponents["View_ProjectWalkthrough_VR.VRViewerPrefab/Camera"] = new[] { typeof(Camera) };
            Engine.PrefabComponents["LivePanorama.panoramaSpherePrefab"] = new[] { typeof(MeshRenderer) };
            Engine.PrefabFields.UnionWith(new[] { "View_ProjectWalkthrough_Touch.VRViewerPrefab", "View_ProjectWalkthrough_VR.VRViewerPrefab", "LivePanorama.panoramaSpherePrefab" });
            // Both skybox material fields resolve to the same asset name.
            Engine.PrefabAssets["PanoramaSceneScript.PanoramicSkyboxMaterial"] = Engine.PrefabAssets["PanoramaSceneScript.CubemapSkyboxMaterial"] = "M_Skybox";
            Engine.DeclaredScenes["PanoramaScene"] = () => new GameObject("PanoramaScene").AddComponent<PanoramaSceneScript>();
            // A PrefabLinks entry maps the owning component to the Transform the field should
            // refer to, here the content of the owner's own ScrollRect.
            Engine.PrefabLinks["StyleList.styleListContent"] = owner => owner.GetComponent<ScrollRect>().content;
            // The style pagers: the handlers their page-changed events call, and View_StyleSwitch's pages.
            Engine.PrefabListeners["StyleList"] = c => c.GetComponent<HorizontalScrollSnap>().OnSelectionPageChangedEvent.AddListener(((StyleList)c).OnStyleSelectionChanged);
            Engine.PrefabListeners["View_Project"] = c => Pager(c).OnSelectionPageChangedEvent.AddListener(((View_Project)c).OnStyleSelectionChanged);
            Engine.PrefabListeners["View_StyleSwitch"] = c => Pager(c).OnSelectionPageChangedEvent.AddListener(((View_StyleSwitch)c).OnSelectionChanged);
            Engine.PrefabLinks["View_StyleSwitch.content"] = owner => Pager(owner).GetComponent<ScrollRect>().content;
            // A comma-separated list of resource names for the sprites field, set before
            // ReferencedResources is created on the next line.
            Engine.PrefabAssets["ReferencedResources.sprites"] = "000101-0-minimap,000101-1-minimap,000102-0-minimap,000201-0-minimap";
            new GameObject("ReferencedResources").AddComponent<ReferencedResources>();

            new GameObject("_Process").AddComponent<_Process>();

            GameObject managers = new GameObject("Managers");
            // All managers live on the single Managers object and are added in this order.
            foreach (Type type in new[] { typeof(UIController), typeof(DataManager), typeof(PresentationManager), typeof(ProjectAssetBundleManager),
                typeof(ResourceManager), typeof(AppManager), typeof(CaptureFileManager), typeof(LogFileManager), typeof(LogHandler),
                typeof(CacheDataStore), typeof(ViewPresenter) })
            {
                managers.AddComponent(type);
            }
            // This runs after every manager is added, so it enables file storage on each added
            // type that derives from DataStoreBase.
            foreach (DataStoreBase store in managers.GetComponents<DataStoreBase>())
            {
                store.fileStorageEnabled = true;
            }

            new GameObject("Debug").AddComponent<View_Debug>();
        }

        private static HorizontalScrollSnap Pager(Component view)
        {
            // transform.Find returns null when there is no lstStyles child, and calling
            // GetComponent on that null throws NullReferenceException.
            return view.transform.Find("lstStyles").GetComponent<HorizontalScrollSnap>();
        }

        /// <summary>
        /// Runs frames until no request or async operation is in flight.
        /// </summary>
        public static void Settle()
        {
            // Stops after four frames in a row in which Engine.IsBusy is false, because a busy
            // frame resets the count; busy, idle, idle, busy, then four idle frames makes eight
            // frames. A quit request ends the loop early.
            for (int quiet = 0; quiet < 4 && !Engine.QuitRequested; )
            {
                Engine.RunFrame();
                quiet = Engine.IsBusy ? 0 : quiet + 1;
            }
        }

        private static void RunSeconds(float seconds)
        {
            // Runs one frame per FrameStep of simulated time; with a step of 0.25, one second
            // gives frames at t = 0, 0.25, 0.5 and 0.75, which is four frames. Zero or negative
            // seconds run no frames.
            for (float t = 0; t < seconds && !Engine.QuitRequested; t += Engine.FrameStep)
            {
                Engine.RunFrame();
            }
        }

        public static void Execute(string line)
        {
            // Words are split on single spaces with empty entries dropped; a blank line would fail
            // on words[0], which is why Program skips blank lines before calling this.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words[0])
            {
                case "click":
                    // The grammar is "click PATH METHOD [dx [dy]]": "click A/B OnDrag 30" gives a
                    // delta of (30, 0), and no numbers give zero.
                    Vector2 delta = words.Length >= 4 ? new Vector2(Number(words[3]), words.Length >= 5 ? Number(words[4]) : 0) : Vector2.zero;
                    Click(Find(words[1]), words[2], delta);
                    break;
                case "type":
                    // The search for the path starts at index 5 so the command word is not
                    // matched; everything after the path, trimmed, becomes the text, so "type
                    // Root/Field hello  world" sets "hello  world" with the inner spaces kept.
                    string text = line.Trim().Substring(line.Trim().IndexOf(words[1], 5) + words[1].Length).Trim();
                    Find(words[1]).GetComponent<InputField>().text = text;
                    break;
                case "key":
                    Engine.PressKey(words[1]);
                    break;
                case "hold":
                    // The key stays held for the given number of simulated seconds and is then
                    // released, before Settle runs.
                    Engine.SetHeld(words[1], true);
                    RunSeconds(Number(words[2]));
                    Engine.SetHeld(words[1], false);
                    break;
                case "wait":
                    RunSeconds(Number(words[1]));
                    break;
                case "network":
                    // Any word other than "off" switches the network back on.
                    Engine.Offline = words[1] == "off";
                    break;
                default:
                    // Throws before Settle; Program catches the exception and prints its message.
                    throw new ArgumentException("unknown command: " + words[0]);
            }
            // Each command ends with Settle, so the Screen call that follows sees no pending work.
            Settle();
        }

        private static float Number(string word)
        {
            // Invariant culture makes "0.5" parse on any system locale, while "0,5" fails.
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        private static void Click(GameObject target, string methodName, Vector2 delta)
        {
            // The first component in GetComponents order that has a public instance method with
            // this name is used; if that method is overloaded, GetMethod throws
            // AmbiguousMatchException.
            foreach (Component component in target.GetComponents<Component>())
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
                if (method == null)
                    continue;
                // An int parameter gets delta.x truncated toward zero (2.7 gives 2, -1.5 gives
                // -1); every other parameter gets a new PointerEventData that carries the delta.
                object[] arguments = method.GetParameters().Select(p => p.ParameterType == typeof(int) ? (object)(int)delta.x
                    : new PointerEventData(EventSystem.current) { delta = delta }).ToArray();
                // MethodInfo.Invoke wraps exceptions thrown by the handler in
                // TargetInvocationException, which is why Program prints InnerException.
                method.Invoke(component, arguments);
                return;
            }
            throw new ArgumentException("no " + methodName + " on " + target.name);
        }

        /// <summary>
        /// A path of object names from a root; "name[1]" is the second sibling of that name.
        /// </summary>
        private static GameObject Find(string path)
        {
            // The first segment is matched against Engine.Roots and each later segment against the
            // current object's active children; a segment with no bracket means index 0, just as
            // in Describe's paths.
            Transform current = null;
            foreach (string part in path.Split('/'))
            {
                string name = part;
                int index = 0;
                int bracket = part.IndexOf('[');
                // bracket > 0, so a name that starts with "[" is taken as a plain name.
                if (bracket > 0)
                {
                    name = part.Substring(0, bracket);
                    // For "Item[2]", bracket is 4 and the length is 7, so Substring(5, 1) gives
                    // "2"; a non-numeric index makes int.Parse throw.
                    index = int.Parse(part.Substring(bracket + 1, part.Length - bracket - 2));
                }
                IEnumerable<Transform> candidates = current == null
                    ? Engine.Roots.Select(root => root.transform)
                    : Children(current);
                // The index counts only siblings with the same name, so when there are fewer
                // matches FirstOrDefault gives null and the lookup throws.
                current = candidates.Where(t => t.gameObject.name == name).Skip(index).FirstOrDefault();
                if (current == null)
                    throw new ArgumentException("no object at " + path);
            }
            return current.gameObject;
        }

        public static string Screen()
        {
            // The output has two parts: one summary line per layer, then the tree of every active
            // root.
            StringBuilder screen = new StringBuilder("---- screen ----\n");
            foreach (string layer in Layers)
            {
                // The r && test uses Unity's object truth check, which is false for destroyed
                // objects.
                GameObject root = Engine.Roots.FirstOrDefault(r => r && r.name == layer);
                if (root == null)
                    continue;
                List<string> views = new List<string>();
                foreach (Transform view in Children(root.transform))
                {
                    // Every active child of a layer root is expected to carry a ViewBase;
                    // otherwise GetComponent returns null and reading ChildView throws.
                    ViewBase child = view.GetComponent<ViewBase>().ChildView;
                    views.Add(view.name + (child != null ? " > " + child.name : string.Empty));
                }
                // "-" marks a layer that has no active view.
                screen.AppendLine(layer + ": " + (views.Count > 0 ? string.Join(", ", views) : "-"));
            }
            foreach (GameObject root in Engine.Roots.Where(r => r && r.activeInHierarchy).ToList())
            {
                Describe(root.transform, root.name, screen);
            }
            return screen.ToString();
        }

        private static IEnumerable<Transform> Children(Transform parent)
        {
            // Only activeSelf is checked, because callers reach these children through parents
            // that were already filtered.
            return Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i)).Where(t => t.gameObject.activeSelf).ToList();
        }

        private static void Describe(Transform transform, string path, StringBuilder screen)
        {
            Text label = transform.GetComponent<Text>();
            // A Text under an InputField is skipped because the input line below already prints
            // the field's text; disabled or empty labels are omitted.
            if (label != null && label.enabled && !string.IsNullOrEmpty(label.text) && transform.parent?.GetComponent<InputField>() == null)
                screen.AppendLine(path + ": \"" + label.text + "\"");
            InputField input = transform.GetComponent<InputField>();
            if (input != null)
                screen.AppendLine(path + " [input]: \"" + input.text + "\"");
            Toggle toggle = transform.GetComponent<Toggle>();
            if (toggle != null)
                screen.AppendLine(path + " [toggle]: " + (toggle.isOn ? "on" : "off"));
            if (transform.GetComponent<Button>() != null)
                screen.AppendLine(path + " [button]");
            Material material = transform.GetComponent<Renderer>()?.sharedMaterial;
            // Prints the material name, its colour as RGBA hex (opaque white is #FFFFFFFF) and the
            // texture name, or the texture's type name when the name is empty.
            if (material != null)
                screen.AppendLine(path + " [material]: " + material.name + " #" + ColorUtility.ToHtmlStringRGBA(material.color) + (material.mainTexture != null ? " " + (material.mainTexture.name.Length > 0 ? material.mainTexture.name : material.mainTexture.GetType().Name) : string.Empty));
            if (transform.GetComponent<CharacterController>() != null)
                screen.AppendLine(path + " [viewer]: at " + transform.position + " yaw " + transform.eulerAngles.y.ToString("F0", CultureInfo.InvariantCulture));

            // Collects the public void methods from the app's assembly whose names contain "_"
            // without starting with it and whose parameters are all BaseEventData types; a method
            // with no parameters also passes All. The IsSpecialName check drops accessors such as
            // get_X, which contain "_" too. Distinct merges names shared between components.
            List<string> handlers = transform.GetComponents<MonoBehaviour>()
                .SelectMany(c => c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                .Where(m => m.Name.Contains('_') && !m.Name.StartsWith("_") && !m.IsSpecialName && m.DeclaringType.Assembly == typeof(ViewBase).Assembly
                    && m.ReturnType == typeof(void) && m.GetParameters().All(p => typeof(BaseEventData).IsAssignableFrom(p.ParameterType)))
                .Select(m => m.Name).Distinct().ToList();
            if (handlers.Count > 0)
                screen.AppendLine(path + " {" + string.Join(" ", handlers) + "}");

            // Counts same-named siblings, so the first "Item" keeps its plain name and the second
            // becomes "Item[1]", matching what Find accepts.
            Dictionary<string, int> seen = new Dictionary<string, int>();
            foreach (Transform child in Children(transform))
            {
                int index;
                seen.TryGetValue(child.name, out index);
                seen[child.name] = index + 1;
                Describe(child, path + "/" + child.name + (index > 0 ? "[" + index + "]" : string.Empty), screen);
            }
        }
    }
}
