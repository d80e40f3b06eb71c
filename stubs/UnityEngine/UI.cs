// Stand-in for UnityEngine.UI's ScrollRect (Unity UI package, not rebuilt): only the scroll
// sensitivity the project scales, starting at Unity's default of 1.
namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        public float scrollSensitivity { get; set; } = 1.0f;
    }
}
