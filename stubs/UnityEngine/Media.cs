// Stand-in for the Unity engine (not Unity's code): what only draws or plays. Each holds the
// values the scripts set and draws or sounds nothing; an AudioSource is playing between Play and
// Stop.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Bounds bounds;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always a new shader with that name; Unity's Shader.Find returns null for a name it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Material(Shader shader) => this.shader = shader;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        [NonSerialized] private bool _playing;
        [NonSerialized] public AudioClip lastOneShot;

        /// <summary>
        /// Nothing ends a play here: a non-looping clip stays playing until Stop, and playOnAwake
        /// starts nothing, whereas Unity stops at the clip's end and plays on enable when
        /// playOnAwake is set.
        /// </summary>
        public bool isPlaying => _playing && clip != null;
        public void Play() => _playing = true;
        public void Stop() => _playing = false;
        public void PlayOneShot(AudioClip shot, float volumeScale) => lastOneShot = shot;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public int sortingOrder;
        public Bounds bounds;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Disabled cameras count here, since only the object's activity is checked; Unity returns
        /// the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.Find<Camera>(false).FirstOrDefault(c => c.CompareTag("MainCamera"));
    }

    public enum RenderMode { ScreenSpaceOverlay }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
    }

    public enum AnimatorControllerParameterType { Trigger = 9 }

    [Serializable]
    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public AnimatorControllerParameter[] parameters => runtimeAnimatorController?.parameters ?? new AnimatorControllerParameter[0];
        [NonSerialized] public string lastTrigger;
        public void SetTrigger(string name) => lastTrigger = name;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public enum ParticleSystemStopAction { None, Destroy }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemShapeType { Sphere, Circle = 10 }

    public class ParticleSystemRenderer : Renderer { }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; curve = null; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time;
            public short count;
            public Burst(float time, short count) { this.time = time; this.count = count; }
        }

        [Serializable]
        public class MainModule
        {
            public float duration = 5f;
            public bool loop = true;
            public bool playOnAwake = true;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f;
            public MinMaxGradient startColor = Color.white;
            public float gravityModifier;
            public ParticleSystemSimulationSpace simulationSpace;
            public int maxParticles = 1000;
            public ParticleSystemStopAction stopAction;
        }

        [Serializable]
        public class EmissionModule
        {
            public MinMaxCurve rateOverTime = 10f;
            public Burst[] bursts = new Burst[0];
            public void SetBursts(Burst[] bursts) => this.bursts = bursts;
        }

        [Serializable]
        public class ShapeModule
        {
            public ParticleSystemShapeType shapeType;
            public float radius = 1f;
        }

        [Serializable]
        public class ColorOverLifetimeModule
        {
            public bool enabled;
            public MinMaxGradient color;
        }

        [Serializable]
        public class SizeOverLifetimeModule
        {
            public bool enabled;
            public MinMaxCurve size;
        }

        public MainModule main = new MainModule();
        public EmissionModule emission = new EmissionModule();
        public ShapeModule shape = new ShapeModule();
        public ColorOverLifetimeModule colorOverLifetime = new ColorOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime = new SizeOverLifetimeModule();

        /// <summary>
        /// Play and Stop do nothing, so a stopAction of Destroy never removes the object, as Unity
        /// would once the particles have died.
        /// </summary>
        public void Play() { }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { }
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public bool isGlobal;
        public VolumeProfile profile;
    }

    public class VolumeParameter<T>
    {
        public T value;
        public bool overrideState;
        public VolumeParameter(T value) => this.value = value;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public class VolumeComponent : ScriptableObject { }

    public class VolumeProfile : ScriptableObject
    {
        public System.Collections.Generic.List<VolumeComponent> components = new System.Collections.Generic.List<VolumeComponent>();

        /// <summary>
        /// The overrides argument is ignored and a second component of the same type is simply
        /// added; in URP, Add sets every parameter's override to that argument and throws if the
        /// type is already in the profile.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            var component = CreateInstance<T>();
            components.Add(component);
            return component;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Bloom : VolumeComponent
    {
        public VolumeParameter<float> intensity = new VolumeParameter<float>(0f);
        public VolumeParameter<float> threshold = new VolumeParameter<float>(0.9f);
        public VolumeParameter<float> scatter = new VolumeParameter<float>(0.7f);
        public VolumeParameter<Color> tint = new VolumeParameter<Color>(Color.white);
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
            => camera.GetComponent<UniversalAdditionalCameraData>() ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }

    public class Light2D : Behaviour
    {
        public enum LightType { Parametric, Point, Global }

        public LightType lightType = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float pointLightInnerRadius;
        public float pointLightOuterRadius = 1f;
        public float falloffIntensity = 0.5f;
    }
}
