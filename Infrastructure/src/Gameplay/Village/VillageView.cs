/*
 * Runs the village screen. Start wires the run button, subscribes to progress changes, begins a
 * visit and collects income earned while away. It then walks a fixed chain: the run result panel
 * if assigned, the ending comic once after a boss win, the tutorial tips, and the epilogue panel.
 * Each step starts only from the previous step's callback. Update collects income and redraws the
 * counters once a second. Starting a run can pass through the loadout panel, then banks income and
 * switches the state machine to the dungeon state.
 */
using Core.Dungeon;
using Gameplay.UI;
using Infrastructure.Services.Comics;
using Infrastructure.Services.Income;
using Infrastructure.Services.Narrator;
using Infrastructure.Services.Progress;
using Infrastructure.Services.Run;
using Infrastructure.Services.Upgrades;
using Infrastructure.StateMachine;
using Infrastructure.StateMachine.States;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Gameplay.Village
{
    /// <summary>
    /// Экран деревни: угли, доход в минуту, кнопка «в забег», а также итог
    /// забега, эпилог и подсказки при входе в деревню.
    /// </summary>
    public class VillageView : MonoBehaviour
    {
        [SerializeField] private TMP_Text embersText;
        [Tooltip("Уголёк перед числом углей (Assets/Sprites/Icons/Coal.png)")]
        [SerializeField] private Sprite embersIcon;
        [Tooltip("Доход в минуту (необязательно)")]
        [SerializeField] private TMP_Text incomeText;
        [SerializeField] private Button startRunButton;
        [Tooltip("Окно итога забега (необязательно)")]
        [SerializeField] private RunResultPanel resultPanel;
        [Tooltip("Окно сборки билда: «Начать забег» открывает его, «Спуск» в нём начинает забег. Если пусто — сразу забег")]
        [SerializeField] private LoadoutPanel loadoutPanel;
        [Tooltip("Эпилог после первой победы над боссом (необязательно)")]
        [SerializeField] private EpiloguePanel epiloguePanel;

        private IProgressService _progress;
        private IIdleIncomeService _income;
        private GameStateMachine _stateMachine;
        private ITutorialService _tutorial;
        private IComicService _comics;
        /// <summary>
        /// Unscaled time of the next income collection; it starts at zero, so the first Update
        /// collects at once.
        /// </summary>
        private float _nextCollect;
        private IUpgradeService _upgrades;
        private IRunService _runs;

        [Inject]
        public void Construct(IProgressService progress, IIdleIncomeService income, GameStateMachine stateMachine,
            ITutorialService tutorial, IUpgradeService upgrades, IRunService runs, IComicService comics)
        {
            _comics = comics;
            _progress = progress;
            _income = income;
            _stateMachine = stateMachine;
            _tutorial = tutorial;
            _upgrades = upgrades;
            _runs = runs;
        }

        private void Start()
        {
            startRunButton.onClick.AddListener(OnStartRunClicked);
            // Closed at start so the loadout panel only appears after the run button is pressed.
            if (loadoutPanel != null) loadoutPanel.Close();

            // Counters redraw on any progress change; OnDestroy removes this handler.
            _progress.Changed += Refresh;

            // Начало визита и сбор дохода, накопленного за время отсутствия.
            _income.StartVisit();
            // The gained amount is used only for the log line; the counters pick it up through
            // Refresh below.
            int gained = _income.Collect();
            if (gained > 0)
                Debug.Log($"[Village] Пока тебя не было, очаг и дровосек накопили {gained} углей.");

            Refresh();

            // Сначала итог забега, остальное — после него.
            bool justDied = _runs.HasUnseenResult && _runs.LastResult != null
                            && _runs.LastResult.Status == RunStatus.Dead;
            // justDied is worked out once here and passed down the chain. Without a result panel
            // the chain goes on at once.
            if (resultPanel != null) resultPanel.ShowIfUnseen(() => AfterResult(justDied));
            else AfterResult(justDied);
        }

        /// <summary>После итога забега: сначала комикс-концовка (один раз после победы над боссом), потом подсказки.</summary>
        private void AfterResult(bool justDied)
        {
            // All three checks must hold. The ending is marked seen only inside the comic's
            // completion callback, so the tips wait until the comic is over.
            if (_progress.BossDefeated && !_progress.EpilogueSeen
                && _comics.Has(Infrastructure.Configs.ComicId.Ending))
            {
                _comics.Play(Infrastructure.Configs.ComicId.Ending, () =>
                {
                    _progress.MarkEpilogueSeen();
                    ShowTips(justDied);
                });
                return;
            }
            ShowTips(justDied);
        }

        /// <summary>Подсказки деревни, после свежей смерти — ещё и подсказка о ней; затем эпилог.</summary>
        private void ShowTips(bool justDied)
        {
            // Tips are asked for in this fixed order; whether each one actually shows is up to the
            // tutorial service.
            _tutorial.Show(Infrastructure.Configs.TutorialTip.HearthClick);
            _tutorial.Show(Infrastructure.Configs.TutorialTip.UpgradeAffordable);
            _tutorial.Show(Infrastructure.Configs.TutorialTip.VillageIntro);
            if (justDied)
                _tutorial.Show(Infrastructure.Configs.TutorialTip.AfterFirstDeath);
            ShowEpilogue();
        }

        /// <summary>Эпилог после первой победы (флаг внутри панели — однократно).</summary>
        private void ShowEpilogue()
        {
            if (epiloguePanel != null)
                epiloguePanel.ShowIfDue();
        }

        private void OnDestroy()
        {
            // Guards the case where Construct never ran and the handler was never added.
            if (_progress != null)
                _progress.Changed -= Refresh;
        }

        private void Update()
        {
            // Раз в секунду собираем доход и обновляем счётчики.
            if (Time.unscaledTime < _nextCollect) return;
            // Collection is rescheduled from the current time: a check at 10.3 s sets the next one
            // to 11.3 s. A long frame therefore triggers one collection, not several.
            _nextCollect = Time.unscaledTime + 1f;
            _income.Collect();
            Refresh();
        }

        private void OnStartRunClicked()
        {
            if (loadoutPanel != null) loadoutPanel.Open(StartRun);
            else StartRun();
        }

        private void StartRun()
        {
            // Income is banked before leaving the village. The button is disabled so a second
            // press can't enter the dungeon state again.
            _income.Collect();   // забрать накопленный доход
            startRunButton.interactable = false;
            _stateMachine.Enter<DungeonState>();
        }

        /// <summary>Перерисовка счётчиков.</summary>
        private void Refresh()
        {
            if (embersText != null)
            {
                // Иконка угля слева от числа (добавляется один раз).
                if (embersIcon != null)
                    LeadingIcon.Attach(embersText, embersIcon);
                embersText.text = _progress.Embers.ToString();
            }
            // EmbersPerMinute of 2.5 shows "+2.5 в минуту", and 3 shows "+3 в минуту".
            if (incomeText != null)
                incomeText.text = $"+{_income.EmbersPerMinute:0.#} в минуту";
        }
    }
}
