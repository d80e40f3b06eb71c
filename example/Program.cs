/*
 * Builds a small content catalog of three labelled assets, two ItemData objects and a Crate prefab
 * carrying an ItemView, then brings up the asset database in a fixed order: the manager first,
 * then one typed database per asset type, then game preparation. If a save file exists, saved
 * asset ids are read back before FinalizePostDeserializationAsync runs. Each typed database is
 * then dumped to the console, and the current ids are written to the same save file. Last, a
 * widget exercises several components before the assets are unloaded and the application quits.
 */
using System;
using System.IO;
using Example;
using PriviTia;
using PriviTia.FileIO;
using PriviTia.Serialization;
using Unity.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

// Plays the Unity host for the library: starts the stand-in engine, registers the content a build
// would ship, runs the asset database as coroutines, saves its ids and shows the components at work.
StandInHost.Start();

// ScriptableObject instances are made with CreateInstance rather than new, so this helper creates
// one and then sets its name and price.
ItemData Item(string name, int price)
{
    var item = ScriptableObject.CreateInstance<ItemData>();
    item.name = name;
    item.price = price;
    return item;
}

string[] labels = { "assetDB" };
StandInCatalog.Add("Data/Items/Sword", "guid-sword", Item("Sword", 10), labels);
StandInCatalog.Add("Data/Items/Shield", "guid-shield", Item("Shield", 8), labels, Item("~Icon", 0));
var prefab = new GameObject("Crate");
prefab.AddComponent<ItemView>();
StandInCatalog.Add("Prefabs/Crate", "guid-crate", prefab, labels);

StandInHost.Run(AssetsManager.InitializeAsync());
StandInHost.Run(Assets<GameObject>.InitializeAsync("GameObjects"));
StandInHost.Run(Assets<ItemView>.InitializeAsync("ItemViews"));
StandInHost.Run(Assets<ItemData>.InitializeAsync("Items"));
StandInHost.Run(AssetsManager.PrepareForGameAsync());

var save = GGFileIO.GetHandle(FileIOLocation.UserData, "assets.sav");
// On a first run there is no save file, so Deserialize is skipped and only the finalize step below
// runs.
if (File.Exists(save.path))
{
    // The file bytes are copied into a NativeList because MemoryReader.SetBytes takes one; the
    // reader and the list are both disposed once Deserialize has consumed them.
    var bytes = new NativeList<byte>(Allocator.Persistent);
    foreach (byte b in GGFileIO.ReadFile(save))
        bytes.Add(b);
    var reader = new MemoryReader(Allocator.Persistent);
    reader.SetBytes(bytes);
    AssetsManager.Deserialize(reader);
    reader.Dispose();
    bytes.Dispose();
    Console.WriteLine("Loaded saved asset ids from " + save.path);
}
// Finalizing runs whether or not a save was loaded, and only after PrepareForGameAsync and any
// Deserialize.
StandInHost.Run(AssetsManager.FinalizePostDeserializationAsync());

Console.Write("GameObjects:\n" + AssetsUtil.GetAssetDump<GameObject>());
Console.Write("ItemViews:\n" + AssetsUtil.GetAssetDump<ItemView>());
Console.Write("Items:\n" + AssetsUtil.GetAssetDump<ItemData>());

var writer = new MemoryWriter(Allocator.Persistent);
AssetsManager.Serialize(writer);
// Only bytesWritten bytes are copied out, not the writer's whole buffer.
var saved = new byte[writer.bytesWritten];
for (int i = 0; i < saved.Length; i++)
    saved[i] = writer.bytes[i];
GGFileIO.WriteFile(save, saved);
writer.Dispose();

var widget = new GameObject("Widget");
widget.AddComponent<LogOnDisable>();
widget.AddComponent<HideOnConsoles>();
widget.AddComponent<SetScrollRectSensitivity>();
widget.AddComponent<GizmoIcon>().iconName = "widget.png";
widget.transform.position = new Vector3(1, 2, 3);
StandInHost.DrawGizmos();
widget.SetActive(false);
Console.WriteLine("Scroll sensitivity: " + widget.GetComponent<ScrollRect>().scrollSensitivity);

// Assets are unloaded before Application.Quit, and isQuitting is printed afterwards to show what
// Quit changes.
AssetsManager.UnloadAllAssets();
Application.Quit();
Console.WriteLine("isQuitting: " + GameUtil.isQuitting);
