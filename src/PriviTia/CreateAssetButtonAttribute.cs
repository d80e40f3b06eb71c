/*
 * Field attribute that holds one to three pairs of a type and a label string in two parallel
 * arrays. Every constructor fills both arrays to the same length.
 */
using System;
using UnityEngine;

namespace PriviTia
{
    [AttributeUsage(AttributeTargets.Field)]
    public class CreateAssetButtonAttribute : PropertyAttribute
    {
        internal Type[] types;
        internal string[] strings;
        /// <summary>
        /// Counts types, which matches the length of strings.
        /// </summary>
        internal int count => types.Length;
        
        public CreateAssetButtonAttribute(Type type)
        {
            types = new[] { type };
            // The one-type form uses "+" as its label.
            strings = new[] { "+" };
        }
        
        public CreateAssetButtonAttribute(Type type1, string str1, Type type2, string str2)
        {
            types = new[] { type1, type2 };
            strings = new[] { str1, str2 };
        }
        
        public CreateAssetButtonAttribute(Type type1, string str1, Type type2, string str2, Type type3, string str3)
        {
            types = new[] { type1, type2, type3 };
            strings = new[] { str1, str2, str3 };
        }
    }
}
