// Stand-in for Unity's API: Interop imports this namespace; scenes are not loaded here.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
