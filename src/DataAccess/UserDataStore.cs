/*
 * Keeps the signed-in session, the time it was last set and the user's projects together in one
 * serializable UserData object. Start names the store file and loads it. The Session and Projects
 * setters each write the whole object back through SaveToLocalFile. AuthName and TitledUserName
 * check IsSessionAvailable first, so a session without an access token reads as no session there,
 * while the Session getter returns it as stored.
 */
using System;
using System.Collections.Generic;

namespace QUARALIX.GALVEFEN_App.DataAccess
{
    /// <summary>
    ///     Json-based DataStore for the signed-in session and the user's projects
    /// </summary>
    public class UserDataStore : DataStoreBase
    {
        [Serializable]
        private class UserData
        {
            public Session session;
            /// <summary>
            /// Holds DateTime.ToBinary of the last session assignment; 0 means it was never set,
            /// which CredentialsUpdate turns into DateTime.MinValue.
            /// </summary>
            public long credentialsUpdate;
            public List<ProjectModel> projects;
        }

        private UserData dataStore = new UserData();

        private void Start()
        {
            StoreFileName = "UserDataStore.json";
            // A null load result is replaced by an empty UserData, so every member below can
            // dereference dataStore without a null check.
            dataStore = LoadFromLocalFile<UserData>() ?? new UserData();
        }

        public override void ClearDataStore()
        {
            dataStore = new UserData();
            base.ClearDataStore();
        }

        public bool IsSessionAvailable
        {
            get { return dataStore.session != null && !string.IsNullOrEmpty(dataStore.session.access_token); }
        }

        /// <summary>
        /// Storing a session also stamps CredentialsUpdate with the current time.
        /// </summary>
        public Session Session
        {
            get { return dataStore.session; }
            set
            {
                dataStore.session = value;
                // The stamp is taken on every assignment, including null. ToBinary keeps the
                // DateTimeKind, so FromBinary restores local time.
                dataStore.credentialsUpdate = DateTime.Now.ToBinary();
                SaveToLocalFile(dataStore);
            }
        }

        public string AuthName
        {
            get { return IsSessionAvailable ? dataStore.session.authName : null; }
        }

        public string TitledUserName
        {
            get { return IsSessionAvailable ? dataStore.session.TitledUserName : null; }
        }

        public DateTime CredentialsUpdate
        {
            get { return dataStore.credentialsUpdate == 0 ? DateTime.MinValue : DateTime.FromBinary(dataStore.credentialsUpdate); }
        }

        /// <summary>
        ///     Secure getter for the user's projects: Always returns a non-null array
        /// </summary>
        public ProjectModel[] Projects
        {
            get
            {
                // A null list (for example from a loaded object without projects) is filled here
                // but not saved.
                if (dataStore.projects == null)
                    dataStore.projects = new List<ProjectModel>();
                // Returns a new array each call, so adding or replacing entries in it leaves the
                // stored list alone; only the setter stores and saves changes.
                return dataStore.projects.ToArray();
            }
            set
            {
                // Null is stored as an empty list; otherwise the given array is copied into a new
                // list.
                dataStore.projects = value == null ? new List<ProjectModel>() : new List<ProjectModel>(value);
                SaveToLocalFile(dataStore);
            }
        }
    }
}
