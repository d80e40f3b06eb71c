/*
 * Collects each type T whose Assets<T> static constructor has run, without duplicates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine.UI;

namespace PriviTia
{
    public static class AssetsInfo
    {
        public static HashSet<Type> assetTypes = new HashSet<Type>();
    }
}
