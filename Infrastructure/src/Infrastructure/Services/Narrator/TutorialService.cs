using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Configs;
using Infrastructure.Services.SaveLoad;
using UnityEngine;

namespace Infrastructure.Services.Narrator
{
    /// <summary>Реализация <see cref="ITutorialService"/>: разовые подсказки через рассказчика. Подсветка подсказки
    /// загорается, когда её реплика показана, и гаснет по истечении HighlightSeconds или по завершении шага.</summary>
    public class TutorialService : ITutorialService
    {
        private readonly TutorialConfig _config;
        private readonly INarrator _narrator;
        private readonly ISaveService _save;
        /// <summary>
        /// The stored value is Time.unscaledTime at show, so timing keeps running while timeScale
        /// is 0.
        /// </summary>
        private readonly Dictionary<TutorialTip, float> _active = new Dictionary<TutorialTip, float>(); // подсказка → время показа
        private readonly HashSet<TutorialTip> _waiting = new HashSet<TutorialTip>(); // ждут показа своей реплики
        /// <summary>
        /// Entries are never removed, so a tip done early never lights up, even if its line shows
        /// later.
        /// </summary>
        private readonly HashSet<TutorialTip> _doneEarly = new HashSet<TutorialTip>(); // выполнены до показа реплики

        public TutorialService(TutorialConfig config, INarrator narrator, ISaveService save)
        {
            _config = config;
            _narrator = narrator;
            _save = save;
            _narrator.Shown += OnLineShown;
            _narrator.Interrupted += OnInterrupted;
        }

        /// <summary>Показ реплик прерван: ожидание и подсветки сбрасываются.</summary>
        private void OnInterrupted()
        {
            _waiting.Clear();
            // Keys are copied with ToList because removing while enumerating a Dictionary throws.
            // Each dropped tip raises Changed so its highlight turns off.
            foreach (TutorialTip dropped in _active.Keys.ToList())
            {
                _active.Remove(dropped);
                Changed?.Invoke(dropped);
            }
        }

        public event Action<TutorialTip> Changed;

        public bool WasShown(TutorialTip tip) => _save.Data.Progress.SeenTips.Contains(tip.ToString());

        /// <summary>
        /// Expiry raises no event, so readers must poll. Example: HighlightSeconds 5 and shown at
        /// 10.0 means active until 15.0.
        /// </summary>
        public bool IsActive(TutorialTip tip) =>
            _active.TryGetValue(tip, out float started)
            && (_config.HighlightSeconds <= 0f || Time.unscaledTime - started < _config.HighlightSeconds); // 0 — без ограничения по времени

        public float SecondsSinceShown(TutorialTip tip) =>
            _active.TryGetValue(tip, out float started) ? Time.unscaledTime - started : float.MaxValue;

        public void Show(TutorialTip tip)
        {
            if (!_config.Enabled || WasShown(tip))
                return;
            TutorialConfig.Line line = _config.Find(tip);
            // && binds tighter than ||. The tip is skipped only when the line is null or both Text
            // and Instruction are empty.
            if (line == null || string.IsNullOrEmpty(line.Text) && string.IsNullOrEmpty(line.Instruction))
                return; // подсказка не написана
            if (!_narrator.HasView)
                return; // реплику некому показать

            // «Видели» отмечаем сразу, чтобы подсказку не показать повторно
            _save.Data.Progress.SeenTips.Add(tip.ToString());
            _save.Save();
            _waiting.Add(tip); // подсветка загорится при показе реплики (OnLineShown)

            // Без текста инструкция идёт репликой, иначе — подсказкой под ней
            _narrator.SayText(string.IsNullOrEmpty(line.Text) ? line.Instruction : line.Text, line.Voice,
                              string.IsNullOrEmpty(line.Text) ? null : line.Instruction, tip.ToString());
        }

        private void OnLineShown(string tag)
        {
            // The tag is the tip name, parsed back here. Remove means a tip lights up once per
            // Show.
            if (!Enum.TryParse(tag, out TutorialTip tip) || !_waiting.Remove(tip))
                return; // не реплика подсказки или её не ждали
            if (_doneEarly.Contains(tip))
                return; // шаг уже выполнен
            // Only one tip is lit at a time, so older highlights go out first.
            foreach (TutorialTip stale in _active.Keys.ToList())
            {
                _active.Remove(stale);
                Changed?.Invoke(stale);
            }
            _active[tip] = Time.unscaledTime;
            Changed?.Invoke(tip);
        }

        public void MarkDoneEarly(TutorialTip tip) => _doneEarly.Add(tip);

        public void Complete(TutorialTip tip, bool dismissLine = true)
        {
            // In this branch the narrator line stays on screen.
            if (!dismissLine)
            {
                // Шаг выполнен до показа реплики: гасим подсветку и запоминаем, чтобы реплика её не зажгла
                if (_active.Remove(tip))
                    Changed?.Invoke(tip);
                _waiting.Remove(tip);
                _doneEarly.Add(tip);
                return;
            }

            _narrator.Dismiss(tip.ToString()); // шаг выполнен — реплику убираем
            bool wasWaiting = _waiting.Remove(tip);
            // Changed fires when the tip was lit or was still waiting for its line.
            if (_active.Remove(tip) | wasWaiting)
                Changed?.Invoke(tip);
        }
    }
}
