/*
 * Plays the hero's attack, defend and hurt reactions. Each first tries a matching Animator
 * trigger. When the animator, its controller or the trigger is missing, it falls back to a
 * coroutine that pushes the body child along x and back, with an optional squash. The body's rest
 * position and scale are recorded in Awake and restored after every move, while PlaceAt positions
 * the hero's root.
 */
using System.Collections;
using UnityEngine;

namespace Gameplay.Dungeon.Characters
{
    public class HeroView : MonoBehaviour
    {
        [Header("Animator (необязательно)")]
        [Tooltip("Если пусто — найдётся в префабе")]
        [SerializeField] private Animator animator;

        [SerializeField] private string attackTrigger = "Attack";
        [SerializeField] private string defendTrigger = "Defend";
        [SerializeField] private string hurtTrigger = "Hurt";

        [Header("Рывок кодом (если нет анимации)")]
        [Tooltip("Что двигать: спрайт героя (дочерний объект). Если пусто — первый SpriteRenderer")]
        [SerializeField] private Transform body;
        [Tooltip("Насколько далеко выпад вперёд")]
        [SerializeField] private float lungeDistance = 0.6f;
        [SerializeField, Min(0.05f)] private float lungeSeconds = 0.25f;
        [Tooltip("Насколько отскакивает назад при уроне")]
        [SerializeField] private float recoilDistance = 0.2f;
        [Tooltip("Защита без анимации: насколько герой приседает (0.08 = на 8% ниже)")]
        [SerializeField, Range(0f, 0.5f)] private float braceSquash = 0.08f;
        [Tooltip("Куда смотрит герой: 1 — вправо, −1 — влево")]
        [SerializeField] private float facing = 1f;

        /// <summary>
        /// Rest pose of the body. Every frame of a move is computed from it, so interrupted moves
        /// never drift.
        /// </summary>
        private Vector3 _bodyHome;
        private Vector3 _bodyScale = Vector3.one;
        private Coroutine _move;

        private void Awake()
        {
            if (animator == null)
                animator = GetComponentInChildren<Animator>(true);

            if (body == null)
            {
                SpriteRenderer found = GetComponentInChildren<SpriteRenderer>(true);
                // Only a child's sprite is taken. A SpriteRenderer on the root itself leaves body
                // null, which disables the code moves.
                body = found != null && found.transform != transform ? found.transform : null;
            }

            if (body != null)
            {
                _bodyHome = body.localPosition;
                _bodyScale = body.localScale;
            }
        }

        public void PlaceAt(Transform spawn)
        {
            transform.SetPositionAndRotation(spawn.position, spawn.rotation);
        }

        public void PlaceAt(Vector3 position)
        {
            transform.position = position;
        }

        public void PlayAttack()
        {
            if (TrySetTrigger(attackTrigger))
                return;

            Lunge(lungeDistance * facing, lungeSeconds);
        }

        public void PlayDefend()
        {
            if (TrySetTrigger(defendTrigger))
                return;

            // Защита героя — присед: он подбирается под собой.
            Lunge(-recoilDistance * 0.5f * facing, lungeSeconds * 1.6f, braceSquash);
        }

        public void PlayHurt()
        {
            if (TrySetTrigger(hurtTrigger))
                return;

            // With defaults, the hero moves 0.2 back over 0.2 s with no squash.
            Lunge(-recoilDistance * facing, lungeSeconds * 0.8f);
        }

        private bool TrySetTrigger(string trigger)
        {
            if (animator == null || string.IsNullOrEmpty(trigger) || animator.runtimeAnimatorController == null)
                return false;

            // Триггер, которого нет в контроллере, — просто надпись в логе; проверяем сами.
            foreach (AnimatorControllerParameter parameter in animator.parameters)
            {
                // Only an existing trigger parameter counts, so a controller lacking it still gets
                // the code fallback.
                if (parameter.type == AnimatorControllerParameterType.Trigger && parameter.name == trigger)
                {
                    animator.SetTrigger(trigger);
                    return true;
                }
            }
            return false;
        }

        private void Lunge(float distance, float seconds, float squash = 0f)
        {
            if (body == null)
                return;

            // A new move cancels the running one and restarts from the rest pose.
            if (_move != null)
                StopCoroutine(_move);
            _move = StartCoroutine(MoveRoutine(distance, seconds, squash));
        }

        /// <summary>Туда и обратно по треугольнику: выбросился, долетел, вернулся.
        /// До 35% — вперёд, после — назад; так удар бьёт ближе к первой трети.</summary>
        private IEnumerator MoveRoutine(float distance, float seconds, float squash)
        {
            // Uses scaled delta time, so with Time.timeScale at zero the move holds still until
            // time runs again.
            for (float t = 0; t < seconds; t += Time.deltaTime)
            {
                float k = t / seconds;
                // At 0.25 s the peak comes at 0.0875 s. At k = 0.175, push is SmoothStep(0, 1,
                // 0.5) = 0.5.
                float push = k < 0.35f ? Mathf.SmoothStep(0f, 1f, k / 0.35f) : Mathf.SmoothStep(1f, 0f, (k - 0.35f) / 0.65f);
                body.localPosition = _bodyHome + Vector3.right * (distance * push);
                // Width grows by half as much as height shrinks: squash 0.08 at the peak gives x ×
                // 1.04 and y × 0.92.
                body.localScale = new Vector3(
                    _bodyScale.x * (1f + squash * 0.5f * push),
                    _bodyScale.y * (1f - squash * push),
                    _bodyScale.z);
                yield return null;
            }
            body.localPosition = _bodyHome;
            body.localScale = _bodyScale;
            _move = null;
        }
    }
}
