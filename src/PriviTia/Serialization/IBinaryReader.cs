/*
 * Reads forward through binary data while counting the bytes consumed. CheckCanAdvance tests
 * whether enough bytes remain, and the Advance methods move past data without copying it out.
 */
namespace PriviTia.Serialization
{
    public interface IBinaryReader
    {
        int bytesRead { get; }

        bool CheckCanAdvance(int numOfBytes);

        unsafe void ReadBytes(void* destination, int numOfBytes);

        void AdvancePosition(int numOfBytes);

        T ReadValue<T>() where T : struct;

        void AdvanceValue<T>() where T : struct;
    }
}
