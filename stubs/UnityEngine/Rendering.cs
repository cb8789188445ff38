// Stand-in for UnityEngine's rendering types (Unity can't run here): only what the project calls.
// Nothing is drawn; renderers keep what they are given so it can be read back.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Perspective camera over the host's <see cref="Screen"/>.
    /// </summary>
    public class Camera : Component
    {
        /// <summary>
        /// Viewport in screen fractions.
        /// </summary>
        [field: SerializeField] public Rect rect { get; set; } = new(0, 0, 1, 1);
        [field: SerializeField] public float fieldOfView { get; set; } = 60;
        [field: SerializeField] public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>
        /// First camera on an active object tagged "MainCamera", or null.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera");

        /// <summary>
        /// Ray from the near plane (0.3) through a screen point (pixels from the bottom left).
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewportPoint(position) * 2 - Vector3.one;
            float tan = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), aspect = rect.width * Screen.width / (rect.height * Screen.height);
            Vector3 direction = transform.rotation * new Vector3(v.x * tan * aspect, v.y * tan, 1);
            return new Ray(transform.position + direction * 0.3f, direction);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3((position.x / Screen.width - rect.x) / rect.width, (position.y / Screen.height - rect.y) / rect.height, position.z);
        }
    }

    [Flags]
    public enum DepthTextureMode
    {
        Depth = 1,
    }

    /// <summary>
    /// Keeps the particles last set; <see cref="particleCount"/> reads them back.
    /// </summary>
    public class ParticleSystem : Component
    {
        private Particle[] particles = new Particle[0];

        public int particleCount => particles.Length;

        public void SetParticles(Particle[] particles, int size)
        {
            this.particles = particles.Take(size).ToArray();
        }

        public void Clear()
        {
            particles = new Particle[0];
        }

        /// <summary>
        /// One particle; startSize and startSize3D share storage, as in Unity.
        /// </summary>
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 rotation3D { get; set; }
            public Vector3 startSize3D { get; set; }
            public Color32 startColor { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }

            /// <summary>
            /// x of startSize3D; setting it sets all three.
            /// </summary>
            public float startSize
            {
                get { return startSize3D.x; }
                set
                {
                    startSize3D = new Vector3(value, value, value);
                }
            }
        }
    }

    /// <summary>
    /// Base renderer: a material.
    /// </summary>
    public class Renderer : Component
    {
        [field: SerializeField] public Material sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// Line through positionCount points (2 by default).
    /// </summary>
    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[2];

        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                Array.Resize(ref m_Positions, value);
            }
        }

        [field: SerializeField] public float startWidth { get; set; } = 1;
        [field: SerializeField] public float endWidth { get; set; } = 1;
        [field: SerializeField] public Color startColor { get; set; } = Color.white;
        [field: SerializeField] public Color endColor { get; set; } = Color.white;
        [field: SerializeField] public Gradient colorGradient { get; set; } = new();

        /// <summary>
        /// An index outside positionCount is logged as an error and ignored, as in Unity.
        /// </summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < m_Positions.Length)
            {
                m_Positions[index] = position;
            }
            else
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
            }
        }
    }

    /// <summary>
    /// Nothing is evaluated, so the keys are not kept.
    /// </summary>
    [Serializable]
    public class Gradient
    {
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
    }

    /// <summary>
    /// A colour (white by default) and a main texture; the shader is not kept.
    /// </summary>
    public class Material : Object
    {
        public Material(Shader shader)
        {
        }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }

    /// <summary>
    /// Only a name here.
    /// </summary>
    public class Shader : Object
    {
        private Shader()
        {
        }

        public static Shader Find(string name)
        {
            return new Shader { objectName = name };
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
        }
    }

    /// <summary>
    /// A region of a texture; only its name is kept.
    /// </summary>
    public class Sprite : Object
    {
        private Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite();
        }
    }

    /// <summary>
    /// Bytes; the constructor is for files read at run time.
    /// </summary>
    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; }
    }

    /// <summary>
    /// Nothing is animated, so the parameters are not kept.
    /// </summary>
    public class Animator : Component
    {
        public void SetBool(string name, bool value)
        {
        }
    }

    /// <summary>
    /// Fades and locks a UI subtree: blocksRaycasts false stops the Host's clicks.
    /// </summary>
    public class CanvasGroup : Component
    {
        [field: SerializeField] public float alpha { get; set; } = 1;
        [field: SerializeField] public bool blocksRaycasts { get; set; } = true;
    }
}
