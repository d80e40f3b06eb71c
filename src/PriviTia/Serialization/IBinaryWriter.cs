/*
 * Copies raw bytes from a pointer into the output and counts the total written.
 */
namespace PriviTia.Serialization
{
    public interface IBinaryWriter
    {
        int bytesWritten { get; }

        unsafe void WriteBytes(void* source, int numOfBytes);
    }
}
