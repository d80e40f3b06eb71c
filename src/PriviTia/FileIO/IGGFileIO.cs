/*
 * Defines the file access contract behind GGFileIO. A handle is made from a root location plus a
 * relative name, and is then used to list, stream, read, write or delete files. Commit is exposed
 * through GGFileIO; the desktop version does nothing in it.
 */
using System;
using System.IO;
using UnityEngine;

namespace PriviTia.FileIO
{
    public enum FileIOLocation
    {
        
        UserData, GameData
    }

    public enum FileAccessType
    {
        Read, Write, ReadWrite, Append
    }
    
    public interface IGGFileIO: IDisposable
    {
        FileIOHandle GetHandle(FileIOLocation loc, string fileOrDirectoryName);

        FileIOHandle[] GetFileHandles(FileIOHandle directoryHandle);
        
        Stream OpenStream(FileIOHandle handle, FileAccessType accessType);
        
        void WriteFile(FileIOHandle handle, byte[] bytes);
        void WriteFile(FileIOHandle handle, string data);

        byte[] ReadFile(FileIOHandle handle);

        void DeleteFile(FileIOHandle handle);

        void Commit();
    }
}
