/*
 * Shows the last run's summary in the village once. ShowIfUnseen asks IRunService for an unseen
 * result: if there is one, it fills the title and table and opens the panel; if not, it hides the
 * panel and calls back at once. While the panel is active, other narrator lines are muted. Closing
 * marks the result seen, stops the voice line, hides the panel and runs the stored callback at
 * most once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zenject;
using Infrastructure.Services.Run;
using Infrastructure.Services.Narrator;
using Infrastructure.Services.Audio;
using Infrastructure.Configs;
using Core.Dungeon;

namespace Gameplay.Village
{
	/// <summary>
	/// Итог последнего спуска (таблица + короткая реплика рассказчика): показывается в
	/// деревне, если итог ещё не видели.
	/// </summary>
	public class RunResultPanel : MonoBehaviour
	{
		[Tooltip("Заголовок — реплика рассказчика")]
		[SerializeField] private TMP_Text titleText;
		[Tooltip("Таблица итога")]
		[SerializeField] private TMP_Text bodyText;
		[SerializeField] private Button closeButton;

		private IRunService _runs;
		private INarrator _narrator;
		private IAudioService _audio;
		private Action _onClosed;

		[Inject]
		public void Construct(IRunService runs, INarrator narrator, IAudioService audio)
		{
			_audio = audio;
			_runs = runs;
			_narrator = narrator;
		}

		/// <summary>
		/// Показать итог, если его ещё не видели. Если показывать нечего — onClosed
		/// сразу (деревня разблокируется), иначе — по закрытию окна.
		/// </summary>
		public void ShowIfUnseen(Action onClosed = null)
		{
			_onClosed = onClosed;
			if (_runs.HasUnseenResult && _runs.LastResult != null)
				Show(_runs.LastResult);
			else
			{
				gameObject.SetActive(false);
				InvokeClosed();
			}
		}

		private void Show(RunResult result)
		{
			// Removing before adding keeps a single Close listener, however many times Show runs.
			closeButton.onClick.RemoveListener(Close);
			closeButton.onClick.AddListener(Close);

			if (titleText != null)
				titleText.text = _narrator.Line(LineFor(result.Status));

			if (bodyText != null)
			{
				string text = $"Глубина: {result.Depth}\n"
				              + $"Комнат пройдено: {result.RoomsCleared}\n"
				              + $"Углей добыто: {result.EmbersCollected}\n";
				// The lost-embers row appears only for a death. Other statuses go straight to the
				// kept total.
				if (result.Status == RunStatus.Dead)
					text += $"Потеряно при смерти: {result.EmbersLost}\n";
				text += $"Принесено в деревню: {result.EmbersKept}";
				bodyText.text = text;
			}

			gameObject.SetActive(true);
			_narrator.Mute(this);
			_audio.Play(Sfx.RunResult);
			_audio.PlayVoice(_narrator.Voice(LineFor(result.Status)));
		}

		// пока окно открыто, остальные реплики рассказчика молчат
		private void OnEnable()
		{
			// Null-conditional in case the object is enabled before Construct has run.
			_narrator?.Mute(this);
		}

		private void OnDisable()
		{
			_narrator?.Unmute(this);
		}

		private void Close()
		{
			_runs.MarkResultSeen();
			// оборвать реплику итога при закрытии
			_audio.StopVoice();
			gameObject.SetActive(false);
			InvokeClosed();
		}

		private void InvokeClosed()
		{
			// The field is cleared before invoking, so the callback runs at most once even if it
			// reopens or closes the panel.
			Action action = _onClosed;
			_onClosed = null;
			action?.Invoke();
		}

		/// <summary>
		/// The title line and the voice clip use the same event: Dead maps to Death, Victory to
		/// BossDefeated, and any other status to Return.
		/// </summary>
		private static NarratorEvent LineFor(RunStatus status) => status switch
		{
			RunStatus.Dead => NarratorEvent.Death,
			RunStatus.Victory => NarratorEvent.BossDefeated,
			_ => NarratorEvent.Return
		};
	}
}
