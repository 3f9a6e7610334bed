namespace Infrastructure.Services.Pause
{
    /// <summary>
    /// Пауза и паузное меню.
    /// </summary>
    public interface IPauseService
    {
        bool IsPaused { get; }

        /// <summary>Можно ли сейчас поставить паузу.</summary>
        bool CanPause { get; }

        /// <summary>Выход в меню теряет текущий забег.</summary>
        bool ExitLosesRun { get; }

        /// <summary>
        /// Toggle switches between the Pause and Resume states.
        /// </summary>
        void Toggle();
        void Pause();
        void Resume();

        void ExitToMainMenu();
    }
}
