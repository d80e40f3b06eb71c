/*
 * Gives static access to one shared IGGFileIO and forwards each call to it unchanged. By default
 * this is the desktop implementation: game data is rooted at the Unity data path, and user data at
 * a folder named by the Steam user id under the persistent data path. SetTestPlatformIO swaps the
 * target for all later calls.
 */
using System.IO;
using Steamworks;
using UnityEngine;

namespace PriviTia.FileIO
{
    public static class GGFileIO
    {
        /// <summary>
        /// The Steam id is read once, during type initialization, and the user-data root is not
        /// updated afterwards.
        /// </summary>
        private static IGGFileIO _io = new FileIODesktop(Application.dataPath, Path.Combine(Application.persistentDataPath, SteamClient.SteamId.ToString()));
        
        public static void SetTestPlatformIO(IGGFileIO io)
        {
            // Replaces the implementation without disposing the previous one.
            _io = io;
        }

        public static FileIOHandle GetHandle(FileIOLocation loc, string fileOrDirectoryName)
        {
            return _io.GetHandle(loc, fileOrDirectoryName);
        }

        public static FileIOHandle[] GetFileHandles(FileIOHandle directoryHandle)
        {
            return _io.GetFileHandles(directoryHandle);
        }

        public static Stream OpenStream(FileIOHandle handle, FileAccessType accessType)
        {
            return _io.OpenStream(handle, accessType);
        }
        
        public static void WriteFile(FileIOHandle handle, byte[] bytes)
        {
            _io.WriteFile(handle, bytes);
        }

        public static void WriteFile(FileIOHandle handle, string data)
        {
            _io.WriteFile(handle, data);
        }

        public static byte[] ReadFile(FileIOHandle handle)
        {
            return _io.ReadFile(handle);
        }

        public static void DeleteFile(FileIOHandle handle)
        {
            _io.DeleteFile(handle);
        }

        public static void Commit()
        {
            _io.Commit();
        }
    }
}
