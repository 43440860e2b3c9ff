/*
 * ViewBase is the common base for UI view components. It can host one child view inside
 * ChildViewContainer and shares UI flags between that child and its master view. Back and close
 * buttons are routed to UIController. Subclasses override ApplyUIFlags, OnUnloadView and Reload.
 */
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.UI.Scripts
{
	public class ViewBase : MonoBehaviour
	{
		public Enums.View Master;
		public Enums.UIFlags UIFlags;
		public Transform ChildViewContainer;

		[HideInInspector]
		public ViewBase __MasterView; // defined by parent view, if containing this view. doesn't need to be specified in Editor

		/// <summary>
		/// The child is the first child transform of the container. Setting a view detaches all
		/// current children, reparents the new view and copies its flags into this master. Without
		/// a container, setting a non-null view only logs an error.
		/// </summary>
		public ViewBase ChildView
		{
			get
			{
				if ( ChildViewContainer != null )
				{
					if ( ChildViewContainer.childCount > 0 )
					{
						return ChildViewContainer.GetChild( 0 ).GetComponent<ViewBase>();
					}
				}

				return null;
			}

			set
			{
				if ( ChildViewContainer != null )
				{
					// move ChildView to viewport
					ChildViewContainer.DetachChildren();

					// blend ChildView on screen
					if ( value != null )
					{
						value.transform.SetParent( ChildViewContainer );
						UIFlags = value.UIFlags;
						value.__MasterView = this;
					}
				}
				else if ( value != null )
				{
					Debug.LogErrorFormat( "{0} is defined as MasterView by {1} but ChildViewContainer is not set!", GetType().Name, value.GetType().Name );
				}
			}
		}

		public bool IsUnloading { get; private set; }

		protected UIController Controller
		{
			get
			{
				return UIController.Instance;
			}
		}

		protected virtual void Start()
		{
		}

		/// <summary>
		/// Flags go to the master first and then to this view, so both apply the same flags.
		/// </summary>
		public void SetUIFlags( Enums.UIFlags flags )
		{
			if ( __MasterView != null )
			{
				__MasterView.UIFlags = flags;
				__MasterView.ApplyUIFlags();
			}

			UIFlags = flags;
			ApplyUIFlags();
		}

		public virtual void ApplyUIFlags()
		{
		}

		/// <summary>
		/// IsUnloading is set before OnUnloadView runs. The base OnUnloadView returns false.
		/// </summary>
		public bool Unload()
		{
			IsUnloading = true;
			return OnUnloadView();
		}

		protected virtual bool OnUnloadView()
		{
			return false;
		}

		protected virtual void OnDestroy()
		{
		}

		public virtual void Reload()
		{
		}

		public virtual void btnBack_Clicked()
		{
			Controller.NavigateBack();
		}

		public virtual void btnClose_Clicked()
		{
			Controller.Quit();
		}
	}
}
