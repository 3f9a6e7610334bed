/*
 * Exposes a single fullscreen setting that can be read and changed.
 */
namespace Infrastructure.Services.Screen
{
    public interface IScreenSettings
    {
        bool Fullscreen { get; set; }
    }
}
