/*
 * Text helpers for debugging. They produce a GameObject's slash-joined hierarchy path, hex dumps
 * of managed or native memory, listings of NativeArray and NativeHashMap contents, and a
 * Unity-console-style rendering of a StackTrace. The NativeArray dump forwards its pointer and
 * byte length to the pointer overload. GGDisposeSentinel uses GetStackTrace for its leak message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PriviTia
{
    public static class DebugUtil
    {
        /// <summary>
        /// Search through the object hierarchy and reconstruct the fully-qualified
        /// string name of a game object.
        /// </summary>
        public static string GetGameObjectPath(GameObject go)
        {
            var pathComponents = new List<string>();
            // Walks from the object up to the root and then reverses the names. For example, Root
            // > Arm > Hand gives "Root/Arm/Hand", and a null object gives "".
            while (go != null)
            {
                pathComponents.Add(go.name);
                if (go.transform.parent != null)
                {
                    go = go.transform.parent.gameObject;
                }
                else
                {
                    go = null;
                }
            }

            pathComponents.Reverse();
            return string.Join("/", pathComponents);
        }
        
        public static unsafe string GetMemoryString<T>(NativeArray<T> arr) where T : struct
        {
            // Byte length is the element count times the element size. For example, 3 ints give 12
            // bytes.
            return GetMemoryString(arr.GetUnsafeReadOnlyPtr(), arr.Length * UnsafeUtility.SizeOf<T>());
        }
        
        /// <summary>
        /// Each byte prints as two uppercase hex digits and a space, with a newline every 8 bytes
        /// and an extra space between 4-byte halves. For example, bytes 0 to 9 print as "00 01 02
        /// 03  04 05 06 07 \n08 09 ".
        /// </summary>
        public static string GetMemoryString(byte[] bytes, int size, int maxSize = 256)
        {
            string str = "";
            // Shows at most maxSize bytes. Longer sizes get a truncation marker at the end.
            for (int i = 0; i < Mathf.Min(size, maxSize); ++i)
            {
                if (i != 0 && i % 8 == 0)
                {
                    str += "\n";
                }

                if (i % 8 != 0 && i % 4 == 0)
                {
                    str += " ";
                }
                byte b = bytes[i];
                str += $"{b.ToString("X2")} ";
            }

            if (size > maxSize)
            {
                str += "... <truncated>";
            }

            return str;
        }
        
        /// <summary>
        /// Same layout as the array overload, with no cap. ptr must be readable for sizeInBytes
        /// bytes.
        /// </summary>
        public unsafe static string GetMemoryString(void* ptr, int sizeInBytes)
        {
            string str = "";
            for(int i = 0; i < sizeInBytes; ++i)
            {
                if (i != 0 && i % 8 == 0)
                {
                    str += "\n";
                }
                
                if (i % 8 != 0 && i % 4 == 0)
                {
                    str += " ";
                }
                byte b = ((byte*) ptr)[i];
                str += $"{b.ToString("X2")} ";
            }

            return str;
        }
        
        public static string GetArrayString<T>(string label, NativeArray<T> array) where T : struct
        {
            string r = "\n" + label + "\n";
            for(int i = 0; i < array.Length; i++)
            {
                r += $"    {i.ToString()}: {array[i].ToString()}\n";
            }

            return r;
        }

        public static string GetMapString<T, U>(string label, NativeHashMap<T, U> map)
            where T : struct, System.IEquatable<T>
            where U : struct
        {
            // Both temporary arrays are disposed before the method returns.
            var keys = map.GetKeyArray(Allocator.Temp);
            var values = map.GetValueArray(Allocator.Temp);

            string r = "\n" + label + "\n";
            for (int i = 0; i < keys.Length; ++i)
            {
                r += $"    Key: {keys[i].ToString()} Value: {values[i].ToString()}\n"; 
            }
            keys.Dispose();
            values.Dispose();
            return r;
        }
        
        public static string GetStackTrace(StackTrace stackTrace)
        {
            var sb = new StringBuilder(255);
            // Frames with no method or no declaring type add nothing. Every other frame adds one
            // line, "Namespace.Type:Method(ParamType, ...)".
            for (int i = 0; i < stackTrace.FrameCount; ++i)
            {
                var frame = stackTrace.GetFrame(i);
                var method = frame.GetMethod();
                if (method != null)
                {
                    Type declType = method.DeclaringType;
                    if (declType != null)
                    {
                        string declTypeNamespace = declType.Namespace;
                        if (!string.IsNullOrEmpty(declTypeNamespace))
                        {
                            sb.Append(declTypeNamespace);
                            sb.Append(".");
                        }
                            
                        sb.Append(declType.Name);
                        sb.Append(":");
                        sb.Append(method.Name);
                        sb.Append("(");
                        int j = 0;
                        ParameterInfo[] parameters = method.GetParameters();
                        bool first = true;
                        while (j < parameters.Length)
                        {
                            if (!first)
                            {
                                sb.Append(", ");
                            }
                            else {
                                first = false;
                            }

                            var type = parameters[j].ParameterType;
                            sb.Append(type.Name);
                            j++;
                        }

                        sb.Append(")");
                        string filePath = frame.GetFileName();
                        if (filePath != null)
                        {
                            // The " (at file:line)" suffix is left off for frames in Unity's
                            // Debug, Logger, DebugLogHandler and Assert types and in
                            // MonoBehaviour.print. It is also left off when no file name is known.
                            if (!(declType.Name == "Debug" && declType.Namespace == "UnityEngine"))
                            {
                                if (!(declType.Name == "Logger" && declType.Namespace == "UnityEngine"))
                                {
                                    if (!(declType.Name == "DebugLogHandler" && declType.Namespace == "UnityEngine"))
                                    {
                                        if (!(declType.Name == "Assert" && declType.Namespace == "UnityEngine.Assertions"))
                                        {
                                            if (!(method.Name == "print" && declType.Name == "MonoBehaviour" && declType.Namespace == "UnityEngine"))
                                            {
                                                sb.Append(" (at ");
                                                sb.Append(filePath);
                                                sb.Append(":");
                                                sb.Append(frame.GetFileLineNumber().ToString());
                                                sb.Append(")");
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        sb.Append("\n");
                    }
                }
            }
            
            return sb.ToString();
        }
    }
}
