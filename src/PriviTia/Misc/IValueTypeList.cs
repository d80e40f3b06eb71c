using System.Collections.Generic;

namespace PriviTia.Misc
{
    /// <summary>
    /// List with a fixed maximum size whose items are stored inline in a value type.
    /// </summary>
    public interface IValueTypeList<T> : IList<T> where T : struct
    {
        bool IsFull { get; }

        int MaxSize { get; }
    }
}
