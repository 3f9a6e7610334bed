/*
 * Pauses the game by entering PauseState from the village or dungeon, and on resume returns to
 * whichever of the two it left. Pausing mutes the narrator with this service as owner; Resume and
 * ExitToMainMenu both unmute it. Pausing is refused while the fader is busy, a comic is playing,
 * or the game is in any other state. Initialize spawns the pause menu from GameConfig once and
 * keeps it across scene loads.
 */
using Gameplay.UI;
using Infrastructure.Configs;
using Infrastructure.Services.Comics;
using Infrastructure.Services.Fade;
using Infrastructure.Services.Narrator;
using Infrastructure.Services.Run;
using Infrastructure.StateMachine;
using Infrastructure.StateMachine.States;
using UnityEngine;
using Zenject;

namespace Infrastructure.Services.Pause
{
    /// <summary>
    /// Пауза (Esc): состояние <see cref="PauseState"/> с меню паузы (<see cref="PauseMenuView"/>).
    /// Повтор возвращает в состояние, в котором поставили на паузу (деревня или подземелье).
    /// </summary>
    public class PauseService : IPauseService, IInitializable
    {
        private readonly GameStateMachine _stateMachine;
        private readonly GameConfig _config;
        private readonly DiContainer _container;
        private readonly IRunService _runs;
        private readonly IScreenFader _fader;
        private readonly INarrator _narrator;
        private readonly IComicService _comics;
        /// <summary>
        /// Set in Pause and read by Resume and ExitLosesRun; it is not reset on resume.
        /// </summary>
        private bool _pausedInDungeon; // из какого состояния ставили на паузу — туда и возвращаемся

        public PauseService(GameStateMachine stateMachine, IRunService runs, IScreenFader fader, INarrator narrator, GameConfig config, DiContainer container, IComicService comics)
        {
            _comics = comics;
            _stateMachine = stateMachine;
            _runs = runs;
            _fader = fader;
            _narrator = narrator;
            _config = config;
            _container = container;
        }

        public bool IsPaused => _stateMachine.IsIn<PauseState>();

        public bool CanPause => !_fader.IsBusy && !_comics.IsPlaying && (_stateMachine.IsIn<VillageState>() || _stateMachine.IsIn<DungeonState>()); // в комиксе паузу не открыть

        /// <summary>
        /// True only while paused from the dungeon with an unfinished run, which is the case where
        /// ExitToMainMenu abandons the run.
        /// </summary>
        public bool ExitLosesRun => IsPaused && _pausedInDungeon && _runs.Current != null && !_runs.Current.IsFinished;

        public void Initialize()
        {
            if (_config.PauseMenuPrefab == null)
            {
                Debug.LogWarning("PauseService: в GameConfig не назначен Pause Menu Prefab — пауза будет без окна.");
                return;
            }

            PauseMenuView view = _container.InstantiatePrefabForComponent<PauseMenuView>(_config.PauseMenuPrefab);
            view.name = "[PauseMenu]";
            if (view.transform.parent == null) Object.DontDestroyOnLoad(view.gameObject);
        }

        public void Toggle()
        {
            if (IsPaused) Resume();
            else Pause();
        }

        public void Pause()
        {
            if (!CanPause) return;
            // The origin has to be read before Enter<PauseState> changes the current state.
            _pausedInDungeon = _stateMachine.IsIn<DungeonState>();
            _narrator.Mute(this);
            _stateMachine.Enter<PauseState>();
        }

        public void Resume()
        {
            if (!IsPaused) return;
            // Unmuting before entering the target state means a line said while that state is
            // being entered is not silenced.
            _narrator.Unmute(this);
            if (_pausedInDungeon) _stateMachine.Enter<DungeonState>();
            else _stateMachine.Enter<VillageState>();
        }

        public void ExitToMainMenu()
        {
            if (!IsPaused) return;
            // The run is abandoned before leaving the pause; a finished or missing run is left
            // untouched.
            if (ExitLosesRun) _runs.Current.Abandon();
            _narrator.Unmute(this);
            _stateMachine.Enter<MainMenuState>();
        }
    }
}
