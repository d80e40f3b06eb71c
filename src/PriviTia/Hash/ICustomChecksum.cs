/*
 * Lets a type supply its own 32-bit unsigned checksum value.
 */
namespace PriviTia.Hash
{
    public interface ICustomChecksum
    {
        uint GetChecksum();
    }
}
