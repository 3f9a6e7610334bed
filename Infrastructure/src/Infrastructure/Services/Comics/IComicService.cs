/*
 * Plays comics by ComicId, with an IsPlaying flag and an onFinished callback for each Play call.
 */
using Infrastructure.Configs;

namespace Infrastructure.Services.Comics
{
    public interface IComicService
    {
        bool IsPlaying { get; }
        bool Has(ComicId id);
        void Play(ComicId id, System.Action onFinished);
    }
}
