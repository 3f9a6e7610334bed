/*
 * A ScriptableObject of app-wide settings: fader and pause prefabs, scene names, the font for text
 * created in code, default volumes, the save file name and testing flags. It contains no logic;
 * other code reads its fields.
 */
using Gameplay.UI;
using TMPro;
using UnityEngine;

namespace Infrastructure.Configs
{
    /// <summary>
    /// Настройки приложения: переходы, сцены, шрифт, звук по умолчанию,
    /// пауза, файл сохранения и флаги для тестирования.
    /// </summary>
    [CreateAssetMenu(fileName = "GameConfig", menuName = "Configs/Game Config")]
    public class GameConfig : ScriptableObject
    {
        [Header("Переходы")]
        [Tooltip("Префаб чёрной панели затемнения (свой Canvas + ScreenFaderView). Создаётся сам при запуске")]
        public ScreenFaderView FaderPrefab;

        /// <summary>
        /// Scenes are referenced by plain strings, so a renamed scene is not caught at compile
        /// time.
        /// </summary>
        [Header("Сцены (имена из Build Settings)")]
        public string MainMenuScene = "MainMenu";
        [Tooltip("Деревня")]
        public string GameScene = "Game";
        public string DungeonScene = "Dungeon";

        [Header("Шрифт")]
        [Tooltip("Шрифт игры для текста, который создаётся кодом: числа урона, «+1 уголь» и т.п.")]
        public TMP_FontAsset UiFont;

        [Header("Звук по умолчанию")]
        [Range(0f, 1f)] public float DefaultMusicVolume = 0.7f;
        [Range(0f, 1f)] public float DefaultSfxVolume = 1f;
        [Range(0f, 1f)] public float DefaultVoiceVolume = 1f;

        [Header("Пауза")]
        [Tooltip("Префаб окна паузы (свой Canvas + PauseMenuView). Создаётся сам при запуске")]
        public PauseMenuView PauseMenuPrefab;

        [Header("Сохранения")]
        public string SaveFileName = "save.json";

        /// <summary>
        /// Both testing flags default to false on a new asset.
        /// </summary>
        [Header("Тестирование (выключить перед сборкой!)")]
        [Tooltip("Бесконечное пламя (переходы, удары, приёмы и ловушки не отнимают огонь) и бесконечные угли (покупки бесплатные)")]
        public bool GodMode;

        [Tooltip("Огромный урон: Удар и приёмы убивают любого врага, включая босса, с одного раза")]
        public bool OneHitKill;
    }
}
