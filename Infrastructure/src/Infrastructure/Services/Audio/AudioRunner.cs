using UnityEngine;

namespace Infrastructure.Services.Audio
{
    /// <summary>MonoBehaviour-помощник аудиосервиса.</summary>
    public class AudioRunner : MonoBehaviour
    {
    }
}
