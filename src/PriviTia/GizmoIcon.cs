/*
 * Draws the named icon at this object's position whenever Unity renders gizmos for the scene.
 */
using UnityEngine;

namespace PriviTia
{
    public class GizmoIcon : MonoBehaviour 
    {
        public string iconName;

        void OnDrawGizmos () 
        {
            Gizmos.DrawIcon(transform.position, iconName);
        }
    }
}
