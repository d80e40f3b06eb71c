using UnityEngine;

namespace PriviTia
{
    [CreateAssetMenu(menuName = "Data/Databases/String Byte Database")]
    public class StringByteDatabase : StringDatabaseBase<byte>
    {
        /// <summary>
        /// Starts at 1 because 0 is the default value, which the base class reserves as the invalid
        /// id.
        /// </summary>
        [SerializeField] byte _nextId = 1;
        
        
        protected override byte GetNextId()
        {
            return _nextId;
        }
        
        
        /// <summary>
        /// A byte wraps from 255 to 0, which is the invalid id, and stays there: a full database
        /// hands out only the invalid id.
        /// </summary>
        protected override void IncrementId()
        {
            if (_nextId != 0) _nextId++;
        }
    }
}
