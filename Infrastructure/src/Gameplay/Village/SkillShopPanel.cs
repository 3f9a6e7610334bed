/*
 * On Start, fills the mentor's skill panel from ISkillService.All. It first destroys any SkillCard
 * under the container, inactive ones included, then creates one Shop-mode card per catalog entry,
 * in catalog order.
 */
using UnityEngine;
using Zenject;
using Infrastructure.Services.Skills;
using Infrastructure.Configs;

namespace Gameplay.Village
{
	/// <summary>
	/// Пустая панель наставника заполняется из каталога навыков:
	/// одна SkillCard на каждый навык, порядок — как в конфиге.
	/// </summary>
	public class SkillShopPanel : MonoBehaviour
	{
		[Tooltip("Префаб карточки с компонентом SkillCard")]
		[SerializeField] private SkillCard cardPrefab;
		[Tooltip("Куда класть карточки (объект с Layout Group). Если пусто — сама панель")]
		[SerializeField] private Transform container;

		private DiContainer _diContainer;
		private ISkillService _skills;

		[Inject]
		public void Construct(DiContainer diContainer, ISkillService skills)
		{
			_diContainer = diContainer;
			_skills = skills;
		}

		private void Start()
		{
			// Without a prefab, the panel logs an error and leaves existing children in place.
			if (cardPrefab == null)
			{
				Debug.LogError("SkillShopPanel: не назначен Card Prefab.", this);
				return;
			}
			Transform parent = container != null ? container : transform;
			foreach (SkillCard card in parent.GetComponentsInChildren<SkillCard>(true))
				Destroy(card.gameObject);
			// Instantiating through the DiContainer injects each card, so its services are set
			// before Setup refreshes it.
			foreach (SkillConfig.Entry entry in _skills.All)
				_diContainer.InstantiatePrefabForComponent<SkillCard>(cardPrefab, parent)
					.Setup(entry.Id, SkillCard.Mode.Shop);
		}
	}
}
