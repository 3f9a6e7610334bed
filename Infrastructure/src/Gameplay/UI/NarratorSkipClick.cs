using UnityEngine;
using UnityEngine.EventSystems;

namespace Gameplay.UI
{
    /// <summary>
    /// Клик по панели рассказчика пропускает реплику.
    /// </summary>
    public class NarratorSkipClick : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Assigned from outside. With no view set, clicks do nothing.
        /// </summary>
        public NarratorView View;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (View != null)
                View.Skip();
        }
    }
}
