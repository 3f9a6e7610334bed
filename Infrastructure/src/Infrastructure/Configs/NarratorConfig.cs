/*
 * Editor-created asset of narrator settings: the view prefab, how long a line stays on screen, and
 * the spoken lines keyed by narrator event, with default texts for six events. Find returns the
 * first line registered for an event, so with duplicates only the earliest counts. It returns null
 * when an event has no line.
 */
using System.Collections.Generic;
using System.Linq;
using Gameplay.UI;
using UnityEngine;

namespace Infrastructure.Configs
{
    [CreateAssetMenuAttribute(fileName = "NarratorConfig", menuName = "Configs/Narrator Config")]
    public class NarratorConfig : ScriptableObject
    {
        [Tooltip("Префаб строки рассказчика (со своим Canvas и компонентом NarratorView). Создаётся сам один раз при запуске игры и живёт во всех сценах — в сцены его класть не нужно")]
        public NarratorView ViewPrefab;

        [Tooltip("Сколько секунд реплика висит на экране")]
        [Min(0.5f)] public float DisplaySeconds = 4f;

        /// <summary>
        /// The initializer only fills newly created assets; Unity loads a saved asset's list over
        /// these defaults.
        /// </summary>
        public List<Line> Lines = new List<Line>
        {
            new Line { Event = NarratorEvent.RunStart, Text = "«Очаг ещё тёплый. Это хорошо. Это ненадолго»." },
            new Line { Event = NarratorEvent.NewDepth, Text = "«Ниже ходы другие. Подземелье не помнит дорогу, которой ты прошёл»." },
            new Line { Event = NarratorEvent.LowFlame, Text = "«Темнота подходит ближе. Она любопытна»." },
            new Line { Event = NarratorEvent.Return, Text = "«Он вернулся. Живой огонь всегда возвращается к очагу»." },
            new Line { Event = NarratorEvent.Death, Text = "«Огонь погас. Очаг забрал то, что мог»." },
            new Line { Event = NarratorEvent.BossDefeated, Text = "«Гасильщик тоже погас. Впервые за долгое время в мире стало светлее»." }
        };

        public Line Find(NarratorEvent e) => Lines.FirstOrDefault(l => l.Event == e);

        [System.Serializable]
        public class Line
        {
            public NarratorEvent Event;
            [TextArea] public string Text;
            [Tooltip("Озвучка реплики (необязательно)")]
            public AudioClip Voice;
        }
    }
}
