/*
 * Keeps the whole save in memory as one SaveData object and mirrors it to a JSON file under
 * Unity's persistent data path. The constructor builds the path from the config and loads at once,
 * so Data is filled before other services read it. Reads and writes log their exceptions and carry
 * on. A missing or unreadable file gives a fresh SaveData, and a failed write leaves the in-memory
 * data as it was.
 */
using System;
using System.IO;
using Infrastructure.Configs;
using UnityEngine;

namespace Infrastructure.Services.SaveLoad
{
    /// <summary>
    /// Сохранения в JSON-файл в persistentDataPath.
    /// </summary>
    public class JsonSaveService : ISaveService
    {
        private readonly string _path;

        public JsonSaveService(GameConfig config)
        {
            _path = Path.Combine(Application.persistentDataPath, config.SaveFileName);
            Load();
        }

        public SaveData Data { get; private set; } = new SaveData();

        public bool HasProgress => Data.Progress.HasStarted;

        public void Load()
        {
            if (!File.Exists(_path))
            {
                Data = new SaveData();
                return;
            }

            try
            {
                string json = File.ReadAllText(_path);
                // The null check keeps Data non-null whatever the file holds.
                Data = JsonUtility.FromJson<SaveData>(json) ?? new SaveData();
            }
            catch (Exception exception)
            {
                Debug.LogError(
                    $"JsonSaveService: не удалось прочитать {_path}, начинаем с чистого сохранения.\n{exception}"
                );
                Data = new SaveData();
            }
        }

        public void Save()
        {
            try
            {
                File.WriteAllText(_path, JsonUtility.ToJson(Data, true));
            }
            catch (Exception exception)
            {
                Debug.LogError($"JsonSaveService: не удалось записать {_path}.\n{exception}");
            }
        }

        public void ResetProgress()
        {
            // Only progress is wiped; Settings survive the reset and are written out at once.
            Data.Progress = new ProgressData();
            Save();
        }
    }
}
