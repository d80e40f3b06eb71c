/*
 * Provides assertion helpers for job code that throw JobAssertException when a check fails; the
 * overloads that take a FixedString128 log it as an error first. Each method carries Conditional
 * attributes for UNITY_EDITOR and DEVELOPMENT_BUILD. In builds that define neither symbol, the
 * compiler removes the calls, including the evaluation of their arguments.
 */
using System;
using System.Diagnostics;
using Unity.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PriviTia
{
    public static class JobAssert
    {
        /// <summary>
        /// Throws without logging anything, so the exception is the only signal; use the message
        /// overload when the failure needs context in the console.
        /// </summary>
        [Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
        public static void IsTrue(bool condition)
        {
            if(!condition)
            {
                throw new JobAssertException();
            }
        }
            
        [Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
        public static void IsTrue(bool condition, FixedString128 msg)
        {
            if(!condition)
            {
                Debug.LogError("Assertion Failure!\n" + msg);
                throw new JobAssertException();
            }
        }
            
        [Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
        public static void IsFalse(bool condition)
        {
            if(condition)
            {
                throw new JobAssertException();
            }
        }
    
        [Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
        public static void IsFalse(bool condition, FixedString128 msg)
        {
            if(condition)
            {
                Debug.LogError("Assertion Failure!\n" + msg);
                throw new JobAssertException();
            }
        }
    
        /// <summary>
        /// Fails unconditionally, for branches the caller treats as unreachable.
        /// </summary>
        [Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
        public static void Fail()
        {
            throw new JobAssertException();
        }
    
        [Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
        public static void Fail(FixedString128 msg)
        {
            Debug.LogError("Assertion Failure!\n" + msg);
            throw new JobAssertException();
        }
    }
        
        
    /// <summary>
    /// Carries no message or data; any context comes only from the error logged just before it is
    /// thrown.
    /// </summary>
    public class JobAssertException : Exception {}
}
