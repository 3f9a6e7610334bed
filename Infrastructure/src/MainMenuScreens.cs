/*
 * Keeps at most one of the main screen, the about panel and the settings panel active. Awake
 * resolves the main screen and starts on it, and ShowAbout and ShowSettings switch panels. Update
 * returns to the main screen when the input service reports Back while a panel is open.
 */
using Infrastructure.Services.Input;
using UnityEngine;
using Zenject;

/// <summary>
/// Переключение экранов главного меню: колесо / об игре / настройки.
/// По «назад» возвращается на колесо.
/// </summary>
public class MainMenuScreens : MonoBehaviour
{
    [Tooltip("Что скрывать, пока открыта панель. Если пусто — объект с WheelMenu.")]
    [SerializeField] private GameObject mainScreen;
    [SerializeField] private GameObject aboutPanel;
    [SerializeField] private GameObject settingsPanel;

    private IInputService _input;

    /// <summary>
    /// True when either assigned panel is active. &amp;&amp; binds tighter than ||, so each null
    /// check guards only its own panel.
    /// </summary>
    public bool IsPanelOpen =>
        aboutPanel != null && aboutPanel.activeSelf ||
        settingsPanel != null && settingsPanel.activeSelf;

    [Inject]
    public void Construct(IInputService input)
    {
        _input = input;
    }

    private void Awake()
    {
        if (mainScreen == null)
        {
            // Passing true also finds a WheelMenu on an inactive child.
            WheelMenu wheel = GetComponentInChildren<WheelMenu>(true);
            if (wheel != null)
            {
                mainScreen = wheel.gameObject;
            }
        }

        ShowMain();
    }

    private void Update()
    {
        if (IsPanelOpen && _input != null && _input.BackPressed)
        {
            ShowMain();
        }
    }

    public void ShowMain()
    {
        Show(mainScreen);
    }

    public void ShowAbout()
    {
        Show(aboutPanel, nameof(aboutPanel));
    }

    public void ShowSettings()
    {
        Show(settingsPanel, nameof(settingsPanel));
    }

    private void Show(GameObject screen, string fieldName = null)
    {
        // ShowMain passes no field name, so a missing main screen is not warned about and simply
        // leaves both panels hidden.
        if (screen == null && fieldName != null)
        {
            Debug.LogWarning($"MainMenuScreens: поле {fieldName} не назначено в инспекторе.");
            return;
        }

        SetActive(mainScreen, screen == mainScreen);
        SetActive(aboutPanel, screen == aboutPanel);
        SetActive(settingsPanel, screen == settingsPanel);
    }

    private static void SetActive(GameObject go, bool active)
    {
        if (go != null && go.activeSelf != active)
        {
            go.SetActive(active);
        }
    }
}
