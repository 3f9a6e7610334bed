/*
 * Wires the attached Button to GoBack. GoBack closes settings in the nearest enclosing pause
 * panel; without one it shows the main-menu wheel, then falls back to entering MainMenuState, and
 * logs an error if none of these is available.
 */
using Gameplay.UI;
using Infrastructure.StateMachine;
using Infrastructure.StateMachine.States;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Кнопка «Назад» в панелях: в меню паузы закрывает настройки,
/// в главном меню возвращает на колесо.
/// </summary>
[RequireComponent(typeof(Button))]
public class BackButton : MonoBehaviour
{
    private GameStateMachine _stateMachine;
    private MainMenuScreens _screens;

    /// <summary>
    /// MainMenuScreens is optional, so outside the main menu scene _screens stays null and GoBack
    /// falls through to the state machine.
    /// </summary>
    [Inject]
    public void Construct(GameStateMachine stateMachine, [InjectOptional] MainMenuScreens screens)
    {
        _stateMachine = stateMachine;
        _screens = screens;
    }

    private void Awake()
    {
        Button button = GetComponent<Button>();
        // Removing first leaves a single runtime registration of GoBack.
        button.onClick.RemoveListener(GoBack);
        button.onClick.AddListener(GoBack);
    }

    public void GoBack()
    {
        // Сначала ближайшая панель паузы, затем экраны главного меню.
        PauseMenuView pause = GetComponentInParent<PauseMenuView>(true);
        if (pause != null)
        {
            pause.ShowSettings(false);
        }
        else if (_screens != null)
        {
            _screens.ShowMain();
        }
        else if (_stateMachine != null)
        {
            _stateMachine.Enter<MainMenuState>();
        }
        else
        {
            Debug.LogError("BackButton: в сцене нет SceneContext.", this);
        }
    }
}
