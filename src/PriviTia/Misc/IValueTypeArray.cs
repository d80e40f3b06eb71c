/*
 * Reports the length of an array-like collection of structs.
 */
using Unity.Collections;

namespace PriviTia.Misc
{
    public interface IValueTypeArray<T> where T : struct
    {
        int Length { get; }
    }
}
