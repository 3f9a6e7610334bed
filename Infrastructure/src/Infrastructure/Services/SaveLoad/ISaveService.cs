/*
 * Owns the SaveData in memory, with Load, Save and ResetProgress operations.
 */
namespace Infrastructure.Services.SaveLoad
{
    public interface ISaveService
    {
        SaveData Data { get; }
        bool HasProgress { get; }

        void Load();
        void Save();
        void ResetProgress();
    }
}
