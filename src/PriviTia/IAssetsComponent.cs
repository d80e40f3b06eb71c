/*
 * Requires each implementer to expose a string id, assetsCompId.
 */
namespace PriviTia
{
    public interface IAssetsComponent
    {
        string assetsCompId { get; }
    }
}
