/*
 * Keeps one view per UI layer in step with UIController. Awake gives each layer a root object and
 * subscribes one handler per layer to the controller's update events. Each handler passes the
 * controller's current view for that layer to Show, which reuses, replaces or clears the layer's
 * view. The dictionaries views and shownViews hold per-layer state. The content layer also shares
 * masterView, which EnsureMasterView rebuilds whenever the controller's choice for MasterView
 * changes. UIController.Instance must already exist when Awake runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUARALIX.GALVEFEN_App.Utilities;
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.UI.Scripts
{
    /// <summary>
    /// Shows on each of UIController's layers the view class of the layer's current view
    /// (View_&lt;name&gt;, or the class without _Customizable where the themed view has none of its
    /// own). The outgoing view is unloaded and destroyed unless Unload returns true. Content views
    /// sit in the master view as its ChildView; an unchanged content view is reloaded.
    /// </summary>
    public class ViewPresenter : MonoBehaviour
    {
        private enum Layer { Scene, Content, Popup, LoadingScreen, System }

        private const string CUSTOMIZABLE_SUFFIX = "_Customizable";

        private readonly ClassLogger Log = new ClassLogger(typeof(ViewPresenter));
        /// <summary>
        /// The roots are created without a parent, so each layer is a separate top-level object
        /// such as "PopupLayer".
        /// </summary>
        private readonly Dictionary<Layer, Transform> layerRoots = new Dictionary<Layer, Transform>();
        private readonly Dictionary<Layer, ViewBase> views = new Dictionary<Layer, ViewBase>();
        /// <summary>
        /// Holds the view last requested per layer, even when its creation failed and views holds
        /// null for that layer.
        /// </summary>
        private readonly Dictionary<Layer, Enums.View> shownViews = new Dictionary<Layer, Enums.View>();
        private ViewBase masterView;
        /// <summary>
        /// The MasterView variant masterView was built from; EnsureMasterView compares it with the
        /// controller's current choice.
        /// </summary>
        private Enums.View shownMasterView;

        private UIController Controller { get { return UIController.Instance; } }

        private void Awake()
        {
            foreach (Layer layer in Enum.GetValues(typeof(Layer)))
            {
                layerRoots[layer] = new GameObject(layer + "Layer").transform;
                shownViews[layer] = Enums.View.NONE;
            }

            // Each handler reads the controller's current view at event time, not at subscription
            // time.
            Controller.OnSceneViewUpdated += () => Show(Layer.Scene, Controller.CurrentSceneView);
            Controller.OnContentViewUpdated += () => Show(Layer.Content, Controller.CurrentContentView);
            Controller.OnPopupViewUpdated += () => Show(Layer.Popup, Controller.CurrentPopupView);
            Controller.OnLoadingScreenViewUpdated += () => Show(Layer.LoadingScreen, Controller.CurrentLoadingScreenView);
            Controller.OnSystemViewUpdated += () => Show(Layer.System, Controller.CurrentSystemView);
        }

        private void Show(Layer layer, Enums.View view)
        {
            ViewBase current;
            views.TryGetValue(layer, out current);

            // Both conditions are needed: if the last creation failed, current is null and the
            // same view is created again instead of being skipped. An unchanged content view is
            // reloaded along with its master view; other layers keep theirs as is.
            if (current != null && shownViews[layer] == view)
            {
                if (layer == Layer.Content)
                {
                    masterView.Reload();
                    current.Reload();
                }
                return;
            }

            Remove(current);
            // Cleared before creation so that a failed CreateView leaves no reference to the
            // removed view.
            views[layer] = null;
            shownViews[layer] = view;

            if (view == Enums.View.NONE)
            {
                // Clearing the content layer also removes the master view, so the next content
                // view builds a fresh one.
                if (layer == Layer.Content)
                {
                    Remove(masterView);
                    masterView = null;
                }
                return;
            }

            if (layer == Layer.Content)
            {
                // The master view must exist before the content view is created so it can take it
                // as ChildView. If the controller's MasterView choice changed, the master view is
                // rebuilt here.
                EnsureMasterView();
                ViewBase contentView = CreateView(view, layerRoots[layer]);
                // If the master view could not be created, the content view is still kept for the
                // layer but is not attached to any master view.
                if (contentView != null && masterView != null)
                {
                    masterView.ChildView = contentView;
                }
                views[layer] = contentView;
            }
            else
            {
                views[layer] = CreateView(view, layerRoots[layer]);
            }
        }

        private void EnsureMasterView()
        {
            Enums.View requiredMasterView = Controller.GetCustomizationView(Enums.View.MasterView);
            if (masterView != null && shownMasterView == requiredMasterView)
            {
                return;
            }

            Remove(masterView);
            shownMasterView = requiredMasterView;
            masterView = CreateView(requiredMasterView, layerRoots[Layer.Content]);
        }

        private ViewBase CreateView(Enums.View view, Transform parent)
        {
            // Example: for a view named X_Customizable, View_X_Customizable is looked up first,
            // then View_X.
            Type viewType = FindViewType(view.ToString());
            if (viewType == null && view.ToString().EndsWith(CUSTOMIZABLE_SUFFIX))
            {
                viewType = FindViewType(view.ToString().Substring(0, view.ToString().Length - CUSTOMIZABLE_SUFFIX.Length));
            }
            if (viewType == null)
            {
                Log.Error("No view class for {0}", view);
                return null;
            }

            GameObject viewObject = new GameObject(viewType.Name);
            viewObject.transform.SetParent(parent);
            // The cast holds because FindViewType only returns ViewBase subclasses.
            return (ViewBase)viewObject.AddComponent(viewType);
        }

        private static Type FindViewType(string viewName)
        {
            // Scans every type of ViewBase's assembly on each call and matches the simple class
            // name, so namespaces play no part and classes in other assemblies are not found.
            return typeof(ViewBase).Assembly.GetTypes().FirstOrDefault(t => t.Name == "View_" + viewName && typeof(ViewBase).IsAssignableFrom(t));
        }

        private static void Remove(ViewBase view)
        {
            // Unload is called on every view passed in, whether or not it is then destroyed.
            if (view != null && !view.Unload())
            {
                Destroy(view.gameObject);
            }
        }
    }
}
