/*
 * Implements IGGFileIO on the local file system by joining a location and a relative name onto one
 * of two root folders given at construction. A handle carries only that full path, and each other
 * method acts on it with System.IO calls. Write, ReadWrite and Append streams, and both WriteFile
 * overloads, create the parent folder first. Reading a missing file logs an error and returns an
 * empty array. Commit and Dispose do nothing here.
 */
using System;
using System.ComponentModel;
using System.IO;
using UnityEngine;

namespace PriviTia.FileIO
{
    public class FileIODesktop : IGGFileIO
    {
        /// <summary>
        /// Root folders for GameData and UserData; GetPath joins relative names onto them.
        /// </summary>
        private string _gameDataLoc;
        private string _userDataLoc;

        public FileIODesktop(string gameDataLoc, string userDataLoc)
        {
            _gameDataLoc = gameDataLoc;
            _userDataLoc = userDataLoc;
        }
        
        public FileIOHandle GetHandle(FileIOLocation loc, string fileOrDirectoryName)
        {
            return new FileIOHandle(GetPath(loc, fileOrDirectoryName));
        }

        public FileIOHandle[] GetFileHandles(FileIOHandle directoryHandle)
        {
            // A missing folder gives an empty array instead of an exception. Directory.GetFiles
            // returns only the files at the top level, not subfolders.
            if (!Directory.Exists(directoryHandle.path))
                return Array.Empty<FileIOHandle>();
            
            var paths = Directory.GetFiles(directoryHandle.path);
            var handles = new FileIOHandle[paths.Length];

            for (int i = 0; i < handles.Length; i++)
            {
                handles[i] = new FileIOHandle(paths[i]);
            }

            return handles;
        }

        public Stream OpenStream(FileIOHandle handle, FileAccessType accessType)
        {
            var path = handle.path;
            // Parent folder, created below for every mode except Read so that writing into a new
            // subfolder works.
            var dir = Path.GetDirectoryName(path); 
            
            var mode = FileMode.Open;
            var access = FileAccess.Read;
            switch (accessType)
            {
                case FileAccessType.Read:
                    mode = FileMode.Open;
                    access = FileAccess.Read;
                    break;
                case FileAccessType.Write:
                    // Create truncates an existing file, so a Write stream always starts empty.
                    mode = FileMode.Create;
                    access = FileAccess.Write;
                    if (!Directory.Exists(dir))
                    {
                        Debug.Log("Creating directory: " + dir);
                        Directory.CreateDirectory(dir);
                    }
                    break;
                case FileAccessType.ReadWrite:
                    // Open with ReadWrite still needs the file to exist; only its folder is
                    // created.
                    mode = FileMode.Open;
                    access = FileAccess.ReadWrite;
                    if (!Directory.Exists(dir))
                    {
                        Debug.Log("Creating directory: " + dir);
                        Directory.CreateDirectory(dir);
                    }
                    break;
                case FileAccessType.Append:
                    // Append creates the file if it is missing and positions the stream at its
                    // end.
                    mode = FileMode.Append;
                    access = FileAccess.Write;
                    if (!Directory.Exists(dir))
                    {
                        Debug.Log("Creating directory: " + dir);
                        Directory.CreateDirectory(dir);
                    }
                    break;
            }

            return File.Open(path, mode, access);
        }

        public void WriteFile(FileIOHandle handle, byte[] bytes)
        {
            if (!Directory.Exists(Path.GetDirectoryName(handle.path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(handle.path));
            }
            
            if (File.Exists(handle.path))
                File.Delete(handle.path);
            
            Directory.CreateDirectory(Path.GetDirectoryName(handle.path));
            File.WriteAllBytes(handle.path, bytes);
            
            Debug.Log("File written to: " + handle.path);
        }

        public void WriteFile(FileIOHandle handle, string data)
        {
            if (!Directory.Exists(Path.GetDirectoryName(handle.path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(handle.path));
            }
            
            if (File.Exists(handle.path))
                File.Delete(handle.path);
            
            Directory.CreateDirectory(Path.GetDirectoryName(handle.path));
            File.WriteAllText(handle.path, data);
            
            Debug.Log("File written to: " + handle.path);
        }

        public byte[] ReadFile(FileIOHandle handle)
        {
            // A missing file is logged and gives an empty array, so the result alone does not tell
            // it apart from an empty file.
            if (!File.Exists(handle.path))
            {
                Debug.LogError("Could not read file " + handle.path + " because it doesn't exist.");
                return Array.Empty<byte>();
            }
            
            return File.ReadAllBytes(handle.path);
        }

        public void DeleteFile(FileIOHandle handle)
        {
            // File.Delete raises no error when the file is absent, but it does when the folder is
            // missing.
            File.Delete(handle.path);
        }

        /// <summary>
        /// Writes go straight to disk here, so there is nothing to flush.
        /// </summary>
        public void Commit() {}

        private string GetPath(FileIOLocation loc, string filename)
        {
            // Drops a leading slash or backslash, because Path.Combine would treat such a name as
            // rooted and discard the base folder. For example, "/saves/a.dat" becomes
            // "saves/a.dat" under the chosen root.
            if (filename.StartsWith("\\") || filename.StartsWith("/"))
            {
                filename = filename.Substring(1, filename.Length-1);
            }
            
            switch (loc)
            {
                case FileIOLocation.UserData:
                    return Path.Combine(_userDataLoc, filename);
                case FileIOLocation.GameData:
                    return Path.Combine(_gameDataLoc, filename);
            }

            // Any value other than the two locations throws.
            throw new InvalidEnumArgumentException(nameof(FileIOLocation), (int)loc, loc.GetType());
        }
        
        public void Dispose()
        {
        }
    }
}
