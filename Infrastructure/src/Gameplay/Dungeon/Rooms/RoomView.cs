/*
 * Prefab-side description of one room layout. It declares which RoomType the prefab depicts and
 * holds the background renderer, the hero spawn point and an ordered list of enemy spawn points.
 * Right after instantiation, Setup records the node and swaps in the chosen background sprite.
 * Reset and OnDrawGizmos only help set the prefab up in the editor.
 */
using System.Collections.Generic;
using Core.Dungeon;
using UnityEngine;

namespace Gameplay.Dungeon.Rooms
{
    /// <summary>Компоновка комнаты: фон и точки появления. Один префаб на тип комнаты,
    /// спрайт фона в нём — заглушка, заменяется при показе комнаты.</summary>
    public class RoomView : MonoBehaviour
    {
        [Tooltip("Какой тип комнаты этот префаб изображает")]
        [SerializeField] private RoomType type = RoomType.Fight;
        [Tooltip("SpriteRenderer фона. Спрайт в нём — заглушка, при показе заменяется случайным из RoomsConfig")]
        [SerializeField] private SpriteRenderer background;
        [Tooltip("Точка, куда ставится герой")]
        [SerializeField] private Transform playerSpawn;
        [Tooltip("Точки под врагов по порядку: первый враг — в первую, второй — во вторую. У босса одна точка")]
        [SerializeField] private List<Transform> enemySpawns = new();

        /// <summary>
        /// Fixed in the prefab and independent of the node passed to Setup, so the two can
        /// disagree.
        /// </summary>
        public RoomType Type => type;
        public Core.Dungeon.FloorNode Node { get; private set; }
        public Transform PlayerSpawn => playerSpawn;
        public IReadOnlyList<Transform> EnemySpawns => enemySpawns;

        /// <summary>Заполняет комнату по узлу — вызывается сразу после создания префаба.</summary>
        public void Setup(Core.Dungeon.FloorNode node, Sprite backgroundSprite)
        {
            Node = node;
            // Without a new sprite, the placeholder in the prefab stays visible.
            if (background != null && backgroundSprite != null)
                background.sprite = backgroundSprite;
        }

        private void Reset()
        {
            // Unity calls Reset when the component is added or reset in the Inspector.
            // GetComponentInChildren also checks this object itself, so the first SpriteRenderer
            // found becomes the background.
            background = GetComponentInChildren<SpriteRenderer>();
        }

        private void OnDrawGizmos()
        {
            if (playerSpawn != null)
            {
                // The hero spawn is drawn as a sphere of radius 0.4, and enemy spawns as grey
                // cubes of size 0.8. Empty entries in the enemy list are skipped.
                Gizmos.color = new Color(1f, 0.48f, 0.1f);
                Gizmos.DrawWireSphere(playerSpawn.position, 0.4f);
            }
            Gizmos.color = Color.gray;
            foreach (Transform spawn in enemySpawns)
                if (spawn != null) Gizmos.DrawWireCube(spawn.position, Vector3.one * 0.8f);
        }
    }
}
