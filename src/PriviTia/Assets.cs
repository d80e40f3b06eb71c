using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Unity.Collections;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;
using Debug = UnityEngine.Debug;

namespace PriviTia
{
    public static partial class Assets<T> where T : UnityEngine.Object
    {
        /// <summary>
        /// Entries are equal when their assets are equal, so the duplicate checks during loading
        /// ignore the path and keep the first path seen for an asset.
        /// </summary>
        struct AssetEntry : IEquatable<AssetEntry>
        {
            public T asset;
            public FixedString128 path;

            public bool Equals(AssetEntry other)
            {
                return EqualityComparer<T>.Default.Equals(asset, other.asset);
            }

            public override bool Equals(object obj)
            {
                return obj is AssetEntry && Equals((AssetEntry)obj);
            }

            public override int GetHashCode()
            {
                return EqualityComparer<T>.Default.GetHashCode(asset);
            }
        }

        static List<T> _cachedComps = new List<T>();


        /// <summary>
        /// Id to entry, asset to id and path hash to id are filled together in
        /// FinishInitializationAsync and must stay in step; CleanupGameState clears all three.
        /// </summary>
        static Dictionary<int, AssetEntry> _toAssets = new Dictionary<int, AssetEntry>();
        static Dictionary<T, int> _toIds = new Dictionary<T, int>();
        /// <summary>
        /// Native map with persistent allocation: created per game in FinishInitializationAsync and
        /// disposed in CleanupGameState, so it is only valid between those two calls.
        /// </summary>
        static NativeHashMap<HashedAssetPath, int> _pathToId = default;

        static string _id;

        static List<AssetEntry> _assets;

        /// <summary>
        /// The load behind _assets, released by ForceUnloadAssets; not valid for component types,
        /// which load nothing.
        /// </summary>
        static UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle _loadHandle;

        public static AssetsInitialization initialization { get; private set; }

        /// <summary>
        /// Runs once per closed type, on first use of Assets&lt;T&gt;, so AssetsInfo.assetTypes
        /// lists every type whose static members were touched, initialized or not.
        /// </summary>
        static Assets()
        {
            AssetsInfo.assetTypes.Add(typeof(T));
        }

        /// <summary>
        /// Coroutine that fills _assets for T. Reentrant: a second caller while Initializing waits
        /// for the first to finish instead of loading twice. AssetsManager must be Initialized
        /// first, and component types need Assets&lt;GameObject&gt; Initialized, since they are
        /// read out of its prefabs.
        /// </summary>
        public static IEnumerator InitializeAsync(string id, string addressableLabel = AssetsManager.ADDRESSABLE_LABEL)
        {
            var profile = new ProfilerMarker($"Assets<{typeof(T).Name}>");
            var locationsMarker = new ProfilerMarker("Assets<> Get Resource Locations");
            var loadAssetsMarker = new ProfilerMarker("Assets<> LoadAssetsAsync");
            var componentsMarker = new ProfilerMarker("Assets<> Component stuff");
            var assetsListMarker = new ProfilerMarker("Assets<> List processing");


            // Any state from Initialized upward counts as done, including PreparingForGame and
            // GameReady.
            if (initialization >= AssetsInitialization.Initialized)
            {
                yield break;
            }

            if (initialization == AssetsInitialization.Initializing)
            {
                while (initialization == AssetsInitialization.Initializing)
                    yield return null;
                yield break;
            }

            if (AssetsManager.initialization < AssetsInitialization.Initialized)
            {
                Debug.LogError($"{TypeUtil.GetFriendlyTypeName(typeof(AssetsManager))} is not initialized!");
                yield break;
            }

            // Set before the first yield so concurrent callers see Initializing and take the wait
            // branch above.
            initialization = AssetsInitialization.Initializing;
            _id = id;
            profile.Auto();

            if (_assets == null)
            {
                _assets = new List<AssetEntry>();
            }
            else
            {
                _assets.Clear();
            }

            // Component types are not loaded from bundles; they are collected from already loaded
            // GameObject prefabs, including inactive children.
            if (typeof(Component).IsAssignableFrom(typeof(T)))
            {
                if (!typeof(IAssetsComponent).IsAssignableFrom(typeof(T)))
                {
                    Debug.LogError($"{TypeUtil.GetFriendlyTypeName<T>()} does not implement {nameof(IAssetsComponent)}! Necessary for assets!");
                    initialization = AssetsInitialization.None;
                    yield break;
                }

                if (Assets<GameObject>.initialization < AssetsInitialization.Initialized)
                {
                    Debug.LogError($"{TypeUtil.GetFriendlyTypeName(typeof(Assets<GameObject>))} is not initialized!");
                    initialization = AssetsInitialization.None;
                    yield break;
                }

                //Fill from the GameObject assets
                NativeHashSet<FixedString128> compPaths = new NativeHashSet<FixedString128>(128, Allocator.Temp);
                foreach (var goAsset in Assets<GameObject>._assets)
                {
                    // Returns the shared _cachedComps list, overwritten on the next call, so it
                    // must be used before the next prefab is read.
                    var comsOfTypeT = GetComponentsInPrefab(goAsset.asset);
                    for (int i = 0; i < comsOfTypeT.Count; i++)
                    {
                        var entry = new AssetEntry()
                        {
                            asset = comsOfTypeT[i], path = AssetsUtil.GetComponentPathFromAssetPath(goAsset.path, ((IAssetsComponent)comsOfTypeT[i]).assetsCompId)
                        };

                        if (compPaths.Contains(entry.path))
                        {
                            var other = _assets.Find(o => o.path == entry.path);
                            Debug.LogError($"Duplicate path ({entry.path}) for component {comsOfTypeT[i]}. Asset {other.asset} is already mapped to the path.", comsOfTypeT[i]);
                            compPaths.Dispose();
                            initialization = AssetsInitialization.None;
                            yield break;
                        }

                        compPaths.Add(entry.path);
                        _assets.Add(entry);
                    }
                }

                compPaths.Dispose();
            }
            else
            {
                List<IResourceLocation> locations = new List<IResourceLocation>();
                Type t = typeof(T);
                // Sub-asset types are located through their main asset type, since locations are
                // grouped by the resource type of the main asset.
                if (AssetsLoadSettings.subassetToMainAssetTypeMap.TryGetValue(t, out var mainAssetType))
                {
                    t = mainAssetType;
                }
                
                foreach (KeyValuePair<Type, List<IResourceLocation>> resourceLocationPair in AssetsManager.resourceLocationsByType)
                {
                    // Assignability match, so a location group of a derived type is also loaded
                    // when asking for a base type.
                    if (t.IsAssignableFrom(resourceLocationPair.Key))
                    {
                        locations.AddRange(resourceLocationPair.Value);
                    }
                }

                if (locations != null)
                {
                    // For other types each location is loaded as a list of sub-assets; GameObjects
                    // are loaded as single assets, one per location.
                    if (typeof(T) != typeof(GameObject))
                    {
                        var handle = Addressables.LoadAssetsAsync<IList<T>>(locations, null);
                        _loadHandle = handle;
                        yield return handle;

                        if (handle.Result != null)
                        {
                            for (int j = 0; j < handle.Result.Count; j++)
                            {
                                IList<T> subAssets = handle.Result[j];
                                // Results are taken to come back in the same order as locations,
                                // so index j pairs each result with its address.
                                string path = locations[j].PrimaryKey;
                                for (int k = 0; k < subAssets.Count; k++)
                                {
                                    var asset = subAssets[k];
                                    string assetPath = path;
                                    // Filtering uses the location address, before any sub-asset
                                    // suffix is added.
                                    if (!ShouldIgnore(asset, path))
                                    {
                                        // Sub-assets named with a leading "~" get their name
                                        // appended, e.g. "Items/Sword" and "~Icon" give
                                        // "Items/Sword[~Icon]", so they get a path of their own.
                                        if (asset.name.StartsWith("~"))
                                        {
                                            assetPath = assetPath + "[" + asset.name + "]";
                                        }

                                        AssetEntry entry = default;
                                        entry.asset = asset;
                                        entry.path = assetPath;
                                        if (!_assets.Contains(entry))
                                        {
                                            _assets.Add(entry);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        var handle = Addressables.LoadAssetsAsync<T>(locations, null);
                        _loadHandle = handle;
                        yield return handle;

                        if (handle.Result != null)
                        {
                            for (int j = 0; j < handle.Result.Count; j++)
                            {
                                string path = locations[j].PrimaryKey;
                                var asset = handle.Result[j];
                                if (!ShouldIgnore(asset, path))
                                {
                                    AssetEntry entry = default;
                                    entry.asset = asset;
                                    entry.path = path;
                                    if (!_assets.Contains(entry))
                                    {
                                        _assets.Add(entry);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Sorting by path makes id assignment in FinishInitializationAsync follow path order
            // rather than load order.
            _assets.Sort((x, y) => x.path.CompareTo(y.path));

            // Registered only on success, so cleanup and unload never run for a type that failed
            // to initialize.
            AssetsManager.assetsFinishers.Add(FinishInitializationAsync);
            AssetsManager.assetsCleanups.Add(CleanupGameState);
            AssetsManager.assetsUnloads.Add(ForceUnloadAssets);
            initialization = AssetsInitialization.Initialized;
        }

        /// <summary>
        /// Include directories win over exclude directories: an address starting with any include
        /// prefix is kept even when an exclude prefix also matches. Addresses matching neither list
        /// are kept.
        /// </summary>
        static bool ShouldIgnore(T asset, FixedString128 address)
        {
            for (var i = 0; i < AssetsLoadSettings.includeDirectories.Count; i++)
            {
                var includeDir = new FixedString128(AssetsLoadSettings.includeDirectories[i]);
                if (address.IndexOf(includeDir) == 0)
                {
                    return false;
                }
            }

            for (var i = 0; i < AssetsLoadSettings.excludeDirectories.Count; i++)
            {
                var excludeDir = new FixedString128(AssetsLoadSettings.excludeDirectories[i]);
                if (address.IndexOf(excludeDir) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Assigns ids from _assets. With a table already loaded for _id, known paths keep their
        /// saved ids and only new paths get fresh ones from nextGlobalId, so saved handles stay
        /// valid across runs.
        /// </summary>
        static IEnumerator FinishInitializationAsync()
        {
            // For our purposes, having larger capacity than # of assets is enough.
            _pathToId = new NativeHashMap<HashedAssetPath, int>(128, Allocator.Persistent);

            initialization = AssetsInitialization.PreparingForGame;

            // Paths that fill FixedString128 completely are skipped and get no id, since they may
            // have been cut short on conversion.
            int maxPathLength = FixedString128.UTF8MaxLengthInBytes;

            if (AssetsManager.TryGetLoadedTable(_id, out AssetTable existingTable))
            {
                ushort nextGlobalId = existingTable.nextGlobalId.GetValue();

                foreach (var entry in _assets)
                {
                    if (!existingTable.TryGetAssetId(entry.path, out ushort id))
                    {
                        // Only checked for paths new to the table; paths already in the table keep
                        // their id.
                        if (entry.path.Length >= maxPathLength)
                        {
                            Debug.LogError($"Length of asset path {entry.path} is too long! Please rename the file and/or its folders to be shorter than {maxPathLength} characters.");
                            continue;
                        }
                        
                        // ushort ids: past 65535 the counter wraps to 0 and would reuse ids.
                        id = nextGlobalId++;
                        existingTable.table[new HashedAssetPath(entry.path)] = id;
                    }

                    _toAssets[id] = entry;
                    _toIds[entry.asset] = id;

                    _pathToId[new HashedAssetPath(entry.path)] = id;
                }

                existingTable.nextGlobalId.SetValue(nextGlobalId);
            }
            else
            {
                // Ids start at 1; by that start, 0 is never handed out to an asset.
                ushort nextGlobalId = STARTING_ID;
                var table = new AssetTable(Allocator.Persistent);

                foreach (var entry in _assets)
                {
                    if (entry.path.Length >= maxPathLength)
                    {
                        Debug.LogError($"Length of asset path {entry.path} is too long! Please rename the file and/or its folders to be shorter than {maxPathLength} characters.");
                        continue;
                    }

                    _toAssets[nextGlobalId] = entry;
                    _toIds[entry.asset] = nextGlobalId;

                    _pathToId[new HashedAssetPath(entry.path)] = nextGlobalId;

                    table.table[new HashedAssetPath(entry.path)] = nextGlobalId;

                    nextGlobalId++;
                }
                
                table.nextGlobalId.SetValue(nextGlobalId);

                AssetsManager.AddNewTable(_id, table);
            }

            yield return null;

            initialization = AssetsInitialization.GameReady;
        }

        const ushort STARTING_ID = 1;

        #region Queries
        /// <summary>
        /// Builds a fresh array on each call, with handles looked up per asset; ordering comes from
        /// AssetItem&lt;T&gt;'s comparison.
        /// </summary>
        public static AssetItem<T>[] GetAssets()
        {
            AssetItem<T>[] ts = new AssetItem<T>[_assets.Count];
            int i = 0;
            foreach (AssetEntry e in _assets)
            {
                AssetItem<T> assetItem = default;
                assetItem.asset = e.asset;
                assetItem.handle = Get(e.asset);
                assetItem.path = e.path;
                ts[i++] = assetItem;
            }

            Array.Sort(ts);
            return ts;
        }
        public static int GetAssetCount()
        {
            return _assets.Count;
        }
        public static List<T> GetAssetList()
        {
            AssetItem<T>[] assets = GetAssets();
            List<T> list = new List<T>();
            for (int i = 0; i < assets.Length; i++)
            {
                list.Add(assets[i].asset);
            }

            return list;
        }

        /// <summary>
        /// Tries to get an asset handle for the given asset. This acts as a bidirectional lookup. If the asset doesn't have an associated handle in the database, you
        /// will get an invalid handle.
        /// </summary>
        public static AssetHandle<T> Get(T obj)
        {
            TryGet(obj, out AssetHandle<T> result);
            return result;
        }

        /// <summary>
        /// Tries to get an asset handle for the asset of the given GameObject. This acts as a bidirectional lookup. If the asset doesn't have an associated handle in the database, you
        /// will get an invalid handle.
        /// </summary>
        public static AssetHandle<T> Get(GameObject obj)
        {
            TryGet(obj, out AssetHandle<T> result);
            return result;
        }

        /// <summary>
        /// Tries to get an asset handle for the GameObject with the given path. This acts as a bidirectional lookup. If the asset doesn't have an associated handle in the database, you
        /// will get an invalid handle.
        /// </summary>
        public static AssetHandle<T> Get(FixedString128 path)
        {
            TryGet(path, out AssetHandle<T> result);
            return result;
        }

        /// <summary>
        /// Converts a handle to the corresponding asset. This acts as a bidirectional lookup. If the handle is invalid, or is not a handle registered in the database, you will get null.
        /// </summary>
        public static T Get(AssetHandle<T> handle)
        {
            TryGet(handle, out T result);
            return result;
        }

        /// <summary>
        /// Converts a handle to the corresponding path of the asset. This acts as a bidirectional lookup. If the handle is invalid, or is not a handle registered in the database, you will get null.
        /// </summary>
        public static FixedString128 GetPath(AssetHandle<T> handle)
        {
            TryGetPath(handle, out FixedString128 result);
            return result;
        }

        /// <summary>
        /// Gets the path for an asset. This acts as a bidirectional lookup. Returns null if the asset has no associated handle (and therefore path) that is registered in the database.
        /// </summary>
        public static FixedString128 GetPath(T obj)
        {
            TryGetPath(obj, out FixedString128 result);
            return result;
        }


        /// <summary>
        /// Tries to get the asset corresponding to the given handle. This acts as a bidirectional lookup. If the handle is not registered in the database, or invalid, this will fail.
        /// </summary>
        public static bool TryGet(AssetHandle<T> handle, out T obj)
        {
            // The ushort id is widened to int to match the _toAssets key.
            return TryGet((int)handle.id, out obj);
        }

        /// <summary>
        /// Tries to get the asset corresponding to the given integer handle id. This acts as a bidirectional lookup. If the handle id is not registered in the database, or invalid, this will fail.
        /// </summary>
        public static bool TryGet(int id, out T obj)
        {
            if (_toAssets.TryGetValue(id, out AssetEntry entry))
            {
                obj = entry.asset;
                return true;
            }

            obj = default;
            return false;
        }

        /// <summary>
        /// Tries to get the asset handle corresponding to the given asset. This acts as a bidirectional lookup. If the asset has no registered handle, or is null, this will fail.
        /// </summary>
        public static bool TryGet(T obj, out AssetHandle<T> handle)
        {
            if (obj != null && _toIds.TryGetValue(obj, out int id))
            {
                handle = new AssetHandle<T>(id);
                return true;
            }

            handle = AssetHandle<T>.invalid;
            return false;
        }

        /// <summary>
        /// Tries to get the asset handle for the asset of the given GameObject: the GameObject itself when T is GameObject, else its component of type T.
        /// </summary>
        public static bool TryGet(GameObject obj, out AssetHandle<T> handle)
        {
            T asset = obj as T ?? (obj != null ? obj.GetComponent<T>() : null);
            return TryGet(asset, out handle);
        }
        
        /// <summary>
        /// Tries to get the asset handle for the asset with the given path. This acts as a bidirectional lookup. If the asset has no registered handle, or path is null, this will fail.
        /// </summary>
        public static bool TryGet(FixedString128 path, out AssetHandle<T> handle)
        {
            // An empty path never resolves, even if one were registered.
            if (!path.IsEmpty && _pathToId.TryGetValue(new HashedAssetPath(path), out int id))
            {
                handle = new AssetHandle<T>(id);
                return true;
            }

            handle = AssetHandle<T>.invalid;
            return false;
        }

        /// <summary>
        /// Converts a handle to the corresponding path of the asset. This acts as a bidirectional lookup. If the handle is invalid, or is not a handle registered in the database, this will fail.
        /// </summary>
        public static bool TryGetPath(AssetHandle<T> handle, out FixedString128 path)
        {
            if (_toAssets.TryGetValue(handle.id, out AssetEntry entry))
            {
                path = entry.path;
                return true;
            }

            // FixedString128 from null converts to an empty string; callers get an empty path on
            // failure.
            path = null;
            return false;
        }

        /// <summary>
        /// Tries to get the path for an asset. This acts as a bidirectional lookup. Returns null if the asset has no associated handle (and therefore path) that is registered in the database.
        /// </summary>
        public static bool TryGetPath(T obj, out FixedString128 path)
        {
            if (TryGet(obj, out AssetHandle<T> handle))
            {
                return TryGetPath(handle, out path);
            }

            path = null;
            return false;
        }

        /// <summary>
        /// Fills the shared _cachedComps list, so the result is only valid until the next call and
        /// is not thread safe.
        /// </summary>
        static List<T> GetComponentsInPrefab(GameObject prefab)
        {
            prefab.GetComponentsInChildren<T>(true, _cachedComps);
            return _cachedComps;
        }
        #endregion

        #region Verifications
        [Conditional("ENABLE_GG_SAFETY_CHKS")]
        static void VerifyIsComponent()
        {
            if (!typeof(Component).IsAssignableFrom(typeof(T)))
            {
                throw new InvalidOperationException($"{TypeUtil.GetFriendlyTypeName(typeof(Assets<T>))} not a component database!");
            }
        }
        [Conditional("ENABLE_GG_SAFETY_CHKS")]
        static void VerifyIsPlaying()
        {
            if (!Application.isPlaying)
            {
                throw new InvalidOperationException("Cannot use Assets in Edit Mode!");
            }
        }
        
        [Conditional("ENABLE_GG_SAFETY_CHKS")]
        static void VerifyGameReady()
        {
            if (initialization == AssetsInitialization.None)
            {
                throw new InvalidOperationException($"{TypeUtil.GetFriendlyTypeName(typeof(Assets<T>))} has not even started initializing, you might need to add it to WorldUtil.LoadAssetsAsync");
            }

            if (initialization != AssetsInitialization.GameReady)
            {
                throw new InvalidOperationException($"{TypeUtil.GetFriendlyTypeName(typeof(Assets<T>))} not game ready!");
            }
        }
        #endregion

        /// <summary>
        /// Drops per-game id tables but keeps the loaded _assets, so the next game only needs
        /// FinishInitializationAsync again.
        /// </summary>
        public static void CleanupGameState()
        {
            if (initialization > AssetsInitialization.Initialized)
            {
                _toAssets.Clear();
                _toIds.Clear();
                
                // Must be paired with the creation in FinishInitializationAsync; the state check
                // above keeps it from being disposed twice.
                _pathToId.Dispose();

                initialization = AssetsInitialization.Initialized;
            }
        }

        /// <summary>
        /// Also deregisters from AssetsManager; UnloadAllAssets iterates over a copy because this
        /// call edits that list.
        /// </summary>
        public static void ForceUnloadAssets()
        {
            CleanupGameState();

            if (initialization > AssetsInitialization.None)
            {
                _id = null;
                // Dropped entirely so the loaded assets are no longer referenced from here; a
                // later InitializeAsync reloads from scratch.
                _assets = null;
                if (_loadHandle.IsValid())
                {
                    Addressables.Release(_loadHandle);
                }
                _loadHandle = default;
                AssetsManager.assetsFinishers.Remove(FinishInitializationAsync);
                AssetsManager.assetsCleanups.Remove(CleanupGameState);
                AssetsManager.assetsUnloads.Remove(ForceUnloadAssets);
                initialization = AssetsInitialization.None;
            }
        }
    }
}
