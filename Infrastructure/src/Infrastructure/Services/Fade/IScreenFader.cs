/*
 * Fades the screen with callbacks for when it is dark; IsBusy reports a fade in progress.
 */
namespace Infrastructure.Services.Fade
{
    public interface IScreenFader
    {
        bool IsBusy { get; }
        void Transition(System.Action atDark);
        void FadeOut(System.Action onDark);
        void FadeIn();
    }
}
