using System;
using System.Collections.Generic;
using Infrastructure.Configs;
using Infrastructure.Services.Audio;
using Infrastructure.Services.SaveLoad;
using UnityEngine;

namespace Infrastructure.Services.Narrator
{
    /// <summary>Реплика рассказчика: текст, необязательная подсказка, метка и озвучка.</summary>
    public readonly struct NarratorLine
    {
        public NarratorLine(string text, string hint = null, string tag = null, AudioClip voice = null)
        {
            Text = text;
            Hint = hint;
            Tag = tag;
            Voice = voice;
        }

        public string Text { get; } // субтитры
        public string Hint { get; } // подсказка под репликой, не озвучивается
        public AudioClip Voice { get; } // запись; null — только текст
        public string Tag { get; } // метка, по которой подписчики узнают реплику
        public bool HasHint => !string.IsNullOrWhiteSpace(Hint);
    }

    /// <summary>Реализация <see cref="INarrator"/>: оглашает реплики подписчикам <see cref="Spoke"/>;
    /// пока рассказчика кто-то глушит, он молчит.</summary>
    public class NarratorService : INarrator
    {
        private readonly NarratorConfig _config;
        private readonly IAudioService _audio;
        private readonly ISaveService _save;
        /// <summary>
        /// The narrator speaks again only after every owner unmutes. An owner that mutes twice
        /// needs one Unmute, because a set holds it once.
        /// </summary>
        private readonly HashSet<object> _muters = new HashSet<object>(); // кто сейчас глушит рассказчика

        public NarratorService(NarratorConfig config, IAudioService audio, ISaveService save)
        {
            _config = config;
            _audio = audio;
            _save = save;
        }

        /// <summary>Реплику с меткой закрыли.</summary>
        public event Action<string> Dismissed;

        /// <summary>Реплику с меткой показали.</summary>
        public event Action<string> Shown;

        /// <summary>Показ реплик прерван.</summary>
        public event Action Interrupted;

        public void Interrupt()
        {
            Interrupted?.Invoke();
        }

        public void ReportShown(string tag)
        {
            // Null or empty tags are not reported, so subscribers never receive an untagged event.
            if (!string.IsNullOrEmpty(tag))
                Shown?.Invoke(tag);
        }

        public void Dismiss(string tag)
        {
            if (!string.IsNullOrEmpty(tag))
                Dismissed?.Invoke(tag);
        }

        /// <summary>Реплика события один раз за всё время: метка пишется в SeenTips. Если реплику некому показать,
        /// метка не пишется.</summary>
        public void SayOnce(NarratorEvent e)
        {
            // SeenTips also holds tutorial tip names, and the "Narrator." prefix keeps event tags
            // apart from them.
            string tag = "Narrator." + e;
            List<string> seen = _save.Data.Progress.SeenTips;
            // This is checked before marking. While muted or with no subscriber the event is not
            // recorded as seen, so it can play later.
            if (seen.Contains(tag) || !HasView)
                return;
            // Marked and saved before Say, so an event with no line in the config still counts as
            // seen.
            seen.Add(tag);
            _save.Save();
            Say(e);
        }

        /// <summary>Сколько реплика держится на экране.</summary>
        public float DisplaySeconds => _config.DisplaySeconds;

        /// <summary>Новая реплика для показа.</summary>
        public event Action<NarratorLine> Spoke;

        /// <summary>Есть подписчик на реплики и рассказчик не заглушён.</summary>
        public bool HasView => Spoke != null && !IsMuted;

        /// <summary>Пока кто-то глушит рассказчика (пауза, комикс) — реплики не оглашаются.</summary>
        public bool IsMuted => _muters.Count > 0;

        public void Mute(object owner)
        {
            // Null owners are ignored, since one could never be told apart when unmuting.
            if (owner != null)
                _muters.Add(owner);
        }

        public void Unmute(object owner) => _muters.Remove(owner);

        public void Say(NarratorEvent e)
        {
            NarratorConfig.Line line = _config.Find(e);
            if (line != null)
                SayText(line.Text, line.Voice);
        }

        public void SayText(string text, AudioClip voice = null, string hint = null, string tag = null)
        {
            if (string.IsNullOrEmpty(text))
                return; // пустую реплику не показываем
            if (IsMuted)
                return; // рассказчик заглушён
            // Say and SayText do no once-only check. That is done only in SayOnce.
            Spoke?.Invoke(new NarratorLine(text, hint, tag, voice));
        }

        /// <summary>Текст реплики события без показа.</summary>
        public string Line(NarratorEvent e) => _config.Find(e)?.Text ?? "";

        public AudioClip Voice(NarratorEvent e) => _config.Find(e)?.Voice;
    }
}
