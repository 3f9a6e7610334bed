/*
 * Offsets the camera's local position by a random point in a circle each LateUpdate, scaled by a
 * strength that shrinks linearly to zero over the shake, then snaps back to the position recorded
 * in Awake.
 */
using UnityEngine;

namespace Gameplay.Effects
{
    /// <summary>
    /// Тряска камеры: случайное смещение, затухающее к концу тряски.
    /// </summary>
    public class CameraShake : MonoBehaviour
    {
        [Tooltip("Самое сильное смещение камеры в единицах мира")]
        [SerializeField, Min(0f)] private float maxOffset = 0.5f;

        private Vector3 _basePosition;
        private float _strength;
        private float _timeLeft;
        private float _duration;

        private void Awake() => _basePosition = transform.localPosition;

        /// <param name="strength">Сила тряски: складывается с текущей, не больше maxOffset; сбрасывается по завершении</param>
        public void Shake(float strength, float duration)
        {
            // Repeated shakes stack but are capped: with maxOffset 0.5, a current strength of 0.3
            // plus a new 0.4 gives 0.5.
            _strength = Mathf.Min(maxOffset, Mathf.Max(_strength, 0f) + strength);
            _duration = Mathf.Max(_timeLeft, duration);
            _timeLeft = _duration;
        }

        private void LateUpdate()
        {
            if (_timeLeft <= 0f)
                return;

            _timeLeft -= Time.unscaledDeltaTime;
            if (_timeLeft <= 0f)
            {
                _strength = 0f;
                transform.localPosition = _basePosition;
                return;
            }

            // Falls from 1 to 0, so with a duration of 1 and 0.25 s left the offset is a quarter
            // of the strength.
            float power = _timeLeft / _duration;
            Vector2 offset = Random.insideUnitCircle * _strength * power;
            transform.localPosition = _basePosition + new Vector3(offset.x, offset.y, 0f);
        }
    }
}
