/*
 * Scene installer for the dungeon that binds the room spawner found in the scene, an enemy
 * spawner, the hero built from the configured prefab and a combat effects object. The hero and
 * effects bindings are non-lazy, so they are created when the container is built rather than on
 * first request.
 */
using Gameplay.Dungeon.Characters;
using Gameplay.Dungeon.Rooms;
using Gameplay.Effects;
using Infrastructure.Configs;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace Infrastructure.Installers
{
    public class DungeonInstaller : MonoInstaller
    {
        /// <summary>
        /// Field-injected by Zenject before InstallBindings runs; BindHero reads it.
        /// </summary>
        [Inject]
        private HeroConfig _heroConfig;

        public override void InstallBindings()
        {
            Container.Bind<RoomSpawner>().FromComponentInHierarchy().AsSingle();
            Container.Bind<EnemySpawner>().AsSingle();

            BindHero();
            BindCombatEffects();
        }

        private void BindCombatEffects()
        {
            // An existing CombatEffects anywhere in the scene, even an inactive one, means no
            // binding is added, so a second instance is never made here.
            if (Object.FindAnyObjectByType<CombatEffects>(FindObjectsInactive.Include) != null)
                return;

            Container.Bind<CombatEffects>()
                .FromNewComponentOnNewGameObject()
                .WithGameObjectName("[CombatEffects]")
                .AsSingle()
                .NonLazy();
        }

        private void BindHero()
        {
            // Without a prefab, no HeroView is bound at all.
            if (_heroConfig.Prefab == null)
            {
                Debug.LogWarning("DungeonInstaller: в HeroConfig не назначен префаб героя — комнаты будут без героя.");
                return;
            }

            Container.Bind<HeroView>()
                .FromComponentInNewPrefab(_heroConfig.Prefab)
                .WithGameObjectName("Hero")
                .AsSingle()
                .NonLazy();
        }
    }
}
