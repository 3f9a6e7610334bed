/*
 * Maps a MenuAction chosen on the wheel to its effect: starting a fresh save and playing the intro
 * comic, resuming into the village, opening the about or settings panel through MainMenuScreens,
 * or quitting. Its IsBusy flag comes from the comic service, and WheelMenu checks it to ignore
 * input while a comic plays.
 */
using System;
using Infrastructure.Configs;
using Infrastructure.Services.Comics;
using Infrastructure.Services.SaveLoad;
using Infrastructure.StateMachine;
using Infrastructure.StateMachine.States;
using UnityEngine;
using Zenject;

public class MenuActionHandler
{
    private readonly GameStateMachine _stateMachine;
    private readonly ISaveService _saveService;
    private readonly MainMenuScreens _screens;
    private readonly IComicService _comics;

    /// <summary>
    /// MainMenuScreens is optional; when it is missing, About and Settings only log a warning.
    /// </summary>
    public MenuActionHandler(GameStateMachine stateMachine, ISaveService saveService,
        IComicService comics, [InjectOptional] MainMenuScreens screens)
    {
        _stateMachine = stateMachine;
        _saveService = saveService;
        _comics = comics;
        _screens = screens;
    }

    // Пока комикс идёт, WheelMenu не принимает ввод
    public bool IsBusy => _comics.IsPlaying;

    public void Execute(MenuAction action)
    {
        switch (action)
        {
            case MenuAction.NewGame:
                // Progress is reset, marked as started and saved before the comic plays. The
                // village state is entered only from the comic's completion callback, so the new
                // save has already been written by then.
                _saveService.ResetProgress();
                _saveService.Data.Progress.HasStarted = true;
                _saveService.Save();
                _comics.Play(ComicId.Intro, () => _stateMachine.Enter<VillageState>());
                break;
            case MenuAction.Continue:
                // Without saved progress, Continue does nothing beyond a log message.
                if (!_saveService.HasProgress) {
                    Debug.Log("Продолжить: сохранения нет."); break;
                }
                _stateMachine.Enter<VillageState>();
                break;
            case MenuAction.About:
                if (_screens != null)
                {
                    _screens.ShowAbout();
                }
                else
                {
                    Debug.LogWarning("Нет MainMenuScreens в сцене меню.");
                }
                break;
            case MenuAction.Settings:
                if (_screens != null)
                {
                    _screens.ShowSettings();
                }
                else
                {
                    Debug.LogWarning("Нет MainMenuScreens в сцене меню.");
                }
                break;
            case MenuAction.Quit:
                Application.Quit(); break;
            default:
                Debug.LogWarning($"Неизвестное действие меню: {action}");
                break;
        }
    }
}
