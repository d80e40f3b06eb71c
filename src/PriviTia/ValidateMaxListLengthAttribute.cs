/*
 * Attribute that stores one int maximum length. Unlike the other attributes here, it has no
 * AttributeUsage limit on its targets.
 */
using System;
using UnityEngine;

namespace PriviTia
{
    public class ValidateMaxListLengthAttribute : Attribute
    {
        public int maxLength;
        
        public ValidateMaxListLengthAttribute(int maxLength)
        {
            this.maxLength = maxLength;
        }
    }
}
