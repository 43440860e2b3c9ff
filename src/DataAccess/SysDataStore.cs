/*
 * Persists the app's settings as a single JSON record in SysDataStore.json through DataStoreBase.
 * Start sets the file name and then loads the file; until Start runs, the getters return the
 * defaults of a new SysData. Every setter changes one field and at once saves the whole record,
 * and ClearDataStore resets the record to defaults and marks it as a new config.
 */
using System;

namespace QUARALIX.GALVEFEN_App.DataAccess
{
    /// <summary>
    ///     Json-based DataStore for the app's persisted settings
    ///     Each setter writes the whole store to file
    /// </summary>
    public class SysDataStore : DataStoreBase
    {
        /// <summary>
        /// Serializable so the whole record can be written and read as JSON; selectedStyle defaults
        /// to Style_Natural, the flags to false and the counters to 0.
        /// </summary>
        [Serializable]
        private class SysData
        {
            public bool vrQualityConfirmed;
            public ProjectWalkthroughStyle selectedStyle = ProjectWalkthroughStyle.Style_Natural;
            public int lastActiveCompanyId;
            public bool safetyInfoConfirmed;
            public bool gdprInfoConfirmed;
            public bool appRunning;
            public int positiveUserExperience;
            public int positiveUserExperienceConfirmed;
            public int negativeUserExperience;
            public int negativeUserExperienceConfirmed;
            public int appRatingDenialCount;
        }

        /// <summary>
        /// Starts as a fresh record, so reads that happen before Start get the defaults instead of
        /// failing on null.
        /// </summary>
        private SysData dataStore = new SysData();

        /// <summary>
        /// True when no stored file was found at start, or after the store was cleared.
        /// </summary>
        public bool IsNewConfig { get; private set; }

        private void Start()
        {
            // The file name has to be set before LoadFromLocalFile, which returns null when no
            // stored file was found.
            StoreFileName = "SysDataStore.json";
            SysData loaded = LoadFromLocalFile<SysData>();
            IsNewConfig = loaded == null;
            dataStore = loaded ?? new SysData();
        }

        public override void ClearDataStore()
        {
            // The in-memory record is reset before the base class clears its stored data.
            dataStore = new SysData();
            IsNewConfig = true;
            base.ClearDataStore();
        }

        private void Save()
        {
            // Writes the entire record each time, so setting three properties one after another
            // writes the file three times.
            SaveToLocalFile(dataStore);
        }

        public bool VRQualityConfirmed
        {
            get { return dataStore.vrQualityConfirmed; }
            set { dataStore.vrQualityConfirmed = value; Save(); }
        }

        public ProjectWalkthroughStyle SelectedStyle
        {
            get { return dataStore.selectedStyle; }
            set { dataStore.selectedStyle = value; Save(); }
        }

        public int LastActiveCompanyId
        {
            get { return dataStore.lastActiveCompanyId; }
            set { dataStore.lastActiveCompanyId = value; Save(); }
        }

        public bool SafetyInfoConfirmed
        {
            get { return dataStore.safetyInfoConfirmed; }
            set { dataStore.safetyInfoConfirmed = value; Save(); }
        }

        public bool GDPRInfoConfirmed
        {
            get { return dataStore.gdprInfoConfirmed; }
            set { dataStore.gdprInfoConfirmed = value; Save(); }
        }

        /// <summary>
        /// Set while the app runs and cleared when it quits, so a set flag at start means the last
        /// run crashed.
        /// </summary>
        public bool AppRunning
        {
            get { return dataStore.appRunning; }
            // AppManager.HandleCrash reads this at start and then sets it to true, and
            // OnApplicationQuit sets it to false, so a true value at start means the previous run
            // never reached a clean quit.
            set { dataStore.appRunning = value; Save(); }
        }

        public int PositiveUserExperience
        {
            get { return dataStore.positiveUserExperience; }
            // AppManager adds points with +=, which reads the current value and stores the sum,
            // saving once per addition.
            set { dataStore.positiveUserExperience = value; Save(); }
        }

        public int PositiveUserExperienceConfirmed
        {
            get { return dataStore.positiveUserExperienceConfirmed; }
            set { dataStore.positiveUserExperienceConfirmed = value; Save(); }
        }

        public int NegativeUserExperience
        {
            get { return dataStore.negativeUserExperience; }
            set { dataStore.negativeUserExperience = value; Save(); }
        }

        public int NegativeUserExperienceConfirmed
        {
            get { return dataStore.negativeUserExperienceConfirmed; }
            set { dataStore.negativeUserExperienceConfirmed = value; Save(); }
        }

        public int AppRatingDenialCount
        {
            get { return dataStore.appRatingDenialCount; }
            // Counts how often the rating prompt was declined, kept across runs like every other
            // field.
            set { dataStore.appRatingDenialCount = value; Save(); }
        }
    }
}
