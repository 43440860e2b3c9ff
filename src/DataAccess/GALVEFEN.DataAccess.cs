/*
 * Stores lists of project and theme models as JSON through Unity components. CacheDataStore and
 * LocalDataStore each keep one serializable container in memory. Each loads it in Start through
 * DataStoreBase.LoadFromLocalFile and writes the whole container back after every update.
 * DataStoreBase touches disk only when fileStorageEnabled is set, and it reaches files through a
 * FileSystemAccess component on the same GameObject. FileSystemAccess builds paths from Config's
 * directory properties, which Config.Initialize sets, and it also reads, writes and deletes asset
 * bundles and raw files, logging most IO exceptions instead of throwing them. The other classes
 * are plain serializable contracts for JsonUtility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QUARALIX.GALVEFEN_App.Utilities;
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.DataAccess
{
	#region DataStore Classes

	/// <summary>
	///     Json-based DataStore for temporarily cached ProjectModels
	///     Remote projects should be neglected after a timeout
	/// </summary>
	public class CacheDataStore : DataStoreBase
	{
		/// <summary>
		/// The whole container is written and read in one piece. Both lists start null in a new
		/// instance and can become null again through an update with null, so every getter and Add
		/// method below repairs a null list before use.
		/// </summary>
		[Serializable]
		private class CacheData
		{
			public List<ProjectModel> publicProjects;
			public List<ProjectModel> linkedProjects;
		}

		/// <summary>
		/// Initialized here so the getters work if they are called before Start runs; Start then
		/// replaces this with the loaded copy.
		/// </summary>
		private CacheData dataStore = new CacheData();
		private void Start()
		{
			// StoreFileName must be set before LoadFromLocalFile, because the base class builds
			// the path from it. If storage is disabled, the file is missing or it fails to parse,
			// the load yields null and an empty container is used instead.
			StoreFileName = "CacheDataStore.json";
			dataStore = LoadFromLocalFile<CacheData>() ?? new CacheData();
		}
		/// <summary>
		/// Memory is reset first, then the base deletes the file when storage is on. Nothing is
		/// saved here, so the next update writes a fresh file.
		/// </summary>
		public override void ClearDataStore()
		{
			dataStore = new CacheData();
			base.ClearDataStore();
		}

		/// <summary>
		///     Secure getter for project cache data: Always returns a non-null array
		/// </summary>
		public ProjectModel[] PublicProjects
		{
			get
			{
				// A null list is replaced by an empty one and kept. ToArray returns a new array,
				// so resizing or reordering it leaves the cache alone, but the ProjectModel
				// objects inside are the same instances.
				if (dataStore.publicProjects == null)
					dataStore.publicProjects = new List<ProjectModel>();
				return dataStore.publicProjects.ToArray();
			}
		}

		/// <summary>
		///     Secure getter for project cache data: Always returns a non-null array
		/// </summary>
		public ProjectModel[] LinkedProjects
		{
			get
			{
				// Same repair-then-copy rule as PublicProjects, applied to the linked list.
				if (dataStore.linkedProjects == null)
					dataStore.linkedProjects = new List<ProjectModel>();
				return dataStore.linkedProjects.ToArray();
			}
		}

		public void UpdatePublicProjects(List<ProjectModel> projects)
		{
			// Keeps the caller's list reference itself rather than a copy, so later changes to
			// that list show up in the cache, and rewrites the entire store file including the
			// linked list.
			dataStore.publicProjects = projects;
			SaveToLocalFile(dataStore);
		}

		public void UpdateLinkedProjects(List<ProjectModel> projects)
		{
			dataStore.linkedProjects = projects;
			SaveToLocalFile(dataStore);
		}

		public void AddPublicProject(ProjectModel project)
		{
			// Projects without a positive id are ignored. Because ProjectModel equality compares
			// only id, Remove drops one older entry with the same id and Add appends the new data.
			// For example, adding a new id 7 to [7, 9] gives [9, 7].
			if (project == null || project.id <= 0)
				return;

			if (dataStore.publicProjects == null)
				dataStore.publicProjects = new List<ProjectModel>();

			dataStore.publicProjects.Remove(project);
			dataStore.publicProjects.Add(project);
			SaveToLocalFile(dataStore);
		}
	}

	[Serializable]
	public class LoginRequestModel
	{
		public string email;
		public string password;
	}

	/// <summary>
	///     Contract for login access_token response
	/// </summary>
	[Serializable]
	public class Session
	{
		//Properties of Login/AccessToken Response:
		public string access_token;
		public string token_type;
		public string expires_in;
		/// <summary>
		/// Field names here are the JSON keys JsonUtility reads and writes, so renaming one changes
		/// what the response maps to.
		/// </summary>
		public string authName; //may be an email, but also something else

		//Custom properies in Userdata: (Separated by |)
		public string userName;//Property must match name in Userdata
		public string roles;//Property must match name in Userdata

        //Cached values:
        [NonSerialized] private Role[] _Roles;
        [NonSerialized] private string _TitledUserName;

        //ONLY for development:
        public string pw;

        public Role[] Roles
        {
            get
            {
                // Parses the comma-separated role ids once and caches the result. Ids that Role
                // does not define are dropped, so if Role defined only 1 and 5, "1,5,99" would
                // yield two roles. When roles is empty or no id survives, the cache stays null, so
                // null is returned and parsing repeats on the next call. A non-numeric entry makes
                // int.Parse throw.
                if (_Roles == null && !string.IsNullOrEmpty(roles))
                {
                    var roleList = new List<Role>();
                    var roleIdArray = roles.Split(',').Select(int.Parse).ToArray();
                    for (int i = 0; i < roleIdArray.Length; i++)
                    {
                        if (Enum.IsDefined(typeof (Role), roleIdArray[i]))
                            roleList.Add((Role) roleIdArray[i]);
                    }
                    if (roleList.Count > 0)
                        _Roles = roleList.ToArray();
                }
                return _Roles;
            }
        }

        public string TitledUserName
        {
            get
            {
                // userName parts are separated by '|'. Each bar becomes a space and the ends are
                // trimmed, so "A|B|C" becomes "A B C". An empty userName returns null without
                // caching anything.
                if (string.IsNullOrEmpty(_TitledUserName))
                {
                    if(string.IsNullOrEmpty(userName))
                        return null;//Jump out
                    _TitledUserName = userName.Replace("|", " ").Trim();
                }
                return _TitledUserName;
            }
        }

        public override string ToString()
		{
			return string.Format("User: {0} Roles: {1}", authName, roles);
		}
	}

	[Serializable]
	public class Error
	{
		public string error;
	}

	[Serializable]
	public class CustomRedirect
	{
		public string location;
	}

	/* Data Contract for project request */

	[Serializable]
	public class ProjectModel
	{
		/// <summary>
		/// Sole identity of the model: Equals and GetHashCode use only this field, and both stores
		/// ignore ids at or below zero.
		/// </summary>
		public int id;
		public int companyId;
		public string projectName;
		public string companyName;
		public int bundleVersion;
		public string accessToken;
		public bool isPublic; //Maps to inverted isPrivate
         
        //Cached values:
        [NonSerialized] public int embeddedBundleVersion;
		/// <summary>
		/// These runtime values, with embeddedBundleVersion above, are not written to JSON, so a
		/// model loaded from a store file starts with all of them at zero.
		/// </summary>
		[NonSerialized] public int linkedBundleVersion;
		[NonSerialized] public long lastUpdate;
		[NonSerialized] public int SelectedBundleVersion; //1 Experimental: Accessed by ProjectVersionSelector

        /// <summary>
        /// True only when an embedded version exists and UsedBundleVersion resolves to that same
        /// number, for example when there is an embedded 4 with no selection and no newer server
        /// version.
        /// </summary>
        public bool IsUsedBundleVersionSceneEmbedded { get { return embeddedBundleVersion>0 && embeddedBundleVersion == UsedBundleVersion; }}
        public bool IsAnyBundleVersionLoadable { get { return embeddedBundleVersion > 0 || bundleVersion > 0 || linkedBundleVersion > 0; } }
		/// <summary>
		/// If set, this project was linked by using a Unity Dev build and LocalApp.cs
		/// </summary>
		public bool IsLinkedProject { get { return linkedBundleVersion > 0; } }
		public bool IsEmbeddedProject { get { return embeddedBundleVersion > 0; } }
		/// <summary>
		/// For embedded or server-based projects: Returns server or embedded version preferring server version (Assetbundle is additional or patch)
		/// </summary>
		public int LoadableBundleVersion
		{
			// The server version wins, then the embedded one, and the linked version is never
			// considered here. For example, server 0 with embedded 3 gives 3, and server 5 gives 5
			// whatever the embedded value is.
			get { return bundleVersion > 0 ? bundleVersion : embeddedBundleVersion > 0 ? embeddedBundleVersion : 0; }
		}

		public int UsedBundleVersion
		{
			get
			{
                // Resolution order: nothing loadable gives 0, then a positive
                // SelectedBundleVersion wins as-is, then the embedded version if it is higher than
                // the server version, then the server version, and finally the linked version. For
                // example, embedded 4 and server 3 give 4, embedded 2 and server 3 give 3, and
                // only linked 6 gives 6.
                if (!IsAnyBundleVersionLoadable)
                    return 0;
				if(SelectedBundleVersion > 0) //Besser als 0-Fallback: Fehler
				    return SelectedBundleVersion;
				if (embeddedBundleVersion > bundleVersion)
				    return embeddedBundleVersion;
				if (bundleVersion > 0)
				    return bundleVersion;
			    return linkedBundleVersion;
			}
		}

        public bool HasCompanyName { get { return !string.IsNullOrEmpty(companyName); } }


		/// <summary>
		/// Two models with the same id are equal even if every other field differs. The stores' Add
		/// methods use this to replace an entry in place of adding a duplicate, and GetHashCode
		/// hashes the same id to stay consistent.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is ProjectModel))
				return false;
			return (obj as ProjectModel).id == id;
		}

		// override object.GetHashCode
		public override int GetHashCode()
		{
			return id.GetHashCode();
		}
	}

	/* JsonUtility doesn't support root lists, thus we need to wrap arrays manually */

	[Serializable]
	public class ProjectListModel
	{
		public ProjectModel[] list;

		public override string ToString()
		{
			return "Projects count: " + list.Count();
		}
	}

	[Serializable]
	public class ProjectIdToken
	{
		public int id;
		public string token;

		public ProjectIdToken()
		{
		}

		public ProjectIdToken(int id, string token)
		{
			this.id = id;
			this.token = token;
		}
	}

	[Serializable]
	public class ProjectIdTokenListModel
	{
		public ProjectIdToken[] list;

		/// <summary>
		/// The array is a snapshot, so later changes to the passed list do not reach this model.
		/// </summary>
		public ProjectIdTokenListModel(List<ProjectIdToken> projectIdTokens)
		{
			list = projectIdTokens.ToArray();
		}
	}

	[Serializable]
	public class FeedbackFormModel
	{
		public string email;
		public string text;
        public bool attachLogFile;

		public string EmailAndTextString
		{
			get
			{
				// Puts the email in double brackets with a trailing newline, followed by the text.
				// Email "x" and text "hi" give "[[x]]\nhi". Only text gives "hi", because null
				// plus a string is that string. Both empty give null.
				string composedString = null;
				if (!string.IsNullOrEmpty(email))
					composedString = string.Format("[[{0}]]\n", email);
				if (!string.IsNullOrEmpty(text))
					composedString += text;
				return composedString;
			}
		}
	}

	[Serializable]
	public class ThemeConfigModel
	{
		public string themeName;
		public int themeVersion;
		/// <summary>
		/// Stored as UTC file time in _LastUpdated. That field is NonSerialized and JsonUtility
		/// ignores properties, so after loading from JSON the value is 0, which reads back as the
		/// file-time epoch and not as the actual update time.
		/// </summary>
		public DateTime LastUpdated { get { return DateTime.FromFileTimeUtc(_LastUpdated); } set { _LastUpdated = value.ToFileTimeUtc(); } }
		[NonSerialized]
		public long _LastUpdated;
		[NonSerialized]
		public int loadedLogoThemeVersion;

		public string ciColor;
		public string complementaryCIColor;
		public string defaultColor;
		public string complementaryDefaultColor;
		public string highlightColor;
		public string complementaryHighlightColor;
		public string lowlightColor;
		public string complementaryLowlightColor;
		public string logoFileName;

	    public string projectListTitle;
		public string panoShareMessage;

	    public bool bBrowseWebsiteInApp;
		public string websiteURL;

	    public bool bBrowseCatalogInApp;
		public string catalogURL;
		public string catalogLinkText;

	    public bool bBrowseMyHouseInApp;
	    public string myHouseURL;
	    public string myHouseLinkText;

		/// <summary>
		/// Equal only when both themes have non-empty names that match exactly. A nameless theme
		/// equals nothing, not even itself, and it hashes by reference. AddTheme uses this to
		/// replace an existing theme with the same name.
		/// </summary>
		public override bool Equals(object obj)
		{
			return !string.IsNullOrEmpty(themeName) && obj is ThemeConfigModel && !string.IsNullOrEmpty((obj as ThemeConfigModel).themeName) &&
				themeName.Equals((obj as ThemeConfigModel).themeName);
		}

		// override object.GetHashCode
		public override int GetHashCode()
		{
			return string.IsNullOrEmpty(themeName) ? base.GetHashCode() : themeName.GetHashCode();
		}
	}

	#endregion

	/// <summary>
	///     1.) Base class for file and network access. Files are only read and written if fileStorageEnabled is set in Unity editor.
	///     2.) Provide file (Application.persistentDataPath) based access methods
	/// </summary>
	[RequireComponent(typeof(FileSystemAccess))]
	public class DataStoreBase : MonoBehaviour
	{
		/// <summary>
		/// Subclasses set this in Start; every load, save and delete in this class builds its path
		/// from it.
		/// </summary>
		public string StoreFileName { get; protected set; }
		private FileSystemAccess _FileSystem;
		/// <summary>
		/// Looked up lazily on this GameObject and then cached. RequireComponent makes Unity add
		/// FileSystemAccess whenever this component is added.
		/// </summary>
		private FileSystemAccess FileSystem
		{
			get
			{
				if (_FileSystem == null)
				{
					_FileSystem = gameObject.GetComponent<FileSystemAccess>();
				}
				return _FileSystem;
			}
		}
		/// <summary>
		/// Set in the Inspector. When false, every file method below does nothing and
		/// LoadFromLocalFile returns default(T), so the stores run purely in memory.
		/// </summary>
		public bool fileStorageEnabled;

		public virtual void ClearDataStore()
		{
			if (fileStorageEnabled)
				DeleteLocalFile();
		}

		protected T LoadFromLocalFile<T>()
		{
			// Passes deleteIfCorrupted as true, so a store file that fails to parse is removed and
			// the store starts empty on the next load.
			if (fileStorageEnabled)
				return FileSystem.LoadJsonFile<T>(StoreFileName, true);
			return default(T);
		}

		protected void SaveToLocalFile(object data)
		{
			if (fileStorageEnabled)
				FileSystem.SaveJsonFile(data, StoreFileName);
		}

		protected void DeleteLocalFile()
		{
			if (fileStorageEnabled)
				FileSystem.DeleteDataFile(StoreFileName);
		}
	}

    public class FileSystemAccess : MonoBehaviour
    {
        private readonly ClassLogger Log = new ClassLogger(typeof (FileSystemAccess));

        /// <summary>
        /// The path is Config.AssetBundleDirectoryPath plus fileName. The work runs as a coroutine
        /// on this component, so the callbacks fire on later frames and stop if the GameObject is
        /// deactivated or destroyed.
        /// </summary>
        public void LoadAssetBundle(string fileName, Action<AssetBundle> callback, Action<string> errorCallback, Action<float> progressCallback = null)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");
            var filePath = Config.AssetBundleDirectoryPath + fileName;
            StartCoroutine(LoadAssetBundleAsync(filePath, callback, errorCallback, progressCallback));
        }

        private IEnumerator LoadAssetBundleAsync(string filePath, Action<AssetBundle> callback, Action<string> errorCallback, Action<float> progressCallback = null)
        {
            // A missing file reports string.Empty to errorCallback. Otherwise progressCallback
            // gets the request progress once per frame until the load is done, and then callback
            // receives request.assetBundle. An exception thrown inside callback is logged and its
            // message is passed to errorCallback.
            if (File.Exists(filePath))
            {
                var request = AssetBundle.LoadFromFileAsync(filePath);
                while (!request.isDone)
                {
                    if (progressCallback != null)
					    progressCallback(request.progress);
                    yield return null;
                }
				try
				{
                    callback(request.assetBundle);
				}
				catch (Exception ex)
				{
                    Log.Error(ex, "Failed to load AssetBundle file: {0}", filePath);
					errorCallback(ex.Message);
				}
            }
            else
            {
                //Bundle must not have been downloaded!
				errorCallback(string.Empty);
            }
        }

        public void SaveAssetBundleToLocalFile(byte[] bytes, string fileName)
        {
            // Null or empty data writes nothing and logs nothing. FileMode.Create overwrites a
            // bundle with the same name, and failures while creating the directory or writing are
            // logged, not thrown.
            if (bytes == null || bytes.Length == 0)
                return;

            var filePath = Config.AssetBundleDirectoryPath + fileName;
            try
            {
                EnsureDirectory(Config.AssetBundleDirectoryPath);
                using (var stream = new FileStream(filePath, FileMode.Create))
                    stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to save AssetBundle to local file: {0} [{1}]", filePath, bytes.Length);
            }
        }

        public void DeleteAssetBundleLocalFile(string fileName)
        {
            var filePath = Config.AssetBundleDirectoryPath + fileName;
            DeleteFile(filePath);
        }

        /* Read and save Json Files */

        public T LoadJsonFile<T>(string fileName, bool deleteIfCorrupted = false)
        {
            // An absent file returns default(T) without logging. Read or parse errors are logged,
            // and with deleteIfCorrupted the file is removed so the same bad file is not read
            // again.
            var filePath = Config.DataDirectoryPath + fileName;
            T data = default(T);
            try
            {
                if (File.Exists(filePath))
                {
                    var jsonString = File.ReadAllText(filePath);
                    data = JsonUtility.FromJson<T>(jsonString);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to load Json-File for '{0}': {1}", typeof(T).Name, filePath);
                if (deleteIfCorrupted)
                    DeleteFile(filePath);
            }
            return data;
        }
        /// <summary>
        /// Saves a serializable object as Json string to app's persistent data directory.
        /// </summary>
        public void SaveJsonFile(object data, string fileName)
        {
            // Null data or an empty name is logged and skipped. Unlike the bundle and byte
            // writers, this does not create the data directory, so that directory must already
            // exist. WriteAllText replaces any existing file.
            if (data == null)
            {
                Log.Error("SaveJsonFile: Empty Data parameter!");
                return;
            }
            if (string.IsNullOrEmpty(fileName))
            {
                Log.Error("SaveJsonFile: Empty fileName parameter!");
                return;
            }
            var filePath = Config.DataDirectoryPath + fileName;
            try
            {
                var jsonString = JsonUtility.ToJson(data);
                File.WriteAllText(filePath, jsonString);
            }
            catch (Exception ex)
            {
                Log.Error(ex,"Failed to save Json-File for '{0}': {1}", data.GetType().Name, filePath);
            }
        }

        /* Generic File Access */

        public byte[] ReadFileBytes(string filePath)
        {
            // A missing file and a read error both return null, so callers cannot tell them apart
            // without checking the log.
            try
            {
                if (File.Exists(filePath))
                    return File.ReadAllBytes(filePath);
                return null; //expected case!
            }
            catch (Exception ex)
            {
                Log.Error(ex, "ReadFileBytes: Failed to read file: {0}", filePath);
                return null;
            }
        }

        /// <summary>
        /// Ensure directory of file and write bytes into tilepath
        /// </summary>
        public void WriteFileBytes(byte[] data, string filePath)
        {
            if (data == null)
            {
                Log.Error("WriteFileBytes: Empty data parameter!");
                return;
            }
            if(string.IsNullOrEmpty(filePath))
            {
                Log.Error("WriteFileBytes: Empty filePath parameter!");
                return;
            }
            try
            {
                // The parent directory is created first so writing into a new subfolder works.
                // Exceptions from the helper and from the write are both caught and logged here.
                EnsureDirectoryOfFile(filePath);
                File.WriteAllBytes(filePath, data);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "WriteFileBytes: Failed to save file {0} [{1}]", filePath, data.Length);
            }
        }

        public void DeleteDataFile(string fileName)
        {
            DeleteFile(Config.DataDirectoryPath + fileName);
        }

        /// <summary>
        /// A missing file is silently ignored, and delete failures are logged, never thrown.
        /// </summary>
        public void DeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to delete file: {0}", filePath);
            }
        }

        public void DeleteAllDataFiles()
        {
            var dataDir = Config.DataDirectoryPath;
            if (!Directory.Exists(dataDir))
                return;
            var files = Directory.GetFiles(dataDir);
            foreach (var file in files)
            {
                // Files ending in .txt are kept, which covers the log file that Config places in
                // this directory. Directory.GetFiles lists only top-level files, so subfolders
                // such as the asset cache survive.
                if (file.EndsWith(".txt"))
                    continue;//Don't delete log.txt
                try
                {
                    Log.Info("Delete file: " + file);
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to delete file: {0}", file);
                }
            }
        }

        public void DeleteWebAssets()
        {
            var webAssetsDir = Config.WebAssetsDirectoryPath;

            try
            {
                // The recursive flag removes the folder with all files and subfolders in one call.
                if (Directory.Exists(webAssetsDir))
                    Directory.Delete(webAssetsDir, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to delete directory: {0}", webAssetsDir);
            }
        }

        public string[] GetFilePaths(string directoryPath)
        {
            // A missing directory gives an empty array in place of the exception
            // Directory.GetFiles would throw.
            if (!Directory.Exists(directoryPath))
                return new string[0];
            return Directory.GetFiles(directoryPath);
        }

        /// <summary>
        /// Throws
        /// </summary>
        public void EnsureDirectoryOfFile(string filePath)
        {
            if(string.IsNullOrEmpty(filePath))
                return;
            // Path.GetDirectoryName turns "a/b/c.json" into "a/b". A bare file name gives an empty
            // string, which EnsureDirectory ignores.
            EnsureDirectory(Path.GetDirectoryName(filePath));
        }

        /// <summary>
        /// Throws
        /// </summary>
        public void EnsureDirectory(string directoryPath)
        {
            if(string.IsNullOrEmpty(directoryPath))
                return;
            // CreateDirectory also creates any missing parent directories; exceptions go to the
            // caller.
            if (!Directory.Exists(directoryPath))
                Directory.CreateDirectory(directoryPath);
        }
    }

    /// <summary>
    ///     Json-based DataStore for LOCAL local cached ProjectModels
    ///     Local projects SHOULD NEVER be removed from the cache
    /// </summary>
    public class LocalDataStore : DataStoreBase
	{
		[Serializable]
		private class LocalData
		{
			public List<ProjectModel> projects;
			public List<ProjectModel> embeddedProjects;
			public List<ThemeConfigModel> themes;
		}

		private LocalData dataStore = new LocalData();
		private void Start()
		{
			// Uses its own file name so it never shares a file with CacheDataStore; loading
			// follows the same null-to-empty fallback.
			StoreFileName = "LocalDataStore.json";
			dataStore = LoadFromLocalFile<LocalData>() ?? new LocalData();
		}
		public override void ClearDataStore()
		{
			dataStore = new LocalData();
			base.ClearDataStore();
		}

		/// <summary>
		///     Secure getter for project cache data: Always returns a non-null array
		/// </summary>
		public ProjectModel[] Projects
		{
			get
			{
				if (dataStore.projects == null)
					dataStore.projects = new List<ProjectModel>();
				return dataStore.projects.ToArray();
			}
		}
		/// <summary>
		///     Secure getter for cache of embedded projects: Always returns a non-null array
		/// </summary>
		public ProjectModel[] EmbeddedProjects
		{
			get
			{
				if (dataStore.embeddedProjects == null)
					dataStore.embeddedProjects = new List<ProjectModel>();
				return dataStore.embeddedProjects.ToArray();
			}
		}


		/// <summary>
		/// Keeps the caller's list reference and saves the whole container, including embedded
		/// projects and themes, into one file.
		/// </summary>
		public void UpdateProjects(List<ProjectModel> projects)
		{
			dataStore.projects = projects;
			SaveToLocalFile(dataStore);
		}
		public void UpdateEmbeddedProjects(List<ProjectModel> projects)
		{
			dataStore.embeddedProjects = projects;
			SaveToLocalFile(dataStore);
		}

		/// <summary>
		/// Same replace-by-id rule as CacheDataStore.AddPublicProject: an existing id moves to the
		/// end, carrying the new data.
		/// </summary>
		public void AddProject(ProjectModel project)
		{
			if (project == null || project.id <= 0)
				return;

			if (dataStore.projects == null)
				dataStore.projects = new List<ProjectModel>();

			dataStore.projects.Remove(project);
			dataStore.projects.Add(project);
			SaveToLocalFile(dataStore);
		}

		public ThemeConfigModel[] Themes
		{
			get
			{
				if (dataStore.themes == null)
					dataStore.themes = new List<ThemeConfigModel>();
				return dataStore.themes.ToArray();
			}
		}

		public void AddTheme(ThemeConfigModel theme)
		{
			// Unnamed themes are skipped because ThemeConfigModel equality needs a name. A theme
			// with the same name is removed, the new one is appended, and the whole store is
			// saved.
			if (theme == null || string.IsNullOrEmpty(theme.themeName))
				return;

			if (dataStore.themes == null)
				dataStore.themes = new List<ThemeConfigModel>();

			dataStore.themes.Remove(theme);
			dataStore.themes.Add(theme);
			SaveToLocalFile(dataStore);
		}
	}	
}
