/*
 * Throws ArgumentException for any type Unity does not accept as a native container element, so
 * custom containers can reject it early.
 */
using System;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;

namespace PriviTia.Containers {
    public static class ContainerUtil {
        /// <summary>
        /// BurstDiscard removes this call from Burst-compiled code, so the check runs only in
        /// managed execution.
        /// </summary>
        [BurstDiscard]
        public static void CheckThrowIsBlittable<T>() {
            CheckThrowIsBlittable(typeof(T));
        }

        [BurstDiscard]
        public static void CheckThrowIsBlittable(Type type) {
            if(!UnsafeUtility.IsValidNativeContainerElementType(type)) {
                throw new ArgumentException($"{type} used in custom container must be blittable");
            }
        }
    }
}
