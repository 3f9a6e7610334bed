/*
 * Spawns the narrator's view once, in Initialize, from the prefab in NarratorConfig. A prefab with
 * a Canvas on its root is instantiated as a standalone window. Otherwise a screen-space overlay
 * Canvas is built in code and the prefab is instantiated under it. Either root is kept across
 * scene loads when it has no parent.
 */
using Gameplay.UI;
using Infrastructure.Configs;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Infrastructure.Services.Narrator
{
    /// <summary>Создаёт вьюху рассказчика. Префаб может быть готовым окном со своим Canvas или раскладкой
    /// без Canvas — тогда для неё создаётся свой.</summary>
    public class NarratorViewSpawner : IInitializable
    {
        /// <summary>
        /// Sorting order of the generated canvas, so the narrator draws above overlay canvases with
        /// lower orders.
        /// </summary>
        private const int SortOrder = 100;

        private readonly DiContainer _container;
        private readonly NarratorConfig _config;

        public NarratorViewSpawner(DiContainer container, NarratorConfig config)
        {
            _container = container;
            _config = config;
        }

        public void Initialize()
        {
            if (_config.ViewPrefab == null)
            {
                Debug.LogWarning("NarratorViewSpawner: в NarratorConfig не назначен View Prefab — рассказчика не будет видно.");
                return;
            }

            // GetComponentInParent includes the object itself and inactive components, so a Canvas
            // on the prefab root counts; a Canvas only on a child does not.
            if (_config.ViewPrefab.GetComponentInParent<Canvas>(true) != null || _config.ViewPrefab.GetComponent<Canvas>() != null)
            {
                NarratorView whole = _container.InstantiatePrefabForComponent<NarratorView>(_config.ViewPrefab);
                whole.name = "[Narrator]";
                KeepAlive(whole.gameObject);
                return;
            }
            GameObject root = CreateCanvas();
            KeepAlive(root);
            _container.InstantiatePrefabForComponent<NarratorView>(_config.ViewPrefab, root.transform).name = "Line";
        }

        private static GameObject CreateCanvas()
        {
            GameObject go = new GameObject("[Narrator]", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            Canvas canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = SortOrder;

            CanvasScaler scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // UI scales with screen size relative to 1920x1080, weighting width and height
            // equally; at 3840x2160 both ratios are 2, so the UI is scaled by 2.
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            return go;
        }

        private static void KeepAlive(GameObject go)
        {
            // Only root objects can be marked DontDestroyOnLoad; a parented instance follows its
            // parent's lifetime.
            if (go.transform.parent == null)
                Object.DontDestroyOnLoad(go);
        }
    }
}
