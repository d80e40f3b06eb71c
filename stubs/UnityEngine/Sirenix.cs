// Stand-in for Sirenix.Utilities' TypeExtensions (Odin Inspector's utilities, a library, so a
// working replacement): InheritsFrom checks base classes and interfaces, open generic definitions
// included.
using System;

namespace Sirenix.Utilities
{
    public static class TypeExtensions
    {
        /// <summary>
        /// True when type is baseType, derives from it or implements it. An open generic baseType
        /// matches any of its constructions: List&lt;int&gt; inherits from IList&lt;&gt;, and a class
        /// deriving from Base&lt;int&gt; from Base&lt;&gt;.
        /// </summary>
        public static bool InheritsFrom(this Type type, Type baseType)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (baseType == null)
            {
                throw new ArgumentNullException(nameof(baseType));
            }
            if (baseType.IsAssignableFrom(type))
            {
                return true;
            }
            if (!baseType.IsGenericTypeDefinition)
            {
                return false;
            }

            if (baseType.IsInterface)
            {
                if (IsConstructionOf(type, baseType))
                {
                    return true;
                }
                foreach (Type implemented in type.GetInterfaces())
                {
                    if (IsConstructionOf(implemented, baseType))
                    {
                        return true;
                    }
                }
                return false;
            }

            for (Type t = type; t != null; t = t.BaseType)
            {
                if (IsConstructionOf(t, baseType))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsConstructionOf(Type type, Type genericDefinition)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == genericDefinition;
        }
    }
}
