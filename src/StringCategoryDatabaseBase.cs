using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A base class that must be filled out for all StringCategoryDatabases.
/// See <see cref="PriviTia.StringDatabaseBase&lt;TEnum&gt;"/>
/// 
/// How to use:
/// 1. Create a new scriptable object from the derived class and assign a category name
/// 	- Categories are mainly used for organization, but could allow you to have similar Ids in different category DBs
/// 2. Fill in your databaseEntries. The default Id is reserved as the Invalid Id and should not be used by an entry.
/// 3. enjoy! :)
/// 
/// </summary>
public abstract class StringCategoryDatabaseBase<IdType> : ScriptableObject where IdType : System.IComparable<IdType>
{
    [System.Serializable]
    protected struct StringCategoryEntry
    {
        public IdType id;
        public string str;

        public StringCategoryEntry(IdType id, string str)
        {
            this.id = id;
            this.str = str;
        }
        public string GetLabelText()
        {
            return str;
        }
    }

    public string category;

    [Space]
    [SerializeField]
    protected List<StringCategoryEntry> databaseEntries = new List<StringCategoryEntry>();

    // de-serialized enum
    protected Dictionary<IdType, string> idToString = new Dictionary<IdType, string>();
    protected Dictionary<string, IdType> stringToId = new Dictionary<string, IdType>();
    protected List<string> allStrings = new List<string>();

    private bool _cached = false;

    private const string INVALID_STRING = "INVALID";
    protected abstract IdType GetNextId();
    /// <summary>
    /// default(IdType) is the reserved invalid id, so no entry may use it; UpdateCache skips one
    /// that does.
    /// </summary>
    private IdType invalidId { get { return default(IdType); } }

    public string GetString(IdType id)
    {
        CheckCache();
        // On a miss, str is null, and null is what gets returned after the warning.
        if (!idToString.TryGetValue(id, out string str))
            Debug.LogWarning($"Id {id} not found in String Database");

        return str;
    }
    public IdType GetId(string str)
    {
        CheckCache();
        if (!stringToId.TryGetValue(str, out IdType id))
        {
            Debug.LogWarning("String " + str + " not found in String Database!");
            return invalidId;
        }
        return id;
    }
    public bool TryGetId(string str, out IdType id)
    {
        CheckCache();
        return stringToId.TryGetValue(str, out id);
    }

    public List<string> GetAllStrings()
    {
        CheckCache();
        return allStrings;
    }
    public IdType AddNewEntry(string str)
    {
        CheckCache();
        IdType id = GetNextId();
        databaseEntries.Add(new StringCategoryEntry(id, str));
        UpdateCache();
        return id;
    }
    public void MigrateEntries(List<PriviTia.StringDatabaseBase<IdType>.StringEntry> entries)
    {
        databaseEntries.AddRange(entries.ConvertAll(entry => new StringCategoryEntry(entry.id, entry.str)));
    }

    public void CheckCache()
    {
        // _cached is never set, so every call rebuilds all three collections.
        if (!_cached)
        {
            UpdateCache();
        }
    }

    /// <summary>
    /// An entry whose id or string is already taken, the invalid ones included, is skipped with a
    /// warning.
    /// </summary>
    void UpdateCache()
    {
        idToString.Clear();
        stringToId.Clear();
        allStrings.Clear();

        idToString.Add(invalidId, INVALID_STRING);
        stringToId.Add(INVALID_STRING, invalidId);
        for (int i = 0; i < databaseEntries.Count; i++)
        {
            StringCategoryEntry entry = databaseEntries[i];
            if (idToString.ContainsKey(entry.id) || stringToId.ContainsKey(entry.str))
            {
                Debug.LogWarning($"Duplicate Entry in {category}! Id: {entry.id} String: {entry.str}. Ignoring");
                continue;
            }
            idToString.Add(entry.id, entry.str);
            stringToId.Add(entry.str, entry.id);
            allStrings.Add(entry.str);
        }
    }
}
