/*
 * Shuffles the live items of fixed-size value-type lists in place with a caller-supplied
 * Unity.Mathematics Random. Each overload takes the list by ref, so swaps land in the caller's
 * struct. It takes the generator by ref, so its state advances and later calls produce new orders.
 */
using Unity.Mathematics;

namespace PriviTia.Misc
{
    public static class ValueTypeListExtensions
    {
        /// <summary>
        /// Fisher-Yates shuffle over the first Count items.
        /// </summary>
        public static void Randomize<T>(this ref ValueTypeList2<T> list, ref Random r) where T : struct
        {
            // A list with Count 0 or 1 skips the loop and is left unchanged.
            int n = list.Count;

            while (n > 1)
            {
                --n;

                // NextInt excludes its upper bound, so k covers 0..n and an item may stay put. For
                // example, Count 4 draws k from 0–3, then 0–2, then 0–1.
                int k = r.NextInt(0, n + 1);

                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        public static void Randomize<T>(this ref ValueTypeList4<T> list, ref Random r) where T : struct
        {
            int n = list.Count;

            while (n > 1)
            {
                --n;

                int k = r.NextInt(0, n + 1);

                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        public static void Randomize<T>(this ref ValueTypeList8<T> list, ref Random r) where T : struct
        {
            int n = list.Count;

            while (n > 1)
            {
                --n;

                int k = r.NextInt(0, n + 1);

                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        public static void Randomize<T>(this ref ValueTypeList16<T> list, ref Random r) where T : struct
        {
            int n = list.Count;

            while (n > 1)
            {
                --n;

                int k = r.NextInt(0, n + 1);

                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}
