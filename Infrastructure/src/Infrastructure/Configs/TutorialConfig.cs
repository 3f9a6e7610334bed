/*
 * Editor-created tutorial settings: a switch for narrator hints, how long a highlight blinks, and
 * one narrator line per tutorial tip, with default texts for twelve tips. Each line can also carry
 * a plain instruction shown under it and a voice clip; the defaults set neither. Find returns the
 * first line for a tip, or null when none matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Infrastructure.Configs
{
    [CreateAssetMenu(fileName = "TutorialConfig", menuName = "Configs/Tutorial Config")]
    public class TutorialConfig : ScriptableObject
    {
        [Tooltip("Выключи, чтобы рассказчик не давал подсказок")]
        public bool Enabled = true;

        [Tooltip("Сколько секунд мигает подсветка, если игрок не нажал (0 — пока не нажмёт)")]
        [Min(0f)] public float HighlightSeconds = 10f;

        /// <summary>
        /// These defaults reach only newly created assets; Unity loads the saved list over them, so
        /// editing this code does not change existing assets.
        /// </summary>
        public List<Line> Lines = new List<Line>
        {
            new Line { Tip = TutorialTip.VillageIntro, Text = "«Последний очаг ещё дышит. Всё, что ты вынесешь из темноты, он обратит в силу»." },
            new Line { Tip = TutorialTip.LoadoutIntro, Text = "«Старые мастера учили многому. Но во тьму берут лишь то, что умещается в руках»." },
            new Line { Tip = TutorialTip.UpgradeAffordable, Text = "«Угли можно сжечь сразу. А можно отдать очагу — и он будет тлеть, даже когда тебя нет»." },
            new Line { Tip = TutorialTip.AfterFirstDeath, Text = "«Огонь вернулся к очагу. Но не весь — темнота всегда берёт свою долю»." },
            new Line { Tip = TutorialTip.MapIntro, Text = "«Каждый шаг по этим коридорам стоит огня. Подземелье берёт плату за дорогу»." },
            new Line { Tip = TutorialTip.FirstFight, Text = "«Тени не умеют скрывать намерений. Смотри, что они задумали, — и отвечай раньше»." },
            new Line { Tip = TutorialTip.FirstCharge, Text = "«Он набирает дыхание. Тот, кто встретит такой удар открытым, уже не встанет»." },
            new Line { Tip = TutorialTip.FirstSteal, Text = "«Мотылёк не дерётся. Он пьёт. Чем дольше он жив, тем тусклее ты»." },
            new Line { Tip = TutorialTip.FirstChest, Text = "«Глубина платит щедрее. Но и дорога назад становится длиннее»." },
            new Line { Tip = TutorialTip.FirstTrap, Text = "«Не каждая дверь ведёт к добыче. Некоторые просто ждут»." },
            new Line { Tip = TutorialTip.FirstRest, Text = "«Здесь можно развести огонь. Пламя за угли — сделка старше этих стен»." },
            new Line { Tip = TutorialTip.FirstStairs, Text = "«Ниже — богаче. Но каждый пролёт уводит тебя дальше от очага»." }
        };

        /// <summary>
        /// Linear lookup: a tip whose line was removed in the inspector yields null, so callers
        /// must handle that case.
        /// </summary>
        public Line Find(TutorialTip tip) => Lines.FirstOrDefault(l => l.Tip == tip);

        [System.Serializable]
        public class Line
        {
            public TutorialTip Tip;
            [TextArea] public string Text;
            [Tooltip("Что сделать игроку — простыми словами, строкой под репликой")]
            [TextArea] public string Instruction;
            [Tooltip("Озвучка реплики (необязательно)")]
            public AudioClip Voice;
        }
    }
}
