/*
 * Identifies comics for IComicService.Has and Play: an intro and an ending.
 */
namespace Infrastructure.Configs
{
    /// <summary>Какой комикс.</summary>
    public enum ComicId
    {
        Intro,
        Ending
    }
}
