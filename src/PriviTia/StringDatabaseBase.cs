/*
 * Maps strings to ids of type T and back, using a ScriptableObject asset loaded from Resources and
 * static dictionaries that cache the lookups. UpdateCache takes the first StringDatabaseBase<T>
 * asset, registers its category override files, then fills global and per-category tables from the
 * serialized entries, each seeded with INVALID at the default id. Lookups call CheckCache first,
 * so the cache is built lazily. AddNewEntry sends a string to its category's override file or
 * appends it to the asset, then rebuilds the cache. Subclasses supply id allocation through
 * GetNextId and IncrementId.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace PriviTia
{
    public abstract class StringDatabaseBase<T> : StringDatabaseBaseBase
    where T : IComparable<T>
    {
        #region Settings
        /// <summary>
        /// One serialized row holding an id, its string and its category; GetLabelText joins
        /// category and string with a slash, so category "Items" and string "Sword" give
        /// "Items/Sword".
        /// </summary>
        [Serializable]
        public struct StringEntry
        {
            public T id;
            public string str;
            public string category;
            
            public StringEntry(T id, string str, string category)
            {
                this.id = id;
                this.str = str;
                this.category = category;
            }
            
            public string GetLabelText()
            {
                return category + "/" + str;
            }
        }
        
        [Serializable]
        public struct CategoryOverride
        {
            public StringCategoryDatabaseBase<T> overrideFile;

            /// <summary>
            /// Moves this override's category out of the main asset. It hands the matching entries
            /// to the override file, then overwrites each matched row with the string "-removed-"
            /// and an empty category while keeping its id. Finally it rebuilds the cache.
            /// </summary>
            public void MigrateCategoryOverride()
            {
                // Reads the first database asset found under Resources, the same one UpdateCache
                // uses; the list is that asset's own list, so the edits below change the asset.
                List<StringEntry> entries = Resources.LoadAll<StringDatabaseBase<T>>("")[0]._databaseEntries;
                string category = overrideFile.category;

                overrideFile.MigrateEntries(entries.FindAll(entry => entry.category == category));

                for(int i=0; i < entries.Count; ++i)
                {
                    if(entries[i].category == category)
                    {
                        // StringEntry is a struct, so the list element is replaced whole rather
                        // than edited in place.
                        entries[i] = new StringEntry(entries[i].id, "-removed-", "");
                    }
                }

                UpdateCache();
            }
        }
        #endregion Settings
        /// <summary>
        /// Each listed file with a non-empty category takes over id and string lookups for that
        /// category once UpdateCache registers it.
        /// </summary>
        public List<CategoryOverride> categoryOverrides;
        
        [Space]
        [SerializeField] List<StringEntry> _databaseEntries = new List<StringEntry>();
        
        #region Caching
        
        /// <summary>
        /// These fields are static, so every instance with the same T shares one cache, while the
        /// byte and int databases keep separate ones.
        /// </summary>
        static Dictionary<T, string> _idToString = new Dictionary<T, string>();
        static Dictionary<string, T> _stringToId = new Dictionary<string, T>();
        
        static List<string> _allStrings = new List<string>();
        
        
        
        /// <summary>
        /// Per-category tables; each inner map is seeded with the INVALID pair when its category is
        /// first seen in UpdateCache.
        /// </summary>
        static Dictionary<string, Dictionary<T, string>> _categoryIdToString = new Dictionary<string, Dictionary<T, string>>();
        static Dictionary<string, Dictionary<string, T>> _categoryStringToId = new Dictionary<string, Dictionary<string, T>>();
        
        /// <summary>
        /// Contains all strings separated by categories
        /// </summary>
        static Dictionary<string, List<string>> _allCategoryStrings = new Dictionary<string, List<string>>();
        
        /// <summary>
        /// Category name to override file, cleared and refilled on every UpdateCache.
        /// </summary>
        static Dictionary<string, StringCategoryDatabaseBase<T>> _categoryOverrides = new Dictionary<string, StringCategoryDatabaseBase<T>>();
        
        StringDatabaseBase<T> _instance;
        
        /// <summary>
        /// Set only when UpdateCache finishes; it stays false while no asset exists, so CheckCache
        /// retries on the next call.
        /// </summary>
        static bool _cached = false;
        #endregion Caching

    
        /// <summary>
        /// Reserved string that every lookup table maps to invalidId.
        /// </summary>
        const string INVALID_STRING = "INVALID";
        
        protected abstract T GetNextId();
        protected abstract void IncrementId();
        
        /// <summary>
        /// This is default(T), which is 0 for int and byte. UpdateCache registers it before any
        /// entry, so an entry using it is skipped as a duplicate id. The subclasses therefore start
        /// _nextId at 1.
        /// </summary>
        public static T invalidId
        {
            get
            {
                return default;
            }
        }
        
        
        public void RefreshDatabaseCache()
        {
            UpdateCache();  
        }
        
        /// <summary>
        /// Unity calls this when the asset loads or is edited in the inspector, so inspector edits
        /// to entries or overrides rebuild the shared cache.
        /// </summary>
        void OnValidate()
        {
            UpdateCache();
        }
        
        
        #region Ids
    
        /// <summary>
        /// Returns the existing id when the string is known, and otherwise allocates one. When the
        /// category has an override, both lookup and allocation go to that file. Otherwise only the
        /// global string map is checked, so a string already stored under another category returns
        /// its existing id. Returns invalidId when no database asset exists.
        /// </summary>
        public static T AddNewEntry(string category, string str)
        {
            CheckCache();

            T id;
            if(_categoryOverrides.TryGetValue(category, out StringCategoryDatabaseBase<T> overrideFile))
            {
                if(overrideFile.TryGetId(str, out id))
                {
                    return id;
                }

                id = overrideFile.AddNewEntry(str);
            }
            else
            {
                if(_stringToId.TryGetValue(str, out id))
                {
                    return id;
                }

                StringDatabaseBase<T>[] loadedAssets = Resources.LoadAll<StringDatabaseBase<T>>("");
                if(loadedAssets.Length == 0)
                {
                    return invalidId;
                }

                StringDatabaseBase<T> database = loadedAssets[0];
                // OnAddEntry appends a blank row carrying the next id; that row is read back from
                // the end of the list and replaced with the string and category.
                database.OnAddEntry();

                int last = database._databaseEntries.Count - 1;
                id = database._databaseEntries[last].id;
                database._databaseEntries[last] = new StringEntry(id, str, category);
            }

            // Rebuilds so the new entry is visible to lookups immediately.
            UpdateCache();
            return id;
        }
        
        /// <summary>
        /// Appends a row with the subclass's next id and then advances the counter. The row's
        /// string stays null until the caller fills it, and UpdateCache skips rows with empty
        /// strings.
        /// </summary>
        void OnAddEntry()
        {
            StringEntry entry = new StringEntry();

            entry.id = GetNextId();

            _databaseEntries.Add(entry);

            IncrementId();
        }
        
        #endregion Ids
        #region Strings

        /// <summary>
        /// Returns the cached list itself, not a copy, ordered as override strings, then INVALID,
        /// then the main entries; a later rebuild clears and refills this same list.
        /// </summary>
        public static List<string> GetAllStrings()
        {
            CheckCache();

            return _allStrings;  
        }
        
        /// <summary>
        /// A null or empty category falls back to all strings, and a category with neither an
        /// override nor any entries returns null.
        /// </summary>
        public static List<string> GetAllStrings(string category)
        {
            CheckCache();

            if(string.IsNullOrEmpty(category))
            {
                return GetAllStrings();
            }

            if(_categoryOverrides.TryGetValue(category, out StringCategoryDatabaseBase<T> database))
            {
                return database.GetAllStrings();
            }
            else
            {
                _allCategoryStrings.TryGetValue(category, out List<string> strings);
                return strings;
            }
        }
        #endregion Strings
        #region Ids

        /// <summary>
        /// Ids in an overridden category resolve through the override file. Otherwise the category
        /// is ignored and the global map is used, logging a warning and returning null when the id
        /// is missing.
        /// </summary>
        public static string GetString(T id, string category)
        {
            CheckCache();
            
            if(_categoryOverrides.TryGetValue(category, out StringCategoryDatabaseBase<T> database))
            {
                return database.GetString(id);
            }
            else
            {
                if(!_idToString.TryGetValue(id, out string ret))
                {
                    Debug.LogWarning("Id " + id + " not found in String Database!");
                }
            
                return ret;
            }
        }
        
        /// <summary>
        /// Looks only in the global map; ids that live solely in override files are reported as
        /// missing.
        /// </summary>
        public static string GetString(T id)
        {
            CheckCache();
        
            if(!_idToString.TryGetValue(id, out string ret))
            {
                Debug.LogWarning("Id " + id + " not found in String Database!");
            }
        
            return ret;
        }

        /// <summary>
        /// Null or empty strings return invalidId before the cache is even checked.
        /// </summary>
        public static T GetId(string str, string category)
        {
            if(string.IsNullOrEmpty(str))
            {
                return invalidId;
            }
            
            CheckCache();
            
            if(_categoryOverrides.TryGetValue(category, out StringCategoryDatabaseBase<T> database))
            {
                return database.GetId(str);
            }
            else
            {
                if(_stringToId.TryGetValue(str, out T id))
                {
                    return id;
                }
                else
                {
                    Debug.LogWarning("String " + str + " not found in String Database!");
                    return invalidId;
                }
            }
        }

        /// <summary>
        /// Searches the global map first, then each override file in turn, returning the first
        /// match found.
        /// </summary>
        public static T GetId(string str)
        {
            CheckCache();

            if(_stringToId.TryGetValue(str, out T id))
            {
                return id;
            }
            else
            {
                foreach(StringCategoryDatabaseBase<T> catOver in _categoryOverrides.Values)
                {
                    if(catOver.TryGetId(str, out id))
                    {
                        return id;
                    }
                }
            }

            Debug.LogWarning("String " + str + " not found in String Database!");
            return invalidId;
        }
        
        #endregion Ids
        
        #region Cache
        /// <summary>
        /// Builds the cache only on first use; later calls rely on OnValidate, AddNewEntry or
        /// explicit refreshes to keep it current.
        /// </summary>
        static void CheckCache()
        {
            if(!_cached)
            {
                UpdateCache();
            }
        }
        
        /// <summary>
        /// Rebuilds every static table from the first asset found. If none exists it logs and
        /// returns, leaving the previous tables and the _cached flag untouched.
        /// </summary>
        static void UpdateCache()
        {
            StringDatabaseBase<T> database = null;

            StringDatabaseBase<T>[] loadedAssets = Resources.LoadAll<StringDatabaseBase<T>>("");

            if(loadedAssets.Length > 0)
            {
                database = loadedAssets[0];
            }
            
            if(database == null)
            {
                Debug.LogWarning("No string database found! Please create");
                return;
            }

            // _allStrings is cleared before the override loop, so override strings come first,
            // followed by INVALID and the main entries.
            _allStrings.Clear();

            _categoryOverrides.Clear();
            for(int i=0; i < database.categoryOverrides.Count; ++i)
            {
                CategoryOverride catOvr = database.categoryOverrides[i];
                
                if(catOvr.overrideFile != null && !string.IsNullOrEmpty(catOvr.overrideFile.category))
                {
                    _categoryOverrides.Add(catOvr.overrideFile.category, catOvr.overrideFile);

                    // Each override file's own cache is built before its strings are copied in.
                    catOvr.overrideFile.CheckCache();

                    _allStrings.AddRange(catOvr.overrideFile.GetAllStrings());
                }
            }
            
            #region Clear
            _idToString.Clear();
            _stringToId.Clear();
            _categoryIdToString.Clear();
            _categoryStringToId.Clear();
            _allCategoryStrings.Clear();
            #endregion Clear
            
            #region Invalid Entry
            // The invalid pair is added before any entry, so an entry using the default id or the
            // INVALID string counts as a duplicate and is skipped.
            _idToString.Add(invalidId, INVALID_STRING);
            _stringToId.Add(INVALID_STRING, invalidId);
            _allStrings.Add(INVALID_STRING);
            #endregion Invalid Entry
            
            for(int i=0; i < database._databaseEntries.Count; ++i)
            {
                StringEntry entry = database._databaseEntries[i];
                
                // Rows with null or empty strings, such as a fresh row from OnAddEntry, are
                // ignored entirely.
                if(!string.IsNullOrEmpty(entry.str))
                {
                    // The first entry with a given string or id wins; later ones are skipped. Repeated
                    // "-removed-" placeholders are skipped without a warning.
                    if(_stringToId.TryGetValue(entry.str, out T prevId))
                    {
                        if(entry.str != "-removed-")
                        {
                            Debug.LogWarning(string.Format("Duplicate String Entry! String: {0} Ids: {1}, {2}. Ignoring", entry.str, entry.id, prevId), database);
                        }
                    }
                    else if(_idToString.TryGetValue(entry.id, out string prevStr))
                    {
                        Debug.LogWarning(string.Format("Duplicate Id Entry! Id: {0} Strings: {1}, {2}. Ignoring", entry.id, entry.str, prevStr), database);
                    }
                    else
                    {
                        // Such an entry is still registered globally; the warning flags that
                        // category-scoped lookups go to the override file instead of this row.
                        if(_categoryOverrides.ContainsKey(entry.category)) 
                        {
                            Debug.LogWarning("There is an entry in the database under a category that has a category override! " +
                                "Data likely needs to be migrated. String: " + entry.str + " Id: " + entry.id, database);
                        }
                        
                        _idToString.Add(entry.id, entry.str);
                        _stringToId.Add(entry.str, entry.id);
                        _allStrings.Add(entry.str);
                        
                        // Uncategorized entries appear only in the global tables.
                        if(!string.IsNullOrEmpty(entry.category))
                        {
                            // A new category's tables start with the INVALID pair, so the first
                            // "Items" row yields maps holding INVALID plus that row. These Adds
                            // cannot collide, because the global checks above already rejected
                            // repeated strings and ids.
                            if(!_categoryIdToString.ContainsKey(entry.category))
                            {
                                _categoryIdToString.Add(entry.category, new Dictionary<T, string>());

                                _categoryIdToString[entry.category].Add(invalidId, INVALID_STRING);
                            }
                            _categoryIdToString[entry.category].Add(entry.id, entry.str);
                            
                            if(!_categoryStringToId.ContainsKey(entry.category))
                            {
                                _categoryStringToId.Add(entry.category, new Dictionary<string, T>());
                                
                                _categoryStringToId[entry.category].Add(INVALID_STRING, invalidId);
                            }
                            _categoryStringToId[entry.category].Add(entry.str, entry.id);
                            
                            if(!_allCategoryStrings.ContainsKey(entry.category))
                            {
                                _allCategoryStrings.Add(entry.category, new List<string>());
                                _allCategoryStrings[entry.category].Add(INVALID_STRING);
                            }
                            _allCategoryStrings[entry.category].Add(entry.str);
                        }
                    }
                }
            }

            // Marked only after a full rebuild, so CheckCache skips the work on later calls.
            _cached = true;
        }
        #endregion Cache
    }
}
