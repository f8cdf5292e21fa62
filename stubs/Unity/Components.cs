// Stand-in for the Unity engine's built-in components and assets (UnityEngine): bodies and
// colliders without a physics engine, renderers that draw nothing, cameras, animators,
// particles and audio sources that keep their values, blank art, and the script attributes.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Moved by its velocity each fixed step; nothing pushes it and nothing collides.
    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        internal void Simulate(float dt)
        {
            if (isKinematic)
                return;
            transform.position = transform.position + (Vector3)(velocity * dt);
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
    }

    // A line through its points (local to its transform), as Physics2D.Raycast meets it.
    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 connectedAnchor { get; set; }
    }

    public class DistanceJoint2D : AnchoredJoint2D
    {
        public float distance { get; set; } = 1f;
        public bool maxDistanceOnly { get; set; }
    }

    public class HingeJoint2D : AnchoredJoint2D
    {
    }

    // Renderers draw nothing; they keep what they are given.
    public class Renderer : Component
    {
        private Material ownMaterial;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material material
        {
            get { return ownMaterial ?? (ownMaterial = new Material()); }
            set { ownMaterial = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[2];

        public void SetVertexCount(int count)
        {
            Array.Resize(ref positions, count);
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            triangles = new int[0];
        }

        // Nothing is lit.
        public void RecalculateNormals()
        {
        }
    }

    public class Material : Object
    {
        public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private byte[] data;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Keeps the bytes of a PNG or a JPEG (by their signatures) and refuses others; a PNG's size
        // is read from its header.
        public bool LoadImage(byte[] data)
        {
            bool png = data != null && data.Length >= 4 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G';
            bool jpeg = data != null && data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            if (!png && !jpeg)
                return false;
            this.data = data;
            if (png && data.Length >= 24)
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            return data ?? new byte[0];
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite();
        }
    }

    public class AudioClip : Object
    {
        // Seconds the clip lasts; a blank clip lasts none.
        public float length { get; set; }
    }

    public class Camera : Behaviour
    {
        private const float Aspect = 16f / 9f;
        private static readonly List<Camera> cameras = new List<Camera>();

        public Camera()
        {
            cameras.Add(this);
        }

        // The first enabled camera on an active object.
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => c == null);
                return cameras.Find(c => !c.gameObject.isAsset && c.isActiveAndEnabled);
            }
        }

        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        // Screen points are in viewport units of a 1920x1080 screen.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 p = ViewportToWorldPoint(new Vector3(position.x / 1920f, position.y / 1080f, 0f));
            return new Ray(p, new Vector3(0f, 0f, 1f));
        }

        // Orthographic and looking down +z: z is the distance in front of the camera.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float h = orthographicSize;
            return new Vector3(c.x + (position.x * 2f - 1f) * h * Aspect, c.y + (position.y * 2f - 1f) * h, c.z + position.z);
        }
    }

    // Keeps parameters and the state last played; nothing is animated.
    public class Animator : Behaviour
    {
        // Held outside the fields, so that a clone starts with parameters of its own.
        private static readonly ConditionalWeakTable<Animator, Dictionary<string, object>> parameters =
            new ConditionalWeakTable<Animator, Dictionary<string, object>>();

        private string state;

        public float speed { get; set; } = 1f;

        private Dictionary<string, object> Parameters
        {
            get { return parameters.GetValue(this, a => new Dictionary<string, object>()); }
        }

        public void Play(string stateName)
        {
            state = stateName;
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
        }

        public bool GetBool(string name)
        {
            return Parameters.TryGetValue(name, out object value) && value is bool b && b;
        }

        public void SetBool(string name, bool value)
        {
            Parameters[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            Parameters[name] = value;
        }

        // Set until a transition would use it; no transition runs here.
        public void SetTrigger(string name)
        {
            Parameters[name] = true;
        }
    }

    public class Animation : Behaviour
    {
        public bool Play()
        {
            return true;
        }

        public void Stop()
        {
        }

        public void Rewind()
        {
        }
    }

    // Emits nothing by itself; it holds the particles it is given.
    public class ParticleSystem : Component
    {
        private Particle[] particles = new Particle[0];

        public int maxParticles { get; set; } = 1000;
        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;
        public float startSpeed { get; set; } = 5f;

        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Length);
            Array.Copy(particles, buffer, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles = new Particle[Math.Min(size, maxParticles)];
            Array.Copy(buffer, particles, particles.Length);
        }

        public bool IsAlive(bool withChildren)
        {
            return false;
        }

        public struct Particle
        {
            public Vector3 velocity { get; set; }
        }
    }

    // Plays no sound: a clip counts as playing until its length has passed, a looping one until stopped.
    public class AudioSource : Behaviour
    {
        private bool playing;
        private float startedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float time { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        // A clip that reaches its end without looping stops the source, as the engine's does.
        public bool isPlaying
        {
            get { return playing = playing && clip != null && (loop || Time.time - startedAt < clip.length - time); }
        }

        public void Play()
        {
            playing = true;
            startedAt = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    public class Canvas : Behaviour
    {
        // Layout is not computed.
        public static void ForceUpdateCanvases()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;

        public ContextMenu(string itemName)
        {
            menuItem = itemName;
        }
    }
}
