/*
 * Builds the pre-descent loadout screen. Open stores the descend callback, wires the buttons and
 * the skill-change subscription once, re-enables both buttons, shows the panel, recreates the
 * learned-skill cards and shows a tutorial tip. The cards handle equipping themselves. The panel
 * only keeps the slot summary current through ISkillService.Changed, and the descend button locks
 * both buttons before calling back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zenject;
using Infrastructure.Services.Narrator;
using Infrastructure.Services.Skills;
using Infrastructure.Configs;

namespace Gameplay.Village
{
	/// <summary>
	/// Сборка перед спуском: карточки выученных приёмов и строка со слотами билда.
	/// </summary>
	public class LoadoutPanel : MonoBehaviour
	{
		[Tooltip("Префаб карточки с компонентом SkillCard (тот же, что у наставника)")]
		[SerializeField] private SkillCard cardPrefab;
		[Tooltip("Куда класть карточки изученных приёмов (объект с Layout Group)")]
		[SerializeField] private Transform learnedContainer;
		[Tooltip("Текст со слотами: «Приёмы 2/3: Мощный удар, Вспышка»")]
		[SerializeField] private TMP_Text slotsText;
		[SerializeField] private Button descendButton;
		[Tooltip("Закрыть без спуска (необязательно)")]
		[SerializeField] private Button closeButton;

		private DiContainer _diContainer;
		private ISkillService _skills;
		private ITutorialService _tutorial;
		/// <summary>
		/// The listener added in Wire reads this field at click time, so each Open can swap the
		/// callback without adding another listener.
		/// </summary>
		private Action _onDescend;
		/// <summary>
		/// Set on the first Wire, so repeated Open calls don't stack click listeners or Changed
		/// subscriptions.
		/// </summary>
		private bool _wired;

		[Inject]
		public void Construct(DiContainer diContainer, ISkillService skills,
			ITutorialService tutorial)
		{
			_diContainer = diContainer;
			_skills = skills;
			_tutorial = tutorial;
		}

		/// <summary>Открыть перед спуском; onDescend зовёт кнопка «В пещеру».</summary>
		public void Open(Action onDescend)
		{
			_onDescend = onDescend;
			Wire();
			// после прошлого спуска кнопки могли остаться выключенными
			descendButton.interactable = true;
			if (closeButton != null)
				closeButton.interactable = true;
			gameObject.SetActive(true);
			Rebuild();
			_tutorial.Show(TutorialTip.LoadoutIntro);
		}

		public void Close()
		{
			gameObject.SetActive(false);
		}

		private void OnDestroy()
		{
			if (_skills != null)
				_skills.Changed -= RefreshSlots;
		}

		private void Wire()
		{
			if (_wired)
				return;
			_wired = true;
			descendButton.onClick.AddListener(() =>
			{
				// Both buttons lock before the callback runs, so further clicks do nothing until
				// the next Open re-enables them.
				descendButton.interactable = false;
				if (closeButton != null)
					closeButton.interactable = false;
				_onDescend?.Invoke();
			});
			if (closeButton != null)
				closeButton.onClick.AddListener(Close);
			// слоты пересчитываются при каждом изменении навыков
			_skills.Changed += RefreshSlots;
		}

		private void Rebuild()
		{
			// перерисовываем выученные заново (слоты пересчитываются на Changed)
			Transform parent = learnedContainer != null ? learnedContainer : transform;
			// Passing true also collects inactive cards, so cards left from an earlier Open are
			// destroyed before the new ones are added.
			foreach (SkillCard card in parent.GetComponentsInChildren<SkillCard>(true))
				Destroy(card.gameObject);

			if (cardPrefab == null)
			{
				Debug.LogError("LoadoutPanel: не назначен Card Prefab.", this);
			}
			else
			{
				// Only learned skills get a card, in catalog order. The container injects each
				// card before Setup runs.
				foreach (SkillConfig.Entry entry in _skills.All.Where(e => _skills.IsLearned(e.Id)))
					_diContainer.InstantiatePrefabForComponent<SkillCard>(cardPrefab, parent)
						.Setup(entry.Id, SkillCard.Mode.Loadout);
			}
			RefreshSlots();
		}

		private void RefreshSlots()
		{
			if (slotsText == null)
				return;
			// без описания в конфиге показываем сам идентификатор
			List<string> names = _skills.Loadout
				.Select(id => _skills.Info(id)?.DisplayName ?? id.ToString())
				.ToList();
			// Pads the list up to the slot count. With 3 slots and 2 equipped, one placeholder
			// word is appended, giving 2/3 followed by three names. If the loadout is longer than
			// the slot count, nothing is added.
			for (int i = names.Count; i < _skills.Slots; i++)
				names.Add("пусто");
			slotsText.text =
				$"Приёмы {_skills.Loadout.Count}/{_skills.Slots}: {string.Join(", ", names)}";
		}
	}
}
