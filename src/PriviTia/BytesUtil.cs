/*
 * Factory methods that wrap one struct value in a new block of a chosen size, from 4 to 256 bytes,
 * through the BytesExtensions Set method. AssetsUtil.GetHash uses Create4From to hold a path hash.
 */
namespace PriviTia
{
    public static class BytesUtil
    {
        // Value
        public static Bytes4 Create4From<T>(T value) where T : struct
        {
            // new zero-fills the block, so bytes past the value stay zero. A 2-byte value in a
            // Bytes4 leaves its last two bytes zero.
            Bytes4 bytes = new Bytes4();
            bytes.Set(value);
            return bytes;
        }
        
        public static Bytes8 Create8From<T>(T value) where T : struct
        {
            Bytes8 bytes = new Bytes8();
            bytes.Set(value);
            return bytes;
        }
        
        public static Bytes16 Create16From<T>(T value) where T : struct
        {
            Bytes16 bytes = new Bytes16();
            bytes.Set(value);
            return bytes;
        }
        
        public static Bytes24 Create24From<T>(T value) where T : struct
        {
            Bytes24 bytes = new Bytes24();
            bytes.Set(value);
            return bytes;
        }
        
        public static Bytes32 Create32From<T>(T value) where T : struct
        {
            Bytes32 bytes = new Bytes32();
            bytes.Set(value);
            return bytes;
        }
        
        public static Bytes48 Create48From<T>(T value) where T : struct
        {
            Bytes48 bytes = new Bytes48();
            bytes.Set(value);
            return bytes;
        }
        
        public static Bytes64 Create64From<T>(T value) where T : struct
        {
            Bytes64 bytes = new Bytes64();
            bytes.Set(value);
            return bytes;
        }
        
        public static Bytes96 Create96From<T>(T value) where T : struct
        {
            Bytes96 bytes = new Bytes96();
            bytes.Set(value);
            return bytes;
        }
        
        public static Bytes128 Create128From<T>(T value) where T : struct
        {
            Bytes128 bytes = new Bytes128();
            bytes.Set(value);
            return bytes;
        }
        
        public static Bytes256 Create256From<T>(T value) where T : struct
        {
            Bytes256 bytes = new Bytes256();
            bytes.Set(value);
            return bytes;
        }
    }
}
