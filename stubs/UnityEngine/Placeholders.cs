// Stand-in for UnityEngine namespaces the project imports but takes no type from (Unity engine,
// not rebuilt): each holds one empty marker type so that its `using` directive compiles.
namespace UnityEngine.Assertions
{
    /// <summary>Marker only: the project imports UnityEngine.Assertions without using a type from it.</summary>
    public static class AssertionsPlaceholder
    {
    }
}

namespace UnityEngine.LowLevel
{
    /// <summary>Marker only: the project imports UnityEngine.LowLevel without using a type from it.</summary>
    public static class LowLevelPlaceholder
    {
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Marker only: the project imports UnityEngine.SceneManagement without using a type from it.</summary>
    public static class SceneManagementPlaceholder
    {
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    /// <summary>Marker only: the project imports this namespace without using a type from it.</summary>
    public static class ResourceProvidersPlaceholder
    {
    }
}
