using PriviTia;
using UnityEngine;

namespace Example
{
    /// <summary>A game's data asset, as a Unity build would ship it.</summary>
    public class ItemData : ScriptableObject
    {
        public int price;
    }

    /// <summary>A game's component on a prefab; the asset database reads it out as path+compId.</summary>
    public class ItemView : MonoBehaviour, IAssetsComponent
    {
        public string compId = "View";

        public string assetsCompId => compId;
    }
}
