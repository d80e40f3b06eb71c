/*
 * Requires a type to expose a single int value.
 */
namespace PriviTia.Misc
{
    public interface ILiteralInteger
    {
        int value { get; }
    }
}
