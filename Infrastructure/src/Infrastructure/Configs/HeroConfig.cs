/*
 * Editor-created asset whose only field references the hero prefab through its root HeroView
 * component.
 */
using Gameplay.Dungeon.Characters;
using UnityEngine;

namespace Infrastructure.Configs
{
    [CreateAssetMenu(fileName = "HeroConfig", menuName = "Configs/Hero Config")]
    public class HeroConfig : ScriptableObject
    {
        [Tooltip("Префаб героя с компонентом HeroView на корне")]
        public HeroView Prefab;
    }
}
