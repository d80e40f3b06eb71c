/*
 * Field-only Unity PropertyAttribute that carries a single label string.
 */
using System;
using UnityEngine;

namespace PriviTia
{
    [AttributeUsage(AttributeTargets.Field)]
    public class InverseAttribute : PropertyAttribute
    {
        public string label;
        
        public InverseAttribute(string label)
        {
            this.label = label;
        }
    }
}
