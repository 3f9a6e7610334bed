/*
 * Editor-created asset of lighting settings: a bloom switch with intensity, threshold, scatter and
 * tint, plus an ambient colour with separate strengths for the village and the dungeon.
 */
using UnityEngine;

namespace Infrastructure.Configs
{
    [CreateAssetMenu(fileName = "LightingConfig", menuName = "Configs/Lighting")]
    public class LightingConfig : ScriptableObject
    {
        [Header("Свечение (Bloom)")]
        public bool Bloom = false;
        [Tooltip("Сила свечения")]
        [Min(0f)] public float BloomIntensity = 1.2f;
        [Tooltip("С какой яркости начинает светиться (меньше — светится больше)")]
        [Min(0f)] public float BloomThreshold = 0.85f;
        [Tooltip("Насколько широко расплывается свечение")]
        [Range(0f, 1f)] public float BloomScatter = 0.7f;
        public Color BloomTint = new Color32(255, 176, 112, 255);

        [Header("Общий свет (если в сцене нет Global Light 2D)")]
        [Tooltip("Цвет темноты: холодный, чтобы тёплый огонь выделялся")]
        public Color AmbientColor = new Color32(140, 150, 180, 255);
        /// <summary>
        /// By default the village ambient is darker than the dungeon's, 0.25 against 0.35.
        /// </summary>
        [Min(0f)] public float VillageAmbient = 0.25f;
        [Min(0f)] public float DungeonAmbient = 0.35f;
    }
}
