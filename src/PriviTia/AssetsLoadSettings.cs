/*
 * Static settings that Assets<T> reads while loading: address prefix filters and a map from
 * sub-asset types to main-asset types.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine.UI;

namespace PriviTia
{
    public static class AssetsLoadSettings
    {
        public static List<string> excludeDirectories = new List<string>();
        
        /// <summary>
        /// Checked first, so a prefix match here keeps an asset even when an exclude prefix also
        /// matches.
        /// </summary>
        public static List<string> includeDirectories = new List<string>();

        public static bool simulateImportListRules = false;

        //Sub asset types
        public static Dictionary<Type, Type> subassetToMainAssetTypeMap = new Dictionary<Type, Type>();
    }
}
