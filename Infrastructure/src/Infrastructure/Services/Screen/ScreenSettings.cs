/*
 * Stores the fullscreen choice in the save's settings and applies it to the Unity window. A stored
 * value below zero means no choice has been made yet, so the getter reports the window's current
 * state and Initialize leaves the window alone. Stored 0 means windowed and 1 means fullscreen.
 */
using Infrastructure.Services.SaveLoad;
using Zenject;

namespace Infrastructure.Services.Screen
{
    public class ScreenSettings : IScreenSettings, IInitializable
    {
        private readonly ISaveService _saveService;

        public ScreenSettings(ISaveService saveService)
        {
            _saveService = saveService;
        }

        public bool Fullscreen
        {
            get
            {
                int stored = _saveService.Data.Settings.Fullscreen;
                return stored < 0 ? UnityEngine.Screen.fullScreen : stored != 0;
            }
            set
            {
                _saveService.Data.Settings.Fullscreen = value ? 1 : 0;
                _saveService.Save();
                UnityEngine.Screen.fullScreen = value;
            }
        }

        public void Initialize()
        {
            int stored = _saveService.Data.Settings.Fullscreen;
            if (stored >= 0)
            {
                UnityEngine.Screen.fullScreen = stored != 0;
            }
        }
    }
}
