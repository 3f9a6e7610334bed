using System;
using Infrastructure.Configs;

namespace Infrastructure.Services.Narrator
{
    /// <summary>
    /// Обучение: подсказка — реплика (<see cref="INarrator"/>) плюс подсветка кнопок.
    /// </summary>
    public interface ITutorialService
    {
        /// <summary>Показать подсказку.</summary>
        void Show(TutorialTip tip);

        /// <summary>Показывалась ли уже эта подсказка.</summary>
        bool WasShown(TutorialTip tip);
        /// <summary>
        /// IsActive is about the tip being up now. WasShown is about whether it was ever shown.
        /// </summary>
        bool IsActive(TutorialTip tip);

        /// <summary>Секунд с показа подсказки.</summary>
        float SecondsSinceShown(TutorialTip tip);

        /// <summary>Отметить подсказку сделанной.</summary>
        /// <param name="dismissLine">Сразу убрать реплику.</param>
        void Complete(TutorialTip tip, bool dismissLine = true);

        /// <summary>Помечает подсказку сделанной без показа.</summary>
        void MarkDoneEarly(TutorialTip tip);

        event Action<TutorialTip> Changed;
    }
}
