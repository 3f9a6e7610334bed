/*
 * Sets up lighting whenever a scene loads. If enabled, it turns on post-processing with a bloom
 * Volume, and in the village or dungeon scene it adds a global 2D light using that scene's ambient
 * intensity. Each step first looks for an existing Volume or global light and keeps the scene's
 * own setup. Initialize subscribes to sceneLoaded and also processes the already active scene,
 * which loaded before the subscription; Dispose removes the handler.
 */
using Infrastructure.Configs;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Zenject;
using Light = UnityEngine.Rendering.Universal.Light2D;

namespace Infrastructure.Services.Lighting
{
    /// <summary>Освещение сцен: bloom через пост-обработку и глобальный 2D-свет в деревне и подземелье.</summary>
    public class LightingSetup : IInitializable, System.IDisposable
    {
        private readonly LightingConfig _config;
        private readonly GameConfig _game;

        public LightingSetup(LightingConfig config, GameConfig game)
        {
            _config = config;
            _game = game;
        }

        public void Initialize()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            OnSceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single); // старт игры — уже на активной сцене
        }

        public void Dispose() => SceneManager.sceneLoaded -= OnSceneLoaded;

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            SetupBloom();

            // Scene names are compared with GameConfig; any other scene gets bloom handling but no
            // added global light.
            if (scene.name == _game.GameScene)
                EnsureGlobalLight(_config.VillageAmbient);
            else if (scene.name == _game.DungeonScene)
                EnsureGlobalLight(_config.DungeonAmbient);
        }

        /// <summary>Включает пост-обработку на главной камере и создаёт глобальный Volume с bloom, если в сцене его нет.</summary>
        private void SetupBloom()
        {
            if (!_config.Bloom)
                return;

            Camera camera = Camera.main;
            if (camera != null)
                camera.GetUniversalAdditionalCameraData().renderPostProcessing = true;

            // The search finds any Volume, global or local, so a scene with only a local Volume
            // gets no generated bloom either.
            if (Object.FindAnyObjectByType<Volume>() != null)
                return; // в сцене свой Volume — его и используем

            // The profile exists only in memory; overrides: true marks the Bloom parameters as
            // overridden, and the Override calls then fill them from LightingConfig.
            VolumeProfile profile = ScriptableObject.CreateInstance<VolumeProfile>();
            Bloom bloom = profile.Add<Bloom>(overrides: true);
            bloom.intensity.Override(_config.BloomIntensity);
            bloom.threshold.Override(_config.BloomThreshold);
            bloom.scatter.Override(_config.BloomScatter);
            bloom.tint.Override(_config.BloomTint);

            // Objects created here are not marked DontDestroyOnLoad, so they belong to the loaded
            // scene and the checks run again on the next load.
            GameObject go = new GameObject("[Glow Volume]");
            Volume volume = go.AddComponent<Volume>();
            volume.isGlobal = true;
            volume.profile = profile;
        }

        /// <summary>Добавляет глобальный 2D-свет, если его в сцене нет.</summary>
        private void EnsureGlobalLight(float intensity)
        {
            // Any light of Global type ends the method whatever its settings, so the configured
            // ambient values apply only to lights created here.
            foreach (Light light in Object.FindObjectsByType<Light>(FindObjectsSortMode.None))
                if (light.lightType == Light.LightType.Global)
                    return; // своя глобальная есть — её и оставляем

            Light global = new GameObject("[Global Light 2D]").AddComponent<Light>();
            global.lightType = Light.LightType.Global;
            global.color = _config.AmbientColor;
            global.intensity = intensity;
        }
    }
}
