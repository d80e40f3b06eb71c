using UnityEngine;

namespace PriviTia
{
    /// <summary>
    /// We don't want to serialize every generic type of StringDatabaseBase with fields or properties,
    /// therefore we declare a non-generic type subclass that is not further subclassed with members, 
    /// to hold the non-type specific shared functionality.
    /// </summary>
    public abstract class StringDatabaseBaseBase : ScriptableObject
    {
        
    }
}
