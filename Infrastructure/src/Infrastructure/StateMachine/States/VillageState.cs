/*
 * Sets village music and ambience, then loads the scene named GameScene in the config through the
 * shared scene-state path. The main menu passes an empty ambience list, while this state supplies
 * a single village entry.
 */
using Infrastructure.Configs;
using Infrastructure.Services.Audio;
using Infrastructure.Services.SceneLoading;

namespace Infrastructure.StateMachine.States
{
    /// <summary>
    /// Деревня: сцена, откуда Герой выходит в Пещеру.
    /// </summary>
    public class VillageState : SceneState
    {
        private readonly GameConfig _config;
        private readonly IAudioService _audio;

        public VillageState(
            ISceneLoader sceneLoader,
            GameConfig config,
            IAudioService audio
        ) : base(sceneLoader)
        {
            _config = config;
            _audio = audio;
        }

        protected override string SceneName => _config.GameScene;

        public override void Enter()
        {
            _audio.PlayMusic(Music.Village);
            _audio.SetAmbienceOnly(new[] { Ambience.Village });
            base.Enter();
        }
    }
}
