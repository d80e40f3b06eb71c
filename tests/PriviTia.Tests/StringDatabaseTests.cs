/*
 * Tests the static string databases, which give each string an id, optionally within a category,
 * and load their tables from assets registered under Resources paths. Each test registers a fresh
 * asset and refreshes the static cache from it, then works only through the static AddNewEntry,
 * GetString, GetId and GetAllStrings. That cache outlives a test, so every test ends in
 * ResetDatabases, which refreshes the cache from empty assets. Log output is checked by capturing
 * Application.logMessageReceived while an action runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace PriviTia.Tests
{
    public class StringDatabaseTests
    {
        [Fact]
        public void EntriesAddedToARegisteredDatabaseAreFoundByIdStringAndCategory()
        {
            try
            {
                // The static calls read the cache, and RefreshDatabaseCache builds it from the
                // registered asset, so the refresh must come before any entry is added.
                Register<StringIntDatabase, int>().RefreshDatabaseCache();
                int sword = StringIntDatabase.AddNewEntry("Items", "Sword");
                int shield = StringIntDatabase.AddNewEntry("Items", "Shield");
                int wolf = StringIntDatabase.AddNewEntry("Enemies", "Wolf");

                // Ids start at 1 and keep counting across categories, because id 0 is the INVALID
                // entry that heads the main database's listings.
                Assert.Equal(new[] { 1, 2, 3 }, new[] { sword, shield, wolf });
                Assert.Equal("Shield", StringIntDatabase.GetString(shield));
                Assert.Equal("Wolf", StringIntDatabase.GetString(wolf, "Enemies"));
                Assert.Equal(wolf, StringIntDatabase.GetId("Wolf"));
                Assert.Equal(sword, StringIntDatabase.GetId("Sword", "Items"));
                Assert.Equal(new[] { "INVALID", "Sword", "Shield" }, StringIntDatabase.GetAllStrings("Items").ToArray());
                Assert.Equal(new[] { "INVALID", "Sword", "Shield", "Wolf" }, StringIntDatabase.GetAllStrings().ToArray());
            }
            finally
            {
                ResetDatabases();
            }
        }

        [Fact]
        public void LookupRulesForInvalidUnknownEmptyAndDuplicateStrings()
        {
            try
            {
                // With no asset in Resources the refresh only warns, and adding gives the invalid id.
                Assert.Equal(new[] { "Warning: No string database found! Please create" },
                    Logs(ScriptableObject.CreateInstance<StringIntDatabase>().RefreshDatabaseCache));
                Assert.Equal(0, StringIntDatabase.AddNewEntry("Items", "Axe"));

                StringIntDatabase database = Register<StringIntDatabase, int>();
                database.RefreshDatabaseCache();
                int sword = StringIntDatabase.AddNewEntry("Items", "Sword");

                Assert.Equal("INVALID", StringIntDatabase.GetString(0));
                Assert.Equal(0, StringIntDatabase.GetId("INVALID"));

                // The start values differ from the expected results, so the assertions prove the
                // lambda really assigned each one.
                string unknownString = "";
                int unknownId = -1, unknownInCategory = -1;
                List<string> logs = Logs(() =>
                {
                    unknownString = StringIntDatabase.GetString(9);
                    unknownId = StringIntDatabase.GetId("Axe");
                    unknownInCategory = StringIntDatabase.GetId("Axe", "Items");
                });
                Assert.Null(unknownString);
                // An unknown string gives id 0 with or without a category, and each miss logs its
                // own warning, three in all.
                Assert.Equal(new[] { 0, 0 }, new[] { unknownId, unknownInCategory });
                Assert.Equal(new[] { "Warning: Id 9 not found in String Database!", "Warning: String Axe not found in String Database!",
                    "Warning: String Axe not found in String Database!" }, logs);

                // An empty string is answered before any lookup, so even a null category is fine.
                Assert.Empty(Logs(() => Assert.Equal(0, StringIntDatabase.GetId("", null))));

                // A string already present keeps its id, whatever the category.
                Assert.Equal(sword, StringIntDatabase.AddNewEntry("Weapons", "Sword"));

                // A cache built from another asset does not know the Sword, so the database gets it twice:
                // the first id wins and the duplicate is reported.
                StandInHost.ClearResources();
                Register<StringIntDatabase, int>().RefreshDatabaseCache();
                StandInHost.ClearResources();
                // The asset that holds Sword as id 1 is registered under Databases/Strings, while
                // the cache now comes from an asset without Sword, so adding Sword creates a
                // second entry with the next id, 2.
                StandInHost.RegisterResource("Databases/Strings", database);
                int second = 0;
                Assert.Equal(new[] { "Warning: Duplicate String Entry! String: Sword Ids: 2, 1. Ignoring" },
                    Logs(() => second = StringIntDatabase.AddNewEntry("Items", "Sword")));
                Assert.Equal(2, second);
                // Only the first Sword is kept in the cache: the lookup gives id 1 and the listing
                // shows one Sword.
                Assert.Equal(sword, StringIntDatabase.GetId("Sword"));
                Assert.Equal(new[] { "INVALID", "Sword" }, StringIntDatabase.GetAllStrings().ToArray());
            }
            finally
            {
                ResetDatabases();
            }
        }

        [Fact]
        public void CategoryOverrideTakesMigratedEntriesWithTheirIdsAndAnswersForItsCategory()
        {
            try
            {
                StringIntDatabase database = Register<StringIntDatabase, int>();
                database.RefreshDatabaseCache();
                int sword = StringIntDatabase.AddNewEntry("Items", "Sword");
                int wolf = StringIntDatabase.AddNewEntry("Enemies", "Wolf");
                int shield = StringIntDatabase.AddNewEntry("Items", "Shield");

                var items = ScriptableObject.CreateInstance<StringIntCategoryDatabase>();
                items.category = "Items";
                // With this override in place, the override file answers for Items once the cache
                // is refreshed.
                database.categoryOverrides.Add(new StringDatabaseBase<int>.CategoryOverride { overrideFile = items });

                // Until migrated, main entries under the overridden category are reported.
                Assert.Contains(Logs(database.RefreshDatabaseCache),
                    log => log.EndsWith("Data likely needs to be migrated. String: Sword Id: 1", StringComparison.Ordinal));
                // Migration logs nothing, and no refresh follows it, so the lookups below see its
                // result directly.
                Assert.Empty(Logs(database.categoryOverrides[0].MigrateCategoryOverride));

                // The override file holds the entries with their ids and answers for its category.
                Assert.Equal(new[] { "Sword", "Shield" }, StringIntDatabase.GetAllStrings("Items").ToArray());
                Assert.Equal("Shield", StringIntDatabase.GetString(shield, "Items"));
                Assert.Equal(sword, StringIntDatabase.GetId("Sword", "Items"));
                Assert.Equal(shield, StringIntDatabase.GetId("Shield"));
                Assert.Equal(wolf, StringIntDatabase.GetId("Wolf", "Enemies"));
                // The main database keeps their ids taken by placeholders.
                Assert.Equal("-removed-", StringIntDatabase.GetString(sword));
                // The full listing starts with the override file's strings and then the main
                // table, where the two moved entries show as a single -removed-.
                Assert.Equal(new[] { "Sword", "Shield", "INVALID", "-removed-", "Wolf" }, StringIntDatabase.GetAllStrings().ToArray());

                // New strings of the category go to the override file and its own ids.
                Assert.Equal(sword, StringIntDatabase.AddNewEntry("Items", "Sword"));
                int axe = StringIntDatabase.AddNewEntry("Items", "Axe");
                // The override file numbers its own ids: 1 is Sword's and 3 is Shield's, so the
                // first free id is 2.
                Assert.Equal(2, axe);
                Assert.Equal("Axe", StringIntDatabase.GetString(axe, "Items"));
                // In the main database the same number 2 is Wolf's, so an id is unique only within
                // the file that holds it.
                Assert.Equal("Wolf", StringIntDatabase.GetString(axe));
                Assert.Contains("Axe", StringIntDatabase.GetAllStrings());
                // The main database continues after its highest id, 3, so Bat gets 4.
                Assert.Equal(4, StringIntDatabase.AddNewEntry("Enemies", "Bat"));
            }
            finally
            {
                ResetDatabases();
            }
        }

        [Fact]
        public void ByteAndIntCategoryDatabasesTakeTheirNextIds()
        {
            try
            {
                Register<StringByteDatabase, byte>().RefreshDatabaseCache();
                byte sword = StringByteDatabase.AddNewEntry("Items", "Sword");
                byte shield = StringByteDatabase.AddNewEntry("Items", "Shield");

                // Byte ids count from 1, as the int database does.
                Assert.Equal(new byte[] { 1, 2 }, new[] { sword, shield });
                Assert.Equal("Shield", StringByteDatabase.GetString(shield));
                Assert.Equal(sword, StringByteDatabase.GetId("Sword", "Items"));
                Assert.Equal("INVALID", StringByteDatabase.GetString(0));

                // Past 255 ids the counter gives the invalid id, whose entry the cache skips; lookups still answer.
                for (int i = 3; i <= 255; i++)
                    StringByteDatabase.AddNewEntry("Items", "s" + i);
                // Entries s3 to s255 fill ids 3 to 255, so Spare is the first entry past the byte
                // range.
                Assert.Equal(0, StringByteDatabase.AddNewEntry("Items", "Spare"));
                Assert.Equal("s255", StringByteDatabase.GetString(255));

                // A category file answers before any listing, skips a repeated string, and skips the ids in use,
                // including those of entries migrated into it.
                var items = ScriptableObject.CreateInstance<StringIntCategoryDatabase>();
                // The list holds ids 1, 3 and 5, and id 5 repeats the Sword string.
                items.MigrateEntries(new List<StringDatabaseBase<int>.StringEntry> { new(1, "Sword", "Items"), new(3, "Bow", "Items"), new(5, "Sword", "Items") });
                Assert.Equal("Bow", items.GetString(3));
                Assert.True(items.TryGetId("Sword", out int sword1) && sword1 == 1 && items.GetId("Bow") == 3);
                // Axe and Spear fill the gaps left between the migrated ids 1 and 3.
                Assert.Equal(new[] { 2, 4 }, new[] { items.AddNewEntry("Axe"), items.AddNewEntry("Spear") });
                Assert.Equal("Spear", items.GetString(4));
                // The listing gives migrated strings first, then added ones, holds one Sword, and
                // has no INVALID entry.
                Assert.Equal(new[] { "Sword", "Bow", "Axe", "Spear" }, items.GetAllStrings().ToArray());
            }
            finally
            {
                ResetDatabases();
            }
        }

        [Fact]
        public void ProjectSettingsGiveTestFoldersAndLogWhenMissing()
        {
            try
            {
                // A non-null start value lets the assertion show that GetTestFolders really
                // returned null.
                string[] folders = new string[0];
                Assert.Equal(new[] { "Error: The PriviTiaProjectSettings file is missing! Please generate a new one." },
                    Logs(() => folders = PriviTiaProjectSettings.GetTestFolders()));
                Assert.Null(folders);

                var settings = ScriptableObject.CreateInstance<PriviTiaProjectSettings>();
                settings.testFolders = new[] { "Assets/Tests", "Packages/Game/Tests" };
                StandInHost.RegisterResource("privitia-project-settings", settings);
                Assert.Equal(new[] { "Assets/Tests", "Packages/Game/Tests" }, PriviTiaProjectSettings.GetTestFolders());
            }
            finally
            {
                StandInHost.ClearResources();
                // The private static _projectSettingsAsset field is set to null by reflection,
                // together with clearing resources, so a later call starts without a settings
                // asset.
                typeof(PriviTiaProjectSettings).GetField("_projectSettingsAsset", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        /// <summary>A database asset as Unity would load it from a Resources folder.</summary>
        static TDatabase Register<TDatabase, TId>() where TDatabase : StringDatabaseBase<TId> where TId : IComparable<TId>
        {
            var database = ScriptableObject.CreateInstance<TDatabase>();
            // Each asset gets an empty override list, which the override test adds to directly.
            database.categoryOverrides = new List<StringDatabaseBase<TId>.CategoryOverride>();
            // The path is Databases/ followed by the type name, so the int and byte databases use
            // separate paths.
            StandInHost.RegisterResource("Databases/" + typeof(TDatabase).Name, database);
            return database;
        }

        /// <summary>Empty assets' tables replace this test's entries in the static caches.</summary>
        static void ResetDatabases()
        {
            // Clearing first keeps this test's assets from being found when the empty ones are
            // registered.
            StandInHost.ClearResources();
            Register<StringIntDatabase, int>().RefreshDatabaseCache();
            Register<StringByteDatabase, byte>().RefreshDatabaseCache();
            // Clearing again leaves no asset registered for the next test, while the static caches
            // keep the empty tables.
            StandInHost.ClearResources();
        }

        static List<string> Logs(Action action)
        {
            var logs = new List<string>();
            // Each message is recorded as its LogType followed by the text, such as "Warning: Id 9
            // not found in String Database!".
            Application.LogCallback capture = (condition, stackTrace, type) => logs.Add(type + ": " + condition);
            Application.logMessageReceived += capture;
            try
            {
                action();
            }
            finally
            {
                // Unsubscribing in finally stops the handler from collecting later logs even when
                // the action throws, as a failed Assert inside it would.
                Application.logMessageReceived -= capture;
            }
            return logs;
        }
    }
}
