/*
 * Coordinates Addressables startup and the per-id asset tables that the Assets<T> databases share.
 * InitializeAsync starts Addressables and groups every location carrying the label by resource
 * type. Assets<T>.InitializeAsync requires this manager to be initialized, then registers its
 * finisher, cleanup and unload callbacks here. PrepareForGameAsync creates the table map.
 * FinalizePostDeserializationAsync then runs the finishers, which reuse the table for their id or
 * add a new one. CleanupGameState disposes the tables and runs the cleanups, and UnloadAllAssets
 * also runs every unload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PriviTia.Serialization;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace PriviTia
{
	public static class AssetsManager
	{
		/// <summary>
		/// Stays null until OnInitializationCompleted runs; keys are exact resource types, which
		/// Assets&lt;T&gt; matches by assignability.
		/// </summary>
		public static Dictionary<Type, List<IResourceLocation>> resourceLocationsByType = null;


		public static AssetsInitialization initialization { get; private set; }

		/// <summary>
		/// Holds one AssetTable per Assets&lt;T&gt; id; created in PrepareForGameAsync and disposed
		/// in CleanupGameState.
		/// </summary>
		static AssetTables _tables;

		/// <summary>
		/// Filled by each Assets&lt;T&gt;.InitializeAsync and run in registration order by
		/// FinalizePostDeserializationAsync.
		/// </summary>
		internal static List<Func<IEnumerator>> assetsFinishers = new List<Func<IEnumerator>>();
		internal static List<Action> assetsUnloads = new List<Action>();

		public static List<Action> assetsCleanups = new List<Action>();

		internal const string ADDRESSABLE_LABEL = "assetDB";

		public static IEnumerator InitializeAsync()
		{
			if (initialization >= AssetsInitialization.Initialized)
			{
				yield break;
			}

			if (initialization == AssetsInitialization.Initializing)
			{
				// A second caller waits for the first to finish rather than starting Addressables
				// twice.
				while (initialization == AssetsInitialization.Initializing)
					yield return null;
				yield break;
			}

			initialization = AssetsInitialization.Initializing;
			var op = Addressables.InitializeAsync();
			// The handler builds resourceLocationsByType from the locator once the operation
			// completes.
			op.Completed += OnInitializationCompleted;
			yield return op;
			initialization = AssetsInitialization.Initialized;
		}

		static void OnInitializationCompleted(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<IResourceLocator> op)
		{
			op.Result.Locate(ADDRESSABLE_LABEL, null, out var resourceLocations);
			resourceLocationsByType = new Dictionary<Type, List<IResourceLocation>>();
			// Locate gives no list when no location carries the label.
			for (int i = 0; resourceLocations != null && i < resourceLocations.Count; i++)
			{
				IResourceLocation location = resourceLocations[i];
				Type resourceType = location.ResourceType;
				if (!resourceLocationsByType.TryGetValue(resourceType, out var groups))
				{
					groups = new List<IResourceLocation>();
					resourceLocationsByType[resourceType] = groups;
				}
				groups.Add(location);
			}
		}

		public static IEnumerator PrepareForGameAsync()
		{
			yield return InitializeAsync();
			// Filled by the finishers through AddNewTable, one entry per distinct Assets<T> id.
			_tables.tables = new NativeHashMap<FixedString64, AssetTable>(32, Allocator.Persistent);
			initialization = AssetsInitialization.PreparingForGame;
		}

		public static IEnumerator FinalizePostDeserializationAsync()
		{
			foreach (Func<IEnumerator> finisher in assetsFinishers)
			{
				// Each finisher completes before the next starts, so an Assets<T> that reuses an
				// earlier id continues that table's nextGlobalId.
				yield return finisher();
			}

			initialization = AssetsInitialization.GameReady;
		}

		public static void CleanupGameState()
		{
			// Disposed here because the per-type cleanups only clear their own lookups, not the
			// shared tables.
			if (_tables.isCreated)
			{
				_tables.Dispose();
			}

			foreach (Action cleanup in assetsCleanups)
			{
				cleanup?.Invoke();
			}
			
			if (initialization > AssetsInitialization.Initialized)
			{
				initialization = AssetsInitialization.Initialized;
			}
		}

		public static void UnloadAllAssets()
		{
			CleanupGameState();

			// Iterates a copy because each Assets<T>.ForceUnloadAssets removes itself from
			// assetsUnloads while the loop is running.
			foreach (Action unload in new List<Action>(assetsUnloads))
			{
				unload?.Invoke();
			}
		}

		internal static bool TryGetLoadedTable(string id, out AssetTable table)
		{
			return _tables.tables.TryGetValue(id, out table);
		}

		internal static void AddNewTable(string id, AssetTable table)
		{
			// Assets<T> calls this only after TryGetLoadedTable finds no table for the id.
			if (_tables.tables.ContainsKey(id))
			{
				throw new InvalidOperationException("Table already exists for id " + id);
			}
			_tables.tables.Add(id, table);
		}

		public static void Serialize<T>(T writer) where T : IBinaryWriter
			=> _tables.Serialize(writer);

		public static void Deserialize<T>(T reader) where T : IBinaryReader
			=> _tables.Deserialize(reader, Allocator.Persistent);

		/// <summary>
		/// The returned handle must complete before _tables is changed or disposed.
		/// </summary>
		public static JobHandle ScheduleSerialize(MemoryWriter writer, JobHandle handle)
		{
			var job = new SaveAssetsTableJob()
			{
				writer = writer,
				tables = _tables,
			};
			return job.Schedule(handle);
		}

		public static JobHandle ScheduleDeserialize(MemoryReader reader, JobHandle handle)
		{
			var job = new LoadAssetsTableJob()
			{
				reader = reader,
				tables = _tables,
			};
			return job.Schedule(handle);
		}

		#region Verifications
		/// <summary>
		/// Calls to these checks are removed unless ENABLE_GG_SAFETY_CHKS is defined.
		/// </summary>
		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		static void VerifyInitialized()
		{
			if (initialization != AssetsInitialization.Initialized)
			{
				throw new InvalidOperationException($"{TypeUtil.GetFriendlyTypeName(typeof(AssetsManager))} not initialized!");
			}
		}
		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		static void VerifyPreparing()
		{
			if (initialization != AssetsInitialization.PreparingForGame)
			{
				throw new InvalidOperationException($"{TypeUtil.GetFriendlyTypeName(typeof(AssetsManager))} is not preparing for game!");
			}
		}
		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		static void VerifyGameReady()
		{
			if (initialization != AssetsInitialization.GameReady)
			{
				throw new InvalidOperationException($"{TypeUtil.GetFriendlyTypeName(typeof(AssetsManager))} not game ready!");
			}
		}
		#endregion

		[BurstCompile]
		struct SaveAssetsTableJob : IJob
		{
			public AssetTables tables;
			public MemoryWriter writer;

			public void Execute()
			{
				tables.Serialize(writer);
			}
		}

		[BurstCompile]
		struct LoadAssetsTableJob : IJob
		{
			public MemoryReader reader;
			public AssetTables tables;

			public void Execute()
			{
				tables.Deserialize(reader, Allocator.Persistent);
			}
		}
	}
}
