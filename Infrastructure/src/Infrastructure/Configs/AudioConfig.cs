/*
 * A ScriptableObject asset that holds the clips and volume for every sound effect, music track and
 * ambience loop, plus the fade times for music and ambience. Code looks entries up through the
 * three Get overloads by enum value. In the editor, OnValidate runs Sync on each list in turn.
 * Sync adds an entry for every enum value that is missing, sorts the list by the enum's numeric
 * value and rewrites each Name from the matching label function. So once the asset has been
 * validated, each list has at least one entry per enum value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Services.Audio;
using UnityEngine;

namespace Infrastructure.Configs
{
    /// <summary>
    /// Звуки, музыка и фоновые петли игры: для каждого значения enum — клипы
    /// и громкость. Списки сами дополняются недостающими значениями,
    /// упорядочиваются по enum и подписываются.
    /// </summary>
    [CreateAssetMenu(fileName = "AudioConfig", menuName = "Configs/Audio")]
    public class AudioConfig : ScriptableObject
    {
        [Serializable]
        public class SfxEntry
        {
            [Tooltip("Подпись, ставится сама")]
            public string Name;
            public Sfx Id;
            [Tooltip("Несколько файлов — каждый раз играет случайный")]
            public AudioClip[] Clips = Array.Empty<AudioClip>();
            [Range(0f, 1f)] public float Volume = 1f;
        }

        [Serializable]
        public class MusicEntry
        {
            [Tooltip("Подпись, ставится сама")]
            public string Name;
            public Music Id;
            public AudioClip Clip;
            [Range(0f, 1f)] public float Volume = 1f;
        }

        [Serializable]
        public class AmbienceEntry
        {
            [Tooltip("Подпись, ставится сама")]
            public string Name;
            public Ambience Id;
            public AudioClip Clip;
            [Range(0f, 1f)] public float Volume = 1f;
        }

        [Tooltip("Сколько секунд одна музыка плавно сменяет другую")]
        [Min(0)] public float MusicFadeSeconds = 1f;

        [Tooltip("Сколько секунд фоновая петля плавно появляется и затихает")]
        [Min(0)] public float AmbienceFadeSeconds = 1f;

        public List<SfxEntry> Sounds = new List<SfxEntry>();
        public List<MusicEntry> Musics = new List<MusicEntry>();
        public List<AmbienceEntry> Ambiences = new List<AmbienceEntry>();

        /// <summary>
        /// Each lookup returns the first entry with that id, so any later duplicate is never
        /// returned. It returns null when no entry matches, for example if the lists were filled
        /// before a new enum value was added and the asset has not been validated since.
        /// </summary>
        public SfxEntry Get(Sfx id) => Sounds.FirstOrDefault(e => e.Id == id);
        public MusicEntry Get(Music id) => Musics.FirstOrDefault(e => e.Id == id);
        public AmbienceEntry Get(Ambience id) => Ambiences.FirstOrDefault(e => e.Id == id);

        /// <summary>
        /// Unity calls OnValidate in the editor when the asset is loaded or changed in the
        /// inspector, which keeps the lists in step with the enums without any manual editing.
        /// </summary>
        private void OnValidate()
        {
            Sync(Sounds, e => e.Id, id => new SfxEntry { Id = id }, (e, n) => e.Name = n, SfxName);
            Sync(Musics, e => e.Id, id => new MusicEntry { Id = id }, (e, n) => e.Name = n, MusicName);
            Sync(Ambiences, e => e.Id, id => new AmbienceEntry { Id = id }, (e, n) => e.Name = n, AmbienceName);
        }

        /// <summary>
        /// Дописывает в список недостающие значения enum, сортирует записи
        /// по значению enum и обновляет подписи.
        /// </summary>
        private static void Sync<TEntry, TId>(List<TEntry> list,
            Func<TEntry, TId> id, Func<TId, TEntry> create, Action<TEntry, string> setName, Func<TId, string> name)
            where TId : struct, Enum
        {
            // Sync only adds values that are missing. Existing entries, including duplicates, are
            // left in place. Example: if Musics holds only Menu and Fight, it appends Village,
            // Dungeon, BossFight and Rest.
            foreach (TId value in Enum.GetValues(typeof(TId)))
                if (!list.Any(e => id(e).Equals(value))) list.Add(create(value));

            // The entries are sorted by the enum's underlying integer, so the inspector shows them
            // in declaration order when the values are sequential. The relative order of entries
            // that share an id is not guaranteed to be kept.
            list.Sort((a, b) => Convert.ToInt32(id(a)).CompareTo(Convert.ToInt32(id(b))));

            // Name is overwritten every time, so any label typed by hand is replaced on the next
            // validation.
            foreach (TEntry e in list) setName(e, name(id(e)));
        }

        /// <summary>
        /// Any value that has no label here falls back to the enum identifier from ToString.
        /// MusicName and AmbienceName work the same way.
        /// </summary>
        private static string SfxName(Sfx id) => id switch
        {
            Sfx.ButtonClick => "Интерфейс: нажатие на кнопку",
            Sfx.Denied => "Интерфейс: недоступное действие",
            Sfx.HearthClick => "Деревня: клик по очагу",
            Sfx.UpgradeBought => "Деревня: покупка улучшения / приёма",
            Sfx.RunResult => "Деревня: итог забега (блокнот)",
            Sfx.CorridorSteps => "Подземелье: шаги по коридору",
            Sfx.ChestOpen => "Подземелье: сундук открыт",
            Sfx.TrapTriggered => "Подземелье: ловушка",
            Sfx.RestFire => "Подземелье: разжечь костёр",
            Sfx.StairsSteps => "Подземелье: шаги по лестнице",
            Sfx.HeroStrike => "Герой: удар мечом",
            Sfx.HeroPowerStrike => "Герой: мощный удар",
            Sfx.HeroDefend => "Герой: защита (щит)",
            Sfx.HeroSkill => "Герой: приём",
            Sfx.HeroDamaged => "Герой: получил урон",
            Sfx.EnemyAttack => "Враг: удар",
            Sfx.EnemySteal => "Враг: кража пламени",
            Sfx.EnemyCharge => "Враг: зарядка удара",
            Sfx.EnemyHeavyAttack => "Враг: тяжёлый удар",
            Sfx.EnemyDeath => "Враг: смерть",
            Sfx.HeroDied => "Забег: герой погас",
            Sfx.BossDefeated => "Забег: победа над боссом",
            _ => id.ToString()
        };

        private static string MusicName(Music id) => id switch
        {
            Music.Menu => "Меню",
            Music.Village => "Деревня",
            Music.Dungeon => "Путешествие по подземелью",
            Music.Fight => "Бой",
            Music.BossFight => "Бой с боссом",
            Music.Rest => "Привал",
            _ => id.ToString()
        };

        private static string AmbienceName(Ambience id) => id switch
        {
            Ambience.HeartFlame => "Треск огня в груди (подземелье)",
            Ambience.LowFlame => "Сердцебиение при низком огне",
            Ambience.Dungeon => "Эмбиент подземелья",
            Ambience.Village => "Эмбиент деревни",
            _ => id.ToString()
        };
    }
}
