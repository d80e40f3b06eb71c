/*
 * Requires implementers to report a size as an int.
 */
namespace PriviTia
{
    public interface IBytes
    {
        int size { get; }
    }
}
