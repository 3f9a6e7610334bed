using Core.Dungeon;

namespace Infrastructure.Services.Run
{
    public interface IRunService
    {
        DungeonRun Current { get; }
        RunResult LastResult { get; }

        /// <summary>Результат забега ещё не показан на экране.</summary>
        bool HasUnseenResult { get; }

        /// <summary>
        /// StartRun returns the new run, which Current then exposes.
        /// </summary>
        DungeonRun StartRun();

        /// <summary>Вызывается после показа награды/поражения.</summary>
        void MarkResultSeen();
    }
}
