/*
 * Allocates int ids by scanning upward from _nextId past every id already in idToString; with 1
 * and 2 taken and _nextId at 1, it returns 3.
 */
using UnityEngine;

namespace PriviTia
{
    [CreateAssetMenu(menuName = "Data/Databases/String Int Category Database")]
    public class StringIntCategoryDatabase : StringCategoryDatabaseBase<int>
    {
        [SerializeField] int _nextId = 1;
        
        
        protected override int GetNextId()
        {
            while(idToString.ContainsKey(_nextId))
            {
                _nextId++;
            }
            
            return _nextId;
        }
    }
}
