/*
 * Declares four attributes that only keep the values given at construction. ReadOnlyIf and
 * ValidateHasComponent may only be placed on fields; the other two have no usage limit.
 */
using System;
using UnityEngine;

public class BytesBitmask : System.Attribute
{
    public Type nameEnumType;
    public BytesBitmask(Type type)
    {
        nameEnumType = type;
    }

}
public class LayerDropdownAttribute : System.Attribute
{
    /// <summary>
    /// Carries no data; only its presence on a member can matter.
    /// </summary>
    public LayerDropdownAttribute()
    {

    }

}
[AttributeUsage(AttributeTargets.Field)]
public class ReadOnlyIfAttribute : System.Attribute
{

    public string conditionName;

    public ReadOnlyIfAttribute(string conditionName)
    {
        this.conditionName = conditionName;
    }

}
[AttributeUsage(AttributeTargets.Field)]
public class ValidateHasComponentAttribute : System.Attribute
{

    public System.Type type;

    public ValidateHasComponentAttribute(Type type)
    {
        this.type = type;
    }

}
