/*
 * Binds the menu screens component found in the scene, when present, and always binds a single
 * MenuActionHandler.
 */
using UnityEngine;
using Zenject;

namespace Infrastructure.Installers
{
    public class MainMenuInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            // Searches inactive objects too, so a hidden screens object is still found.
            MainMenuScreens screens = Object.FindAnyObjectByType<MainMenuScreens>(FindObjectsInactive.Include);
            if (screens != null)
                Container.BindInstance(screens).AsSingle();
            else
                Debug.LogWarning("MainMenuInstaller: в сцене нет MainMenuScreens (он висит на MainMenuCanvas в MainMenu.prefab).");

            Container.Bind<MenuActionHandler>().AsSingle();
        }
    }
}
