using System;

namespace PriviTia
{
    /// <summary>
    /// Used to define a string's database category to create a translation tag through the various database tools.
    /// </summary>
    /// <example>
    /// Used in the following ways:
    /// <code>
    /// [DatabaseString("category")]
    /// public string field;
    /// 
    /// [DatabaseString("curve_name")]
    /// public AnimationCurve curve;
    /// </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Field)]
    public class DatabaseStringAttribute : Attribute
    {
        /// <summary>
        /// The category is stored exactly as given. Nothing here checks or normalizes it.
        /// </summary>
        public string category;
        
        public DatabaseStringAttribute(string category)
        {
            this.category = category;
        }
    }
}
