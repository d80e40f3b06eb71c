/*
 * Declares a parameterless callback for Unity transform changes.
 */
namespace PriviTia
{
    public interface IUnityTransformChangedHandler
    {
        void OnUnityTransformChanged();
    }
}
