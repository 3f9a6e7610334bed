/*
 * Names the moments INarrator reacts to through Say, SayOnce, Line and Voice.
 */
namespace Infrastructure.Configs
{
    /// <summary>Событие рассказчика.</summary>
    public enum NarratorEvent
    {
        RunStart,
        NewDepth,
        LowFlame,
        Return,
        Death,
        BossDefeated
    }
}
