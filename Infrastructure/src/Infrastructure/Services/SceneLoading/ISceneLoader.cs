/*
 * Loads a scene by name, with an optional loaded callback and a forceReload flag.
 */
namespace Infrastructure.Services.SceneLoading
{
    public interface ISceneLoader
    {
        void Load(string sceneName, System.Action onLoaded = null, bool forceReload = false);
    }
}
