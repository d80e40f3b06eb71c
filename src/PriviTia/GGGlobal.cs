/*
 * Holds two define-name strings, for safety checks and serialization tracing, in one place.
 */
namespace PriviTia
{
    public static class GGGlobal
    {
        public const string DEFINE_ENABLE_SAFETY_CHKS = "ENABLE_GG_SAFETY_CHKS";
        public const string DEFINE_ENABLE_SERIALIZATION_TRACING = "ENABLE_GG_SERIALIZATION_TRACING";
    }
}
