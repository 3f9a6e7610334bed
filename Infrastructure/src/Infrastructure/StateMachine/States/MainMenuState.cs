/*
 * Switches audio to menu music with no ambience, then loads the main menu scene through the shared
 * scene-state path. Audio is set before the scene load is requested.
 */
using System;
using Infrastructure.Configs;
using Infrastructure.Services.Audio;
using Infrastructure.Services.SceneLoading;

namespace Infrastructure.StateMachine.States
{
    public class MainMenuState : SceneState
    {
        private readonly GameConfig _config;
        private readonly IAudioService _audio;

        public MainMenuState(
            ISceneLoader sceneLoader,
            GameConfig config,
            IAudioService audio
        ) : base(sceneLoader)
        {
            _config = config;
            _audio = audio;
        }

        protected override string SceneName => _config.MainMenuScene;

        public override void Enter()
        {
            _audio.PlayMusic(Music.Menu);
            _audio.SetAmbienceOnly(Array.Empty<Ambience>());
            base.Enter();
        }
    }
}
