// Stand-in for Unity's Addressables content system (AddressableAssets, ResourceLocators,
// ResourceLocations, AsyncOperations; not rebuilt): the catalog is what the host registered through
// StandInCatalog (not Unity API), assets already sit in memory, and every operation completes at once.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        /// <summary>The address.</summary>
        string PrimaryKey { get; }

        string InternalId { get; }

        /// <summary>The main asset's type.</summary>
        Type ResourceType { get; }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        /// <summary>Locations for a key, of a type when type is not null; false and empty when none.</summary>
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>
    /// A finished operation (all of them finish at once). Completed handlers run as they are
    /// added; as a yield instruction it lets the coroutine go on in the same frame.
    /// </summary>
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly TObject _result;
        private readonly bool _done;

        internal AsyncOperationHandle(TObject result)
        {
            _result = result;
            _done = true;
        }

        public TObject Result => _result;

        /// <summary>False only for a default handle, which no operation backs.</summary>
        public bool IsDone => _done;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (!_done)
                {
                    throw new InvalidOperationException("This handle was not returned by an operation.");
                }
                value?.Invoke(this);
            }
            remove
            {
            }
        }

        object IEnumerator.Current => null;

        public bool MoveNext()
        {
            if (!_done)
            {
                throw new InvalidOperationException("This handle was not returned by an operation.");
            }
            return !IsDone;
        }

        void IEnumerator.Reset()
        {
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle)
        {
            return new AsyncOperationHandle(handle._done);
        }
    }

    /// <summary>An operation of any result type; a default handle is not valid.</summary>
    public struct AsyncOperationHandle
    {
        private readonly bool _valid;

        internal AsyncOperationHandle(bool valid)
        {
            _valid = valid;
        }

        public bool IsValid()
        {
            return _valid;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static IEnumerable<IResourceLocator> ResourceLocators => new IResourceLocator[] { StandInCatalog.locator };

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            return new AsyncOperationHandle<IResourceLocator>(StandInCatalog.locator);
        }

        /// <summary>
        /// One result per location, in order: the main asset for TObject = T (default when it is
        /// not a T), or for TObject = IList&lt;T&gt; a List&lt;T&gt; of the location's main and
        /// sub-assets that are T. callback, when given, gets each result.
        /// </summary>
        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IList<IResourceLocation> locations, Action<TObject> callback)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            Type listElement = null;
            if (typeof(TObject).IsGenericType && typeof(TObject).GetGenericTypeDefinition() == typeof(IList<>))
            {
                listElement = typeof(TObject).GetGenericArguments()[0];
            }

            var results = new List<TObject>(locations.Count);
            foreach (IResourceLocation location in locations)
            {
                StandInCatalog.Entry entry = StandInCatalog.Find(location);
                TObject result;
                if (listElement != null)
                {
                    var assets = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(listElement));
                    foreach (Object asset in entry.assets)
                    {
                        if (listElement.IsInstanceOfType(asset))
                        {
                            assets.Add(asset);
                        }
                    }
                    result = (TObject)assets;
                }
                else
                {
                    result = entry.assets[0] is TObject main ? main : default;
                }
                callback?.Invoke(result);
                results.Add(result);
            }
            return new AsyncOperationHandle<IList<TObject>>(results);
        }

        /// <summary>The host's assets stay in memory, so there is nothing to unload.</summary>
        public static void Release(AsyncOperationHandle handle)
        {
            if (!handle.IsValid())
            {
                throw new InvalidOperationException("Attempting to release an invalid operation handle.");
            }
        }
    }

    public class AssetReference
    {
        public AssetReference(string guid)
        {
        }

        public virtual bool ValidateAsset(Object obj)
        {
            return true;
        }

        public virtual bool ValidateAsset(string path)
        {
            return true;
        }
    }

    /// <summary>
    /// NOT Unity API: the content catalog of the stand-in, filled by the host (example, tests) in
    /// place of a built Addressables catalog. Each entry is a location with an address
    /// (PrimaryKey), InternalId "Assets/" + address, a GUID, labels, a main asset and sub-assets.
    /// </summary>
    public static class StandInCatalog
    {
        private static readonly List<Entry> _entries = new List<Entry>();

        internal static readonly IResourceLocator locator = new Locator();

        public static IResourceLocation Add(string address, string guid, Object mainAsset, string[] labels, params Object[] subAssets)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }
            if (mainAsset == null)
            {
                throw new ArgumentNullException(nameof(mainAsset));
            }

            var assets = new List<Object> { mainAsset };
            foreach (Object subAsset in subAssets ?? Array.Empty<Object>())
            {
                if (subAsset == null)
                {
                    throw new ArgumentException("A sub-asset is null.", nameof(subAssets));
                }
                assets.Add(subAsset);
            }
            var entry = new Entry(address, guid, labels ?? Array.Empty<string>(), assets.ToArray());
            lock (_entries)
            {
                _entries.Add(entry);
            }
            return entry;
        }

        public static void Clear()
        {
            lock (_entries)
            {
                _entries.Clear();
            }
        }

        /// <summary>The entry behind a location: itself, or the entry with the same address and id.</summary>
        internal static Entry Find(IResourceLocation location)
        {
            if (location is Entry entry)
            {
                return entry;
            }
            lock (_entries)
            {
                foreach (Entry candidate in _entries)
                {
                    if (candidate.PrimaryKey == location?.PrimaryKey && candidate.InternalId == location?.InternalId)
                    {
                        return candidate;
                    }
                }
            }
            throw new ArgumentException("The catalog has no location " + location?.PrimaryKey + ".");
        }

        internal sealed class Entry : IResourceLocation
        {
            internal readonly string guid;
            internal readonly string[] labels;
            internal readonly Object[] assets;

            internal Entry(string address, string guid, string[] labels, Object[] assets)
            {
                PrimaryKey = address;
                InternalId = "Assets/" + address;
                ResourceType = assets[0].GetType();
                this.guid = guid;
                this.labels = labels;
                this.assets = assets;
            }

            public string PrimaryKey { get; }

            public string InternalId { get; }

            public Type ResourceType { get; }

            public override string ToString()
            {
                return PrimaryKey;
            }
        }

        /// <summary>Finds locations whose labels hold the key, or whose address or GUID is the key.</summary>
        private sealed class Locator : IResourceLocator
        {
            public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
            {
                locations = new List<IResourceLocation>();
                if (!(key is string k))
                {
                    return false;
                }
                lock (_entries)
                {
                    foreach (Entry entry in _entries)
                    {
                        bool matches = entry.PrimaryKey == k || entry.guid == k || Array.IndexOf(entry.labels, k) >= 0;
                        if (matches && (type == null || type.IsAssignableFrom(entry.ResourceType)))
                        {
                            locations.Add(entry);
                        }
                    }
                }
                return locations.Count > 0;
            }
        }
    }
}
