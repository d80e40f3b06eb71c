/*
 * Supplies reflection checks for Burst readiness. One reports whether a type carries an explicit
 * Burst decision, either BurstCompile or the NotBursted opt-out attribute. The other reports
 * whether a type is a job that Burst could compile. Both look only at attributes and implemented
 * interfaces, never at members.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace PriviTia
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method)]
    public class NotBurstedAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.Interface)]
    public class BurstVerifiable : Attribute { }

    public static class JobVerify
    {
        /// <summary>
        /// Builtin job interfaces
        /// </summary>
        static readonly Type[] BUILT_IN_JOB_INTERFACES = new Type[]
        {
            typeof(IJob), typeof(IJobParallelFor),
            typeof(IJobFor), typeof(IJobParallelForDefer),
            typeof(IJobParallelForFilter)
        };
        
        
        public static bool IsExplicitlyMarkedForBurst(Type type)
        {
            return Attribute.GetCustomAttribute(type, typeof(NotBurstedAttribute)) != null ||
                   Attribute.GetCustomAttribute(type, typeof(BurstCompileAttribute)) != null;
        }
        
        
        public static bool IsTypeBurstable(Type type)
        {
            // A type counts as burstable first if it implements any of the built-in job interfaces
            // listed above.
            foreach(Type jobInterface in BUILT_IN_JOB_INTERFACES)
            {
                if(type.Implements(jobInterface))
                {
                    return true;
                }
            }
        
            // Otherwise it also counts when any interface it implements, directly or through
            // inheritance, carries BurstVerifiable, which lets custom job interfaces opt in.
            Type[] interfaces = type.GetInterfaces();

            for(int i = 0; i < interfaces.Length; ++i)
            {
                if(Attribute.GetCustomAttribute(interfaces[i], typeof(BurstVerifiable)) != null)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
