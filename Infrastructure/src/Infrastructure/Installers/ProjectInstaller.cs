/*
 * Project-wide installer that registers the game's long-lived services: saving, input, audio,
 * screen and scene handling, progression, run flow, narration, lighting, comics, pause and the
 * game state machine. Most are bound with BindInterfacesTo. Consumers therefore resolve them only
 * through the interfaces they implement, and each gets one shared instance. Zenject calls
 * Initialize or Tick on those that implement its lifecycle interfaces.
 */
using Core.Dungeon;
using Gameplay;
using Infrastructure.Configs;
using Infrastructure.Services.Audio;
using Infrastructure.Services.Comics;
using Infrastructure.Services.Fade;
using Infrastructure.Services.Income;
using Infrastructure.Services.Input;
using Infrastructure.Services.Lighting;
using Infrastructure.Services.Narrator;
using Infrastructure.Services.Pause;
using Infrastructure.Services.Progress;
using Infrastructure.Services.Run;
using Infrastructure.Services.SaveLoad;
using Infrastructure.Services.SceneLoading;
using Infrastructure.Services.Screen;
using Infrastructure.Services.Skills;
using Infrastructure.Services.Upgrades;
using Infrastructure.StateMachine;
using Zenject;

namespace Infrastructure.Installers
{
    public class ProjectInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesTo<JsonSaveService>().AsSingle();
            Container.BindInterfacesTo<InputService>().AsSingle();
            Container.BindInterfacesTo<AudioService>().AsSingle();

            Container.BindInterfacesTo<ScreenSettings>().AsSingle();
            Container.BindInterfacesTo<ScreenFader>().AsSingle();
            Container.BindInterfacesTo<SceneLoader>().AsSingle();

            // Built by a factory method because FloorGenerator takes plain settings rather than
            // the config asset. DungeonConfig is resolved when the generator is first requested
            // and converted with ToSettings.
            Container.Bind<FloorGenerator>().FromMethod(ctx =>
            {
                DungeonConfig config = ctx.Container.Resolve<DungeonConfig>();
                return new FloorGenerator(config.ToSettings());
            }).AsSingle();

            Container.BindInterfacesTo<ProgressService>().AsSingle();
            Container.BindInterfacesTo<UpgradeService>().AsSingle();
            Container.BindInterfacesTo<SkillService>().AsSingle();
            Container.BindInterfacesTo<IdleIncomeService>().AsSingle();

            Container.BindInterfacesTo<RunService>().AsSingle();
            Container.BindInterfacesTo<NarratorService>().AsSingle();
            Container.BindInterfacesTo<NarratorViewSpawner>().AsSingle();
            Container.BindInterfacesTo<TutorialService>().AsSingle();
            Container.BindInterfacesTo<LightingSetup>().AsSingle();
            Container.BindInterfacesTo<ComicService>().AsSingle();

            Container.BindInterfacesTo<PauseService>().AsSingle();
            Container.BindInterfacesTo<PauseInputHandler>().AsSingle();
            // Bound by its concrete type, so it is resolved as GameStateMachine itself, not
            // through an interface.
            Container.Bind<GameStateMachine>().AsSingle();

            Container.BindInterfacesTo<GameBootstrapper>().AsSingle();
        }
    }
}
