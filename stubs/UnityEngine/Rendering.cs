// Stand-in for the engine (UnityEngine): meshes, materials, shaders, textures, renderers and particle
// systems. They keep the values they are given and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World
    }

    public enum ParticleSystemShapeType
    {
        Sphere,
        Cone = 4
    }

    public enum ParticleSystemRenderMode
    {
        Billboard
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];

        // Nothing is drawn, so neither normals nor bounds are kept.
        public void RecalculateNormals()
        {
        }

        public void RecalculateBounds()
        {
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> builtIn = new Dictionary<string, Shader>();

        // The engine's built-in shaders; any other name is missing.
        public static Shader Find(string name)
        {
            Shader shader;
            if (builtIn.TryGetValue(name, out shader)) return shader;
            if (Array.IndexOf(new[] { "Standard", "Diffuse", "Legacy Shaders/Particles/Alpha Blended", "Particles/Standard Unlit" }, name) < 0) return null;
            shader = new Shader { name = name };
            builtIn[name] = shader;
            return shader;
        }
    }

    public class Material : Object
    {
        /// <summary>
        /// Read-only in this stub; Unity's Material.shader can also be assigned after construction.
        /// </summary>
        public readonly Shader shader;
        public Texture2D mainTexture;
        public Color color = Color.white;

        public Material(Shader shader)
        {
            this.shader = shader;
        }
    }

    public class Texture2D : Object
    {
        public readonly int width, height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        readonly Color[] pixels;

        /// <summary>
        /// format and mipChain are ignored here; Unity uses them to choose the pixel storage and to
        /// allocate mipmap levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Indexes the array directly, so a coordinate outside the texture throws or writes
            // another pixel; Unity instead clamps or repeats the coordinate according to wrapMode.
            pixels[y * width + x] = color;
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int index = 0; index < pixels.Length; index++)
                pixels[index] = new Color(colors[index].r / 255f, colors[index].g / 255f, colors[index].b / 255f, colors[index].a / 255f);
        }

        public void Apply()
        {
        }

        /// <summary>
        /// Does nothing here, and the pixels stay readable even when makeNoLongerReadable is true;
        /// Unity uploads them to the GPU and, with that flag set, frees the CPU copy.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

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

    public class ParticleSystem : Component
    {
        // The modules are copies that write through to these values, as in the engine.
        internal bool playOnAwake = true, loop = true, shapeEnabled = true, colorEnabled, sizeEnabled, playing;
        internal float duration = 5f, angle = 25f, radius = 1f;
        internal int maxParticles = 1000;
        internal ParticleSystemSimulationSpace simulationSpace;
        internal ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        internal MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier, rateOverTime = 10f, size = 1f;
        internal MinMaxGradient startColor, color;

        public int particleCount { get; private set; }
        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }

        public void Play(bool withChildren)
        {
            // withChildren is ignored and no emission starts; in Unity, Play also plays child
            // systems when withChildren is true and emits at rateOverTime.
            playing = true;
        }

        public void Emit(int count)
        {
            // The count only grows, capped at maxParticles; in Unity particles die at the end of
            // their lifetime, so the count falls again.
            particleCount = Math.Min(maxParticles, particleCount + count);
        }

        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public AnimationCurve curve;

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
                curve = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                constantMin = constantMax = multiplier;
                this.curve = curve;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant, constant);
            }
        }

        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;
            public Gradient gradient;

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                colorMin = colorMax = Color.white;
                this.gradient = gradient;
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool playOnAwake { get { return system.playOnAwake; } set { system.playOnAwake = value; } }
            public bool loop { get { return system.loop; } set { system.loop = value; } }
            public float duration { get { return system.duration; } set { system.duration = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return system.simulationSpace; } set { system.simulationSpace = value; } }
            public int maxParticles { get { return system.maxParticles; } set { system.maxParticles = value; } }
            public MinMaxCurve startLifetime { get { return system.startLifetime; } set { system.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return system.startSpeed; } set { system.startSpeed = value; } }
            public MinMaxCurve startSize { get { return system.startSize; } set { system.startSize = value; } }
            public MinMaxGradient startColor { get { return system.startColor; } set { system.startColor = value; } }
            public MinMaxCurve gravityModifier { get { return system.gravityModifier; } set { system.gravityModifier = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve rateOverTime { get { return system.rateOverTime; } set { system.rateOverTime = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled { get { return system.shapeEnabled; } set { system.shapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return system.shapeType; } set { system.shapeType = value; } }
            public float angle { get { return system.angle; } set { system.angle = value; } }
            public float radius { get { return system.radius; } set { system.radius = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem system;

            internal ColorOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled { get { return system.colorEnabled; } set { system.colorEnabled = value; } }
            public MinMaxGradient color { get { return system.color; } set { system.color = value; } }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem system;

            internal SizeOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled { get { return system.sizeEnabled; } set { system.sizeEnabled = value; } }
            public MinMaxCurve size { get { return system.size; } set { system.size = value; } }
        }
    }
}
