/*
 * Hands out sequential int ids starting at 1, one above invalidId's 0; _nextId is serialized, so
 * the counter persists with the asset.
 */
using UnityEngine;

namespace PriviTia
{
    [CreateAssetMenu(menuName = "Data/Databases/String Int Database")]
    public class StringIntDatabase : StringDatabaseBase<int>
    {
        [SerializeField] int _nextId = 1;
        
        
        protected override int GetNextId()
        {
            return _nextId;
        }
        
        
        protected override void IncrementId()
        {
            _nextId++;
        }
    }
}
