using UnityEngine;

namespace PriviTia
{
    /// <summary>
    /// Settings asset read from a Resources folder by file name; callers go through the static
    /// getters rather than holding an instance.
    /// </summary>
    public class PriviTiaProjectSettings : ScriptableObject
    {            
        static PriviTiaProjectSettings _projectSettingsAsset;
        const string FILE_NAME = "privitia-project-settings";
    
        public string[] testFolders;

        static PriviTiaProjectSettings GetProjectSettingsData()
        {
            // A missing asset leaves the field null, so every later call retries the load and logs
            // the error again.
            if (_projectSettingsAsset == null)
            {
                CacheProjectSettings();
            }

            return _projectSettingsAsset;
        }

        /// <summary>
        /// Returns null if the asset cannot be loaded, and the serialized array otherwise.
        /// </summary>
        public static string[] GetTestFolders()
        {
            return GetProjectSettingsData()?.testFolders;
        }
    
        #region Cache Values
        /// <summary>
        /// Attempt to find the ScriptableObject's instance, log an error if unable to.
        /// </summary>
        static void CacheProjectSettings()
        {
            // Retrieve the cached version of the settings
            _projectSettingsAsset = Resources.Load<PriviTiaProjectSettings>(FILE_NAME);

            // If we haven't found a reference, log an error
            if (_projectSettingsAsset == null)
            {
                Debug.LogError("The PriviTiaProjectSettings file is missing! Please generate a new one.");
            }
        }
        #endregion Cache Values
    }
}
