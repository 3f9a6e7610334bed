/*
 * Scales its own transform toward a size based on how many of this visit's hearth clicks have been
 * used. It eases with unscaled time, so the fire keeps moving during a pause. The sizing matches
 * the hearth button's fire, except that nothing is lifted: the object grows around its pivot.
 */
using Infrastructure.Configs;
using Infrastructure.Services.Income;
using UnityEngine;
using Zenject;

namespace Gameplay.Village
{
    /// <summary>
    /// Огонь очага в деревне: растёт, когда очаг раздут кликами за визит
    /// (IIdleIncomeService), и плавно догоняет нужный размер.
    /// </summary>
    public class HearthFire : MonoBehaviour
    {
        [Tooltip("Во сколько раз огонь больше, когда очаг раздут до предела за визит")]
        [SerializeField, Min(1f)] private float maxGrowth = 1.6f;
        [Tooltip("Как быстро огонь догоняет нужный размер (больше — быстрее)")]
        [SerializeField, Min(0.1f)] private float smoothing = 3f;

        private IIdleIncomeService _income;
        private BalanceConfig _balance;
        private float _growth = 1f;
        private Vector3 _baseScale;
        /// <summary>
        /// Ensures the missing-dependency warning is logged once instead of every frame.
        /// </summary>
        private bool _warned;

        [Inject]
        public void Construct(IIdleIncomeService income, BalanceConfig balance)
        {
            _income = income;
            _balance = balance;
        }

        /// <summary>
        /// The scale set in the scene is captured once, and every later size is this value times
        /// the growth factor.
        /// </summary>
        private void Awake() => _baseScale = transform.localScale;

        private void LateUpdate()
        {
            if (_income == null)
            {
                // Объект вне сцены с SceneContext (или созданный кодом) зависимостей не получит.
                if (!_warned)
                {
                    _warned = true;
                    UnityEngine.Debug.LogWarning(
                        "HearthFire: зависимости не пришли — объект огня вне сцены " +
                        "с SceneContext или создан кодом. Огонь не будет расти.", this);
                }
                return;
            }
            int full = Mathf.Max(1, _balance.HearthClicksPerVisit);
            // Worked example: with 10 clicks per visit and 10 left, fill is 0 and the size stays
            // at 1; with 0 left, the size reaches maxGrowth.
            float fill = Mathf.Clamp01(1f - (float)_income.ClicksLeft / full);
            float target = Mathf.Lerp(1f, maxGrowth, fill);
            _growth = Mathf.Lerp(_growth, target, 1f - Mathf.Exp(-smoothing * Time.unscaledDeltaTime));
            transform.localScale = _baseScale * _growth;
        }
    }
}
