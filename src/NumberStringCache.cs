/*
 * Caches the string form of ints, and of floats rounded to one decimal, so repeated values reuse
 * one string.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public static class NumberStringCache
{
    private static Dictionary<int, string> _cache = new Dictionary<int, string>();
    private static Dictionary<int, string> _singleDecimalCache = new Dictionary<int, string>();
    public static string GetString(int num)
    {
        if (!_cache.TryGetValue(num, out string result))
        {
            result = num.ToString();
            _cache[num] = result;
        }
        return result;
    }
    public static string GetSingleDecimalString(float num)
    {
        // Keys by tenths: 2.46 becomes round(24.6) = 25 and formats as "2.5"; 2.44 becomes 24 and
        // formats as "2.4".
        int integerNum = (int)math.round(num * 10);
        if (!_singleDecimalCache.TryGetValue(integerNum, out string result))
        {
            result = (integerNum / 10.0f).ToString("0.0");
            _singleDecimalCache[integerNum] = result;
        }
        return result;
    }
}
