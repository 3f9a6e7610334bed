using System;
using System.Collections.Generic;

namespace Infrastructure.Services.SaveLoad
{
    /// <summary>
    /// Public fields and lists only, as JsonUtility serializes them. Ids are stored as enum name
    /// strings.
    /// </summary>
    [Serializable]
    public class SaveData
    {
        public ProgressData Progress = new ProgressData();
        public SettingsData Settings = new SettingsData();
    }

    [Serializable]
    public class ProgressData
    {
        /// <summary>
        /// Была ли у игрока хоть одна сессия.
        /// </summary>
        public bool HasStarted;
        public int Embers;
        public bool BossDefeated;
        /// <summary>Эпилог проигран.</summary>
        public bool EpilogueSeen;
        public long LastIncomeTicks;

        /// <summary>
        /// Колода уже инициализирована при первом обращении к ней.
        /// </summary>
        public bool LoadoutInitialized;
        public int HearthClicks;

        /// <summary>Однократные подсказки управления, которые уже видели.</summary>
        public List<string> SeenTips = new List<string>();

        /// <summary>
        /// Id/level pairs in a list rather than a dictionary, since JsonUtility cannot serialize
        /// dictionaries.
        /// </summary>
        public List<UpgradeLevel> Upgrades = new List<UpgradeLevel>();
        public List<string> LearnedSkills = new List<string>();
        public List<string> Loadout = new List<string>();
    }

    [Serializable]
    public class UpgradeLevel
    {
        public string Id;
        public int Level;
    }

    [Serializable]
    public class SettingsData
    {
        /// <summary>
        /// -1 marks a volume that was never set, like Fullscreen.
        /// </summary>
        public float MusicVolume = -1f;
        public float SfxVolume = -1f;
        public float VoiceVolume = -1f;

        /// <summary>-1 — первый запуск, переключатель экрана читает состояние окна.</summary>
        public int Fullscreen = -1;
    }
}
