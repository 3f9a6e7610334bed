/*
 * Shows the pause canvas only while IPauseService reports a pause, re-checking once in Start and
 * on every GameStateMachine state change. Buttons and the optional wheel resume, exit to the main
 * menu, or switch to the settings panel. Apply then shows either the main panel or the settings
 * panel, never both, and neither outside a pause. Each refresh closes settings and updates the
 * exit warning.
 */
using Infrastructure.Services.Pause;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Gameplay.UI
{
    /// <summary>
    /// Меню паузы: «Продолжить» снимает паузу, «Настройки» открывают панель настроек,
    /// «Выйти» запрашивает выход в главное меню через IPauseService. Вместо кнопок можно
    /// использовать колесо меню. Окно видно только во время паузы.
    /// </summary>
    public class PauseMenuView : MonoBehaviour
    {
        [Tooltip("Само окно паузы (дочерний объект). Если пусто — первый дочерний объект")]
        [SerializeField] private GameObject panel;
        [SerializeField] private Button continueButton;
        [SerializeField] private Button settingsButton;
        [SerializeField] private Button exitButton;

        [Header("Настройки (необязательно)")]
        [Tooltip("Панель с SettingsScreenUI: громкость, полный экран")]
        [SerializeField] private GameObject settingsPanel;
        [Tooltip("Кнопка «Назад» в панели настроек")]
        [SerializeField] private Button settingsBackButton;

        [Tooltip("Колесо меню, как в главном меню (необязательно, вместо кнопок). Пункты: Resume — продолжить, Settings — настройки, ExitToMenu — выйти")]
        [SerializeField] private WheelMenu wheel;

        [Tooltip("Предупреждение под кнопкой выхода, если идёт забег (необязательно)")]
        [SerializeField] private TMP_Text exitWarningText;

        private IPauseService _pause;
        private Infrastructure.StateMachine.GameStateMachine _stateMachine;
        private Canvas _canvas;
        /// <summary>
        /// True while the settings panel replaces the main panel; each Refresh resets it to false.
        /// </summary>
        private bool _settingsOpen;

        [Inject]
        public void Construct(IPauseService pause, Infrastructure.StateMachine.GameStateMachine stateMachine)
        {
            _pause = pause;
            _stateMachine = stateMachine;
            _stateMachine.StateChanged += OnStateChanged;
        }

        private void Awake()
        {
            _canvas = GetComponent<Canvas>();

            // Панель — либо назначенная, либо колесо, либо первый дочерний объект (фоллбэк).
            if (panel == null && wheel != null)
                panel = wheel.gameObject;
            // With no panel, wheel or children, panel stays null and Apply skips it.
            if (panel == null && transform.childCount > 0)
                panel = transform.GetChild(0).gameObject;

            // В префабе паузы может оставаться MainMenuScreens — здесь он не нужен и отключается.
            var screens = GetComponentInChildren<MainMenuScreens>(true);
            // Only the component is disabled; its GameObject stays as it is.
            if (screens != null) screens.enabled = false;

            // The lambdas read _pause at click time, so the service may be injected after these
            // listeners are added.
            if (continueButton != null)
                continueButton.onClick.AddListener(() => _pause.Resume());
            if (exitButton != null)
                exitButton.onClick.AddListener(() => _pause.ExitToMainMenu());
            if (settingsButton != null)
                settingsButton.onClick.AddListener(() => ShowSettings(true));
            if (settingsBackButton != null)
                settingsBackButton.onClick.AddListener(() => ShowSettings(false));

            if (wheel != null)
                wheel.Activated += OnWheel;
        }

        /// <summary>
        /// Sets the first visibility; later updates come only from state changes and the settings
        /// calls.
        /// </summary>
        private void Start() => Refresh();

        private void OnDestroy()
        {
            if (_stateMachine != null)
                _stateMachine.StateChanged -= OnStateChanged;
        }

        /// <summary>
        /// The new state itself is ignored; Refresh re-reads the pause flag.
        /// </summary>
        private void OnStateChanged(Infrastructure.StateMachine.IExitableState _) => Refresh();

        private void OnWheel(MenuAction action)
        {
            switch (action)
            {
                // Two actions map to each outcome; any other action does nothing.
                case MenuAction.Continue:
                case MenuAction.Resume:
                    _pause.Resume();
                    break;
                case MenuAction.Settings:
                    ShowSettings(true);
                    break;
                case MenuAction.Quit:
                case MenuAction.ExitToMenu:
                    _pause.ExitToMainMenu();
                    break;
            }
        }

        private void Refresh()
        {
            bool paused = _pause != null && _pause.IsPaused;
            // Without a Canvas on this object, only the panels are switched.
            if (_canvas != null) _canvas.enabled = paused;
            _settingsOpen = false;
            Apply();

            // The warning shows only while paused and when the pause service says leaving loses
            // the run; otherwise the text is cleared.
            if (exitWarningText != null)
                exitWarningText.text = paused && _pause.ExitLosesRun
                    ? "Забег прервётся: герой погаснет, часть углей сгорит."
                    : "";
        }

        /// <summary>Из кнопки «Настройки»: панель с громкостью или обратно.</summary>
        public void ShowSettings(bool show)
        {
            // Without a settings panel the request is ignored and the flag is left unchanged.
            if (settingsPanel == null) return; // панели настроек нет — остаёмся в меню
            _settingsOpen = show;
            Apply();
        }

        private void Apply()
        {
            bool paused = _pause != null && _pause.IsPaused;
            // Outside a pause both panels are off, whatever the flag says.
            if (panel != null) panel.SetActive(paused && !_settingsOpen);
            if (settingsPanel != null) settingsPanel.SetActive(paused && _settingsOpen);
        }
    }
}
