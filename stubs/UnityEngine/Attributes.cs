// Stand-in for UnityEngine's script attributes (Unity engine, not rebuilt): the serialization and
// inspector ones carry their data for nobody to read; RequireComponent is honoured by
// GameObject.AddComponent and RuntimeInitializeOnLoadMethod by StandInHost.Start.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>Base of the attributes that change how a field shows in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
        protected PropertyAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }

    /// <summary>AddComponent adds the required component first when it is missing.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class RequireComponentAttribute : Attribute
    {
        public Type requiredType { get; }

        public RequireComponentAttribute(Type requiredComponent)
        {
            requiredType = requiredComponent;
        }
    }

    /// <summary>A static method StandInHost.Start runs once when the game starts.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
    }
}
