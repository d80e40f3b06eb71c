/*
 * Carries a full path as a handle. Only code in this assembly can build one with a path, so
 * callers obtain handles through the file IO layer.
 */
using System.IO;
using UnityEngine;

namespace PriviTia.FileIO
{
    public struct FileIOHandle
    {
        public readonly string path;

        internal FileIOHandle(string path)
        {
            this.path = path;
        }

        public override string ToString()
        {
            return "File handle at " + path;
        }
    }
}
