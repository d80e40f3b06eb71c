/*
 * Checks the asset database and its stable ids. Each test first registers assets in StandInCatalog
 * and replays the manager's start-up with StartManager. It then initializes one Assets<T> table
 * per type under a table id and plays a game with PlayGame, and finally compares dumps, ids and
 * paths. A dump has one "id,name,path" line per asset, in id order. Every test ends with Cleanup
 * in a finally block, because the catalog, the load settings and the tables are static and would
 * otherwise leak into the next test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PriviTia.Serialization;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace PriviTia.Tests
{
    public class AssetsTestData : ScriptableObject
    {
    }

    public class AssetsTestIcon : ScriptableObject
    {
    }

    /// <summary>
    /// Its compId is the part after '+' in a component path, so a view with "Main" on the prefab at
    /// "Prefabs/P" is expected at "Prefabs/P+Main". Tests change compId after the view is added, to
    /// make or clear a duplicate path.
    /// </summary>
    public class AssetsTestView : MonoBehaviour, IAssetsComponent
    {
        public string compId = "Main";

        public string assetsCompId => compId;
    }

    /// <summary>
    /// Has no IAssetsComponent. On a prefab it is an extra component that must not appear in the
    /// view dump, and as the T of Assets&lt;T&gt; it is the type InitializeAsync is expected to
    /// reject.
    /// </summary>
    public class AssetsTestPlainView : MonoBehaviour
    {
    }

    /// <summary>The asset database and its stable ids, run as coroutines on a host catalog.</summary>
    public class AssetsTests
    {
        /// <summary>
        /// Catalog entries added with these labels are the ones expected to load: the first test
        /// adds an entry labelled "other" and expects it missing from the dump.
        /// </summary>
        static readonly string[] Labels = { "assetDB" };

        /// <summary>
        /// CreateInstance already sends Awake and OnEnable before the name is set; the name given
        /// here is the second column of every dump line.
        /// </summary>
        static T Asset<T>(string name) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// A registered, active GameObject, so the added view is activated at once. Its name is the
        /// dump's name column for both the GameObject and the view tables.
        /// </summary>
        static GameObject Prefab(string name, string compId)
        {
            var go = new GameObject(name);
            go.AddComponent<AssetsTestView>().compId = compId;
            return go;
        }

        /// <summary>
        /// SetParent runs while the child is still active and SetActive comes after it. With active
        /// false the child is inactive in the hierarchy, yet the component test still expects its
        /// view to be found.
        /// </summary>
        static GameObject Child(GameObject parent, string name, string compId, bool active)
        {
            var child = Prefab(name, compId);
            child.transform.SetParent(parent.transform);
            child.SetActive(active);
            return child;
        }

        // Few frames: a routine stuck on Initializing fails the test at once instead of hanging.
        static void Run(IEnumerator routine) => StandInHost.Run(routine, 50);

        /// <summary>
        /// Plays a fresh start of the game on the catalog registered so far: AssetsManager reads
        /// the catalog once per process and only CleanupGameState resets it (to Initialized), so
        /// its state is set back to None, as in a new process, before InitializeAsync runs.
        /// </summary>
        static void StartManager()
        {
            AssetsManager.UnloadAllAssets();
            typeof(AssetsManager).GetProperty(nameof(AssetsManager.initialization)).SetValue(null, AssetsInitialization.None);
            Run(AssetsManager.InitializeAsync());
        }

        /// <summary>
        /// afterPrepare runs between the two steps. The save tests pass Deserialize or
        /// ScheduleDeserialize here, so saved tables are read after PrepareForGameAsync and before
        /// FinalizePostDeserializationAsync.
        /// </summary>
        static void PlayGame(Action afterPrepare = null)
        {
            Run(AssetsManager.PrepareForGameAsync());
            afterPrepare?.Invoke();
            Run(AssetsManager.FinalizePostDeserializationAsync());
        }

        /// <summary>
        /// UnloadAllAssets goes first, while the catalog is still filled. The three
        /// AssetsLoadSettings collections are cleared because tests add filters and a type map to
        /// them, and a leftover exclude would empty the next test's tables.
        /// </summary>
        static void Cleanup()
        {
            AssetsManager.UnloadAllAssets();
            StandInCatalog.Clear();
            AssetsLoadSettings.includeDirectories.Clear();
            AssetsLoadSettings.excludeDirectories.Clear();
            AssetsLoadSettings.subassetToMainAssetTypeMap.Clear();
        }

        /// <summary>
        /// Copies only the first bytesWritten bytes, so two writers are compared on what they wrote
        /// and not on the rest of their buffers.
        /// </summary>
        static byte[] Bytes(MemoryWriter writer)
        {
            var bytes = new byte[writer.bytesWritten];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = writer.bytes[i];
            return bytes;
        }

        /// <summary>
        /// Gathers Error and Exception messages from Application.logMessageReceived while in scope.
        /// The using declaration unsubscribes at the end of the test, and Has matches any substring
        /// of any gathered message.
        /// </summary>
        sealed class Logs : IDisposable
        {
            public readonly List<string> errors = new List<string>();

            public Logs() => Application.logMessageReceived += OnLog;

            void OnLog(string condition, string stackTrace, LogType type)
            {
                if (type == LogType.Error || type == LogType.Exception)
                    errors.Add(condition);
            }

            public bool Has(string part) => errors.Exists(e => e.Contains(part));

            public void Dispose() => Application.logMessageReceived -= OnLog;
        }

        /// <summary>
        /// B is added before A, yet the dump expects A with id 1 and B with id 2, so ids follow the
        /// sorted paths ("Data/A" &lt; "Data/B"), not the order of adding. The "other"-labelled
        /// entry gets no line.
        /// </summary>
        [Fact]
        public void CatalogAssetsGetIdsInPathOrderAndMapBothWays()
        {
            using var logs = new Logs();
            try
            {
                var b = Asset<AssetsTestData>("B");
                var a = Asset<AssetsTestData>("A");
                StandInCatalog.Add("Data/B", "guid-b", b, Labels);
                StandInCatalog.Add("Data/A", "guid-a", a, Labels);
                StandInCatalog.Add("Data/Unlabelled", "guid-u", Asset<AssetsTestData>("U"), new[] { "other" });

                StartManager();
                Run(Assets<AssetsTestData>.InitializeAsync("Data"));
                PlayGame();

                Assert.Equal(AssetsInitialization.GameReady, Assets<AssetsTestData>.initialization);
                Assert.Equal("1,A,Data/A\n2,B,Data/B\n", AssetsUtil.GetAssetDump<AssetsTestData>());
                // Handles map both ways: object to handle (id 2), handle back to the same object,
                // handle or object to its path, and path back to an equal handle.
                AssetHandle<AssetsTestData> hb = Assets<AssetsTestData>.Get(b);
                Assert.Equal(2, hb.id);
                Assert.Same(b, Assets<AssetsTestData>.Get(hb));
                Assert.Equal("Data/B", Assets<AssetsTestData>.GetPath(hb).ToString());
                Assert.Equal("Data/A", Assets<AssetsTestData>.GetPath(a).ToString());
                Assert.Equal(hb, Assets<AssetsTestData>.Get("Data/B"));
                Assert.Equal(new[] { a, b }, Assets<AssetsTestData>.GetAssetList());
                Assert.Empty(logs.errors);
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// The GameObject table is initialized before the component table; the error test shows
        /// that the other order fails with "is not initialized".
        /// </summary>
        [Fact]
        public void ComponentsAreReadFromPrefabsIncludingInactiveChildren()
        {
            try
            {
                var p = Prefab("P", "Main");
                p.AddComponent<AssetsTestPlainView>();
                var child = Child(p, "PChild", "Child", false);
                var q = Prefab("Q", "Main");
                StandInCatalog.Add("Prefabs/P", "guid-p", p, Labels);
                StandInCatalog.Add("Prefabs/Q", "guid-q", q, Labels);

                StartManager();
                Run(Assets<GameObject>.InitializeAsync("GameObjects"));
                Run(Assets<AssetsTestView>.InitializeAsync("Views"));
                PlayGame();

                Assert.Equal("1,P,Prefabs/P\n2,Q,Prefabs/Q\n", AssetsUtil.GetAssetDump<GameObject>());
                // PChild is inactive yet listed. "Prefabs/P+Child" sorts before "Prefabs/P+Main",
                // so it gets id 1, P's view 2 and Q's view 3. The plain view on P adds no line.
                Assert.Equal("1,PChild,Prefabs/P+Child\n2,P,Prefabs/P+Main\n3,Q,Prefabs/Q+Main\n", AssetsUtil.GetAssetDump<AssetsTestView>());
                // A GameObject answers for its own component of T, or for itself when T is GameObject.
                Assert.Equal(2, Assets<AssetsTestView>.Get(p).id);
                Assert.Equal(2, Assets<GameObject>.Get(q).id);
                Assert.Equal(1, Assets<AssetsTestView>.Get(child.GetComponent<AssetsTestView>()).id);

                // Handle 3 is Q's view, whose component path is "Prefabs/Q+Main".
                FixedString128 qPath = Assets<AssetsTestView>.GetPath(new AssetHandle<AssetsTestView>(3));
                // The asset path is the part before the first '+': "a+b+c" gives "a". A path with
                // no '+' gives "", and so does one that starts with '+'.
                Assert.Equal("Prefabs/Q", AssetsUtil.GetAssetPathFromComponentPath(qPath));
                Assert.Equal("a", AssetsUtil.GetAssetPathFromComponentPath("a+b+c"));
                Assert.Equal("", AssetsUtil.GetAssetPathFromComponentPath("Prefabs/Q"));
                Assert.Equal("", AssetsUtil.GetAssetPathFromComponentPath("+Main"));
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// A sub-asset's path is its main asset's path with its name in brackets. Sub-assets go to
        /// the table of their own type. AssetsTestIcon is mapped to AssetsTestData as its main
        /// type, so ~Gem lands in the Icons table while ~Icon stays in the Data table.
        /// </summary>
        [Fact]
        public void SubAssetsTypeMapAndIncludeOverExcludeFilters()
        {
            try
            {
                StandInCatalog.Add("Data/Sword", "guid-s", Asset<AssetsTestData>("Sword"), Labels,
                    Asset<AssetsTestData>("~Icon"), Asset<AssetsTestIcon>("~Gem"));
                StandInCatalog.Add("Skip/X", "guid-x", Asset<AssetsTestData>("X"), Labels, Asset<AssetsTestIcon>("~XGem"));
                StandInCatalog.Add("Skip/Keep/Y", "guid-y", Asset<AssetsTestData>("Y"), Labels);
                // "Skip" excludes X together with its ~XGem, while the deeper include "Skip/Keep"
                // brings Y back.
                AssetsLoadSettings.excludeDirectories.Add("Skip");
                AssetsLoadSettings.includeDirectories.Add("Skip/Keep");
                // Icons are never main assets: they are found through their main asset's type.
                AssetsLoadSettings.subassetToMainAssetTypeMap[typeof(AssetsTestIcon)] = typeof(AssetsTestData);

                StartManager();
                Run(Assets<AssetsTestData>.InitializeAsync("Data"));
                Run(Assets<AssetsTestIcon>.InitializeAsync("Icons"));
                PlayGame();

                // Sorted paths give the ids: "Data/Sword" is 1, "Data/Sword[~Icon]" is 2 and
                // "Skip/Keep/Y" is 3.
                Assert.Equal("1,Sword,Data/Sword\n2,~Icon,Data/Sword[~Icon]\n3,Y,Skip/Keep/Y\n", AssetsUtil.GetAssetDump<AssetsTestData>());
                Assert.Equal("1,~Gem,Data/Sword[~Gem]\n", AssetsUtil.GetAssetDump<AssetsTestIcon>());
                Assert.Equal(2, Assets<AssetsTestData>.Get("Data/Sword[~Icon]").id);
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// After each failing call, initialization is expected to stay at None, so the same call
        /// can be retried. The 50-frame cap of Run turns a call stuck waiting into a failed test.
        /// </summary>
        [Fact]
        public void EachErrorExitLogsAndLetsACorrectedRetryInitialize()
        {
            using var logs = new Logs();
            try
            {
                // D and its active child both use compId "Dup", so both views would get the path
                // "Prefabs/D+Dup".
                var d = Prefab("D", "Dup");
                var child = Child(d, "DChild", "Dup", true);
                StandInCatalog.Add("Prefabs/D", "guid-d", d, Labels);
                StartManager();

                // A component type that is not an IAssetsComponent: logged on every call, none hangs.
                Run(Assets<AssetsTestPlainView>.InitializeAsync("Plain"));
                Assert.True(logs.Has("does not implement IAssetsComponent"));
                Assert.Equal(AssetsInitialization.None, Assets<AssetsTestPlainView>.initialization);
                logs.errors.Clear();
                Run(Assets<AssetsTestPlainView>.InitializeAsync("Plain"));
                Assert.True(logs.Has("does not implement IAssetsComponent"));

                // Components before Assets<GameObject>.
                Run(Assets<AssetsTestView>.InitializeAsync("Views"));
                Assert.True(logs.Has("is not initialized"));
                Assert.Equal(AssetsInitialization.None, Assets<AssetsTestView>.initialization);

                // Retried with GameObjects loaded: two components of the prefab share a path.
                Run(Assets<GameObject>.InitializeAsync("GameObjects"));
                Run(Assets<AssetsTestView>.InitializeAsync("Views"));
                Assert.True(logs.Has("Duplicate path (Prefabs/D+Dup)"));
                Assert.Equal(AssetsInitialization.None, Assets<AssetsTestView>.initialization);

                // Renaming the child's id to "Other" clears the duplicate, and the retry succeeds
                // with no errors. In the dump, "Prefabs/D+Dup" sorts before "Prefabs/D+Other",
                // giving ids 1 and 2.
                child.GetComponent<AssetsTestView>().compId = "Other";
                logs.errors.Clear();
                Run(Assets<AssetsTestView>.InitializeAsync("Views"));
                Assert.Empty(logs.errors);
                Assert.Equal(AssetsInitialization.Initialized, Assets<AssetsTestView>.initialization);
                PlayGame();
                Assert.Equal("1,D,Prefabs/D+Dup\n2,DChild,Prefabs/D+Other\n", AssetsUtil.GetAssetDump<AssetsTestView>());
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// The blank address "" sorts first, so Blank takes id 1 and Data/A id 2. "Assets/Tests" is
        /// added with null labels and is used only for the guid lookups at the end.
        /// </summary>
        [Fact]
        public void UnknownLookupsFailAndGuidsResolveToAddresses()
        {
            try
            {
                var blank = Asset<AssetsTestData>("Blank");
                StandInCatalog.Add("", "guid-blank", blank, Labels);
                StandInCatalog.Add("Data/A", "guid-a", Asset<AssetsTestData>("A"), Labels);
                StandInCatalog.Add("Assets/Tests", "guid-t", Asset<AssetsTestData>("T"), null);
                StartManager();
                Run(Assets<AssetsTestData>.InitializeAsync("Data"));
                PlayGame();

                var stranger = Asset<AssetsTestData>("Stranger");
                // Stranger was never in the catalog. A failed TryGet is expected to leave the
                // invalid handle, a null object or an empty path in its out value.
                Assert.False(Assets<AssetsTestData>.TryGet(stranger, out AssetHandle<AssetsTestData> h));
                Assert.Equal(AssetHandle<AssetsTestData>.invalid, h);
                Assert.False(Assets<AssetsTestData>.TryGet((AssetsTestData)null, out h));
                Assert.False(Assets<AssetsTestData>.TryGetPath(stranger, out FixedString128 path));
                Assert.True(path.IsEmpty);

                // Id 99 was never given out, so lookups by handle fail without throwing: null
                // object, empty path.
                Assert.False(Assets<AssetsTestData>.TryGet(new AssetHandle<AssetsTestData>(99), out AssetsTestData obj));
                Assert.Null(obj);
                Assert.Null(Assets<AssetsTestData>.Get(AssetHandle<AssetsTestData>.invalid));
                Assert.True(Assets<AssetsTestData>.GetPath(new AssetHandle<AssetsTestData>(99)).IsEmpty);

                // The blank address has id 1, yet an empty path never resolves.
                Assert.Same(blank, Assets<AssetsTestData>.Get(new AssetHandle<AssetsTestData>(1)));
                Assert.False(Assets<AssetsTestData>.TryGet(new FixedString128(""), out h));
                Assert.False(Assets<AssetsTestData>.TryGet("Data/Nope", out h));
                // A GameObject is looked up through its component of T, and an AssetsTestData is
                // not a component, so both this object and a null GameObject give no valid handle.
                Assert.False(Assets<AssetsTestData>.TryGet(new GameObject("Go"), out h));
                Assert.False(Assets<AssetsTestData>.Get((GameObject)null).isValid);

                // Guids resolve to catalog addresses. The null-labelled "Assets/Tests" entry is
                // expected as "Assets/Assets/Tests", and an unknown guid gives null. The component
                // path is the address, '+' and the component id.
                Assert.Equal("Data/A", AssetsUtil.GetAddressablePath("guid-a"));
                Assert.Equal("Assets/Assets/Tests", AssetsUtil.GetAddressablePath("guid-t"));
                Assert.Null(AssetsUtil.GetAddressablePath("guid-none"));
                Assert.Equal("Data/A+Main", AssetsUtil.GetComponentPathFromGUID("guid-a", "Main").ToString());
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void CleanupAllowsASecondGameAndUnloadAFreshLoad()
        {
            try
            {
                var a = Asset<AssetsTestData>("A");
                var b = Asset<AssetsTestData>("B");
                StandInCatalog.Add("Data/A", "guid-a", a, Labels);
                StandInCatalog.Add("Data/B", "guid-b", b, Labels);
                StartManager();
                // Counted after StartManager but before the table loads. Equal counts later mean
                // CleanupGameState and UnloadAllAssets both release what the table allocated.
                int allocations = AllocatorFactory.EntryCount();
                Run(Assets<AssetsTestData>.InitializeAsync("Data"));
                PlayGame();
                Assert.Equal(AssetsInitialization.GameReady, AssetsManager.initialization);

                // The game state resets but the loaded table stays: the state goes back to
                // Initialized with 2 assets, and objects no longer resolve to handles until the
                // next PlayGame.
                AssetsManager.CleanupGameState();
                Assert.Equal(AssetsInitialization.Initialized, AssetsManager.initialization);
                Assert.Equal(AssetsInitialization.Initialized, Assets<AssetsTestData>.initialization);
                Assert.False(Assets<AssetsTestData>.TryGet(a, out _));
                Assert.Equal(2, Assets<AssetsTestData>.GetAssetCount());
                Assert.Equal(allocations, AllocatorFactory.EntryCount());

                PlayGame();
                Assert.Equal(AssetsInitialization.GameReady, Assets<AssetsTestData>.initialization);
                Assert.Equal("1,A,Data/A\n2,B,Data/B\n", AssetsUtil.GetAssetDump<AssetsTestData>());

                // Only this type's table drops to None; the manager stays Initialized, so the
                // table can be reloaded with InitializeAsync and no StartManager.
                AssetsManager.UnloadAllAssets();
                Assert.Equal(AssetsInitialization.None, Assets<AssetsTestData>.initialization);
                Assert.Equal(AssetsInitialization.Initialized, AssetsManager.initialization);
                Assert.Equal(allocations, AllocatorFactory.EntryCount());

                // Reloaded from the catalog, so a setting changed after the unload applies.
                AssetsLoadSettings.excludeDirectories.Add("Data/B");
                Run(Assets<AssetsTestData>.InitializeAsync("Data"));
                PlayGame();
                Assert.Equal("1,A,Data/A\n", AssetsUtil.GetAssetDump<AssetsTestData>());
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void SavedTablesKeepIdsAndNewPathsContinueTheCounter()
        {
            // Persistent allocations outlive the frames pumped by Run; they are disposed in
            // finally, after Cleanup.
            var writer = new MemoryWriter(Allocator.Persistent);
            var reader = new MemoryReader(Allocator.Persistent);
            try
            {
                StandInCatalog.Add("Data/B", "guid-b", Asset<AssetsTestData>("B"), Labels);
                StandInCatalog.Add("Data/C", "guid-c", Asset<AssetsTestData>("C"), Labels);
                StartManager();
                Run(Assets<AssetsTestData>.InitializeAsync("Data"));
                PlayGame();
                Assert.Equal("1,B,Data/B\n2,C,Data/C\n", AssetsUtil.GetAssetDump<AssetsTestData>());
                // The saved tables hold B with id 1 and C with id 2.
                AssetsManager.Serialize(writer);
                Cleanup();

                // Next run: a new path that sorts first.
                StandInCatalog.Add("Data/A", "guid-a", Asset<AssetsTestData>("A"), Labels);
                StandInCatalog.Add("Data/B", "guid-b", Asset<AssetsTestData>("B"), Labels);
                StandInCatalog.Add("Data/C", "guid-c", Asset<AssetsTestData>("C"), Labels);
                StartManager();
                Run(Assets<AssetsTestData>.InitializeAsync("Data"));
                reader.SetBytes(writer.bytes);
                // Deserialize reads the saved table in place of the fresh one. B and C keep ids 1
                // and 2, and the new path A, although it sorts first, takes 3 from the saved
                // counter. isDone means the whole save was read.
                PlayGame(() => AssetsManager.Deserialize(reader));

                Assert.True(reader.isDone);
                Assert.Equal("1,B,Data/B\n2,C,Data/C\n3,A,Data/A\n", AssetsUtil.GetAssetDump<AssetsTestData>());
                Assert.Equal(3, Assets<AssetsTestData>.Get("Data/A").id);
            }
            finally
            {
                Cleanup();
                reader.Dispose();
                writer.Dispose();
            }
        }

        [Fact]
        public void ScheduledSaveAndLoadMatchDirectCallsAndOneIdSharesATable()
        {
            var direct = new MemoryWriter(Allocator.Persistent);
            var scheduled = new MemoryWriter(Allocator.Persistent);
            var reader = new MemoryReader(Allocator.Persistent);
            try
            {
                StandInCatalog.Add("Data/B", "guid-b", Asset<AssetsTestData>("B"), Labels);
                StandInCatalog.Add("Data/C", "guid-c", Asset<AssetsTestData>("C"), Labels);
                StartManager();
                Run(Assets<AssetsTestData>.InitializeAsync("Data"));
                Run(Assets<AssetsTestIcon>.InitializeAsync("Icons"));
                PlayGame();
                AssetsManager.Serialize(direct);
                // The default JobHandle gives the job no dependency, and Complete waits for it, so
                // the bytes can be compared right after.
                AssetsManager.ScheduleSerialize(scheduled, default).Complete();
                Assert.True(direct.bytesWritten > 0);
                Assert.Equal(Bytes(direct), Bytes(scheduled));
                Cleanup();

                // B is gone from the catalog this run. C keeps its saved id 2, A takes 3, and id 1
                // is not handed out again.
                StandInCatalog.Add("Data/A", "guid-a", Asset<AssetsTestData>("A"), Labels);
                StandInCatalog.Add("Data/C", "guid-c", Asset<AssetsTestData>("C"), Labels);
                StartManager();
                Run(Assets<AssetsTestData>.InitializeAsync("Data"));
                reader.SetBytes(scheduled.bytes);
                PlayGame(() => AssetsManager.ScheduleDeserialize(reader, default).Complete());
                Assert.Equal("2,C,Data/C\n3,A,Data/A\n", AssetsUtil.GetAssetDump<AssetsTestData>());
                Cleanup();

                // A second type with the same id finds the first one's table loaded and shares it:
                // AddNewTable's throw is not reached, and ids go on from the shared counter.
                StandInCatalog.Add("Data/A", "guid-a", Asset<AssetsTestData>("A"), Labels, Asset<AssetsTestIcon>("~Gem"));
                AssetsLoadSettings.subassetToMainAssetTypeMap[typeof(AssetsTestIcon)] = typeof(AssetsTestData);
                StartManager();
                Run(Assets<AssetsTestData>.InitializeAsync("Same"));
                Run(Assets<AssetsTestIcon>.InitializeAsync("Same"));
                PlayGame();
                // A takes id 1 in the table both types share, so the icon ~Gem gets 2.
                Assert.Equal("1,A,Data/A\n", AssetsUtil.GetAssetDump<AssetsTestData>());
                Assert.Equal("2,~Gem,Data/A[~Gem]\n", AssetsUtil.GetAssetDump<AssetsTestIcon>());
            }
            finally
            {
                Cleanup();
                reader.Dispose();
                scheduled.Dispose();
                direct.Dispose();
            }
        }
    }
}
