/*
 * Base component for the business managers. It gives subclasses cached access to the data-access
 * components on the same GameObject and a process-wide busy-loading flag. RequireComponent makes
 * Unity add ServiceAccess, FileSystemAccess and the three data stores whenever a subclass is
 * added, so those getters find a component. CacheDataStore is not required, and its getter returns
 * null when the GameObject lacks one.
 */
using QUARALIX.GALVEFEN_App.DataAccess;
using System;
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.BusinessLogic
{
    [RequireComponent(typeof(ServiceAccess))]
    [RequireComponent(typeof(FileSystemAccess))]
    [RequireComponent(typeof(SysDataStore))]
    [RequireComponent(typeof(LocalDataStore))]
    [RequireComponent(typeof(UserDataStore))]
    public class ManagerBase : MonoBehaviour
    {
        #region access to data
        /// <summary>
        /// Static, so all managers share it; listeners get the new value on each assignment.
        /// </summary>
        public static event Action<bool> OnBussyLoadingChanged;

        private static bool _IsBussyLoading = false;

        public static bool IsBussyLoading
        {
            get { return _IsBussyLoading; }
            // Raises the event on every set, even when the value is unchanged; setting true twice
            // notifies twice.
            set
            {
                _IsBussyLoading = value;
                if (OnBussyLoadingChanged != null)
                {
                    OnBussyLoadingChanged(_IsBussyLoading);
                }
            }
        }

        protected ServiceAccess Service
        {
            // Looks the component up on first use and keeps it. Unity's null check also treats a
            // destroyed component as null, so a destroyed one is looked up again.
            get
            {
                if (_Service == null)
                {
                    _Service = this.gameObject.GetComponent<ServiceAccess>();
                }
                return _Service;
            }
        }
        private ServiceAccess _Service;

        protected FileSystemAccess FileSystem
        {
            get
            {
                if (_FileSystem == null)
                {
                    _FileSystem = this.gameObject.GetComponent<FileSystemAccess>();
                }
                return _FileSystem;
            }
        }
        private FileSystemAccess _FileSystem;

        protected SysDataStore SysDataStore
        {
            get
            {
                if (_SysDataStore == null)
                {
                    _SysDataStore = this.gameObject.GetComponent<SysDataStore>();
                }
                return _SysDataStore;
            }
        }
        private SysDataStore _SysDataStore;


        protected LocalDataStore LocalDataStore
        {
            get
            {
                if (_LocalDataStore == null)
                {
                    _LocalDataStore = this.gameObject.GetComponent<LocalDataStore>();
                }
                return _LocalDataStore;
            }
        }
        private LocalDataStore _LocalDataStore;

        protected UserDataStore UserDataStore
        {
            get
            {
                if (_UserDataStore == null)
                {
                    _UserDataStore = this.gameObject.GetComponent<UserDataStore>();
                }
                return _UserDataStore;
            }
        }
        private UserDataStore _UserDataStore;

        /// <summary>
        /// No RequireComponent covers this store, unlike the others, so callers must handle a null
        /// result.
        /// </summary>
        protected CacheDataStore CacheDataStore
        {
            get
            {
                if (_CacheDataStore == null)
                {
                    _CacheDataStore = this.gameObject.GetComponent<CacheDataStore>();
                }
                return _CacheDataStore;
            }
        }
        private CacheDataStore _CacheDataStore;
        #endregion
    }
}
