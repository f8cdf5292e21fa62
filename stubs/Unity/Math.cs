// Stand-in for the Unity engine's math value types (UnityEngine): vectors, rotations, colours,
// curves, layers, random numbers, rays, and raycasts: 2D rays meet edge colliders, 3D rays hit nothing.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 up { get { return new Vector2(0f, 1f); } }
        public static Vector2 right { get { return new Vector2(1f, 0f); } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

        public Vector2 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1e-5f ? new Vector2(x / m, y / m) : zero;
            }
        }

        public static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }

        public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        // Unsigned angle in degrees.
        public static float Angle(Vector2 from, Vector2 to)
        {
            float d = (float)Math.Sqrt((from.x * from.x + from.y * from.y) * (to.x * to.x + to.y * to.y));
            if (d < 1e-15f)
                return 0f;
            float c = Math.Clamp(Dot(from, to) / d, -1f, 1f);
            return (float)(Math.Acos(c) * 180.0 / Math.PI);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }

        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) { this.x = x; this.y = y; this.z = 0f; }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

        public Vector3 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1e-5f ? this / m : zero;
            }
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 d = target - current;
            float m = d.magnitude;
            if (m <= maxDistanceDelta || m == 0f)
                return target;
            return current + d / m * maxDistanceDelta;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        // Equal when closer than 1e-5, as the engine compares them.
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).SqrMagnitude() < 9.99999944E-11f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        private float SqrMagnitude() { return x * x + y * y + z * z; }

        public override bool Equals(object other)
        {
            return other is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
        }

        public override int GetHashCode() { return HashCode.Combine(x, y, z); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            double half = angle * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
        }

        // Rotates about z, then x, then y, as the engine does.
        public static Quaternion Euler(float x, float y, float z)
        {
            return AngleAxis(y, new Vector3(0f, 1f, 0f)) * AngleAxis(x, new Vector3(1f, 0f, 0f)) * AngleAxis(z, new Vector3(0f, 0f, 1f));
        }

        public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

        // Degrees in [0, 360), the inverse of Euler.
        public Vector3 eulerAngles
        {
            get
            {
                // Rotation matrix entries of R = Ry * Rx * Rz.
                double m02 = 2 * (x * z + w * y);
                double m12 = 2 * (y * z - w * x);
                double m22 = 1 - 2 * (x * x + y * y);
                double m10 = 2 * (x * y + w * z);
                double m11 = 1 - 2 * (x * x + z * z);
                double m00 = 1 - 2 * (y * y + z * z);
                double m20 = 2 * (x * z - w * y);
                double ex, ey, ez;
                if (Math.Abs(m12) > 0.99999)
                {
                    ex = m12 < 0 ? Math.PI / 2 : -Math.PI / 2;
                    ey = Math.Atan2(-m20, m00);
                    ez = 0;
                }
                else
                {
                    ex = Math.Asin(-m12);
                    ey = Math.Atan2(m02, m22);
                    ez = Math.Atan2(m10, m11);
                }
                return new Vector3(Degrees(ex), Degrees(ey), Degrees(ez));
            }
        }

        private static float Degrees(double radians)
        {
            double d = radians * 180.0 / Math.PI % 360.0;
            d = d < 0 ? d + 360.0 : d + 0.0;
            return d >= 359.9999 ? 0f : (float)d;
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + 2w(u x v) + 2u x (u x v), u the vector part.
            float cx = q.y * v.z - q.z * v.y;
            float cy = q.z * v.x - q.x * v.z;
            float cz = q.x * v.y - q.y * v.x;
            float ccx = q.y * cz - q.z * cy;
            float ccy = q.z * cx - q.x * cz;
            float ccz = q.x * cy - q.y * cx;
            return new Vector3(v.x + 2 * (q.w * cx + ccx), v.y + 2 * (q.w * cy + ccy), v.z + 2 * (q.w * cz + ccz));
        }
    }

    public struct Matrix4x4
    {
        /// <summary>
        /// Holds only the position, rotation and scale handed to TRS, and offers only
        /// MultiplyPoint, unlike Unity's Matrix4x4, which stores sixteen elements and can be read,
        /// inverted and multiplied.
        /// </summary>
        private Vector3 position;
        private Quaternion rotation;
        private Vector3 scale;

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            return new Matrix4x4 { position = pos, rotation = q, scale = s };
        }

        public Vector3 MultiplyPoint(Vector3 point)
        {
            return position + rotation * new Vector3(point.x * scale.x, point.y * scale.y, point.z * scale.z);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
        public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
        public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f, 1f); } }
    }

    public static class ColorUtility
    {
        // "#RRGGBB" or "#RRGGBBAA".
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(1f, 1f, 1f, 1f);
            // Only a leading '#' with six or eight hex digits parses here; Unity also accepts the
            // short "#RGB" and "#RGBA" forms and colour names such as "red", all of which return
            // false in this stub.
            if (htmlString == null || !htmlString.StartsWith("#") || (htmlString.Length != 7 && htmlString.Length != 9))
                return false;
            if (!uint.TryParse(htmlString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
                return false;
            if (htmlString.Length == 7)
                v = (v << 8) | 0xFF;
            color = new Color((v >> 24) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }

        /// <summary>
        /// Internal here, so game code cannot call it, whereas Unity's Mathf.Clamp01 is public.
        /// </summary>
        internal static float Clamp01(float t) { return t < 0f ? 0f : t > 1f ? 1f : t; }
    }

    public struct Rect
    {
        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Keyframe
    {
        /// <summary>
        /// Has only a time and a value, with no in or out tangents as Unity's keyframe has, so
        /// curves built from it can only be straight segments.
        /// </summary>
        public float time;
        public float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // Linear between keys, held flat past the ends.
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
                return 0f;
            if (time <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    float span = b.time - a.time;
                    return span <= 0f ? b.value : a.value + (b.value - a.value) * (time - a.time) / span;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public struct LayerMask
    {
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
        };

        // Names a layer, as the project's settings would.
        public static void DefineLayer(int layer, string name)
        {
            layers[name] = layer;
        }

        public static int NameToLayer(string layerName)
        {
            return layerName != null && layers.TryGetValue(layerName, out int layer) ? layer : -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0)
                    mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();
        private static int currentSeed;

        public static int seed
        {
            get { return currentSeed; }
            set { currentSeed = value; random = new System.Random(value); }
        }

        // Both ends included.
        public static float Range(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        // max excluded; min when they meet.
        public static int Range(int min, int max)
        {
            return max <= min ? min : random.Next(min, max);
        }
    }

    public enum Space
    {
        World = 0,
        Self = 1,
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        /// <summary>
        /// Carries only the transform; Unity's hit also reports point, normal, distance and
        /// collider, and none of these exist in this stub.
        /// </summary>
        public Transform transform { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector2 point { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    // No 3D physics: a ray hits nothing.
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    // The nearest crossing within the distance with an enabled edge collider of an active object on the mask.
    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            RaycastHit2D nearest = default(RaycastHit2D);
            // Only EdgeCollider2D segments are tested; Unity's query also hits box, circle,
            // polygon and the other 2D collider types, which this stub never reports.
            foreach (GameObject go in Engine.SceneObjects())
                if ((layerMask & (1 << go.layer)) != 0 && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is EdgeCollider2D edge && edge.enabled)
                            for (int i = 1; i < edge.points.Length; i++)
                            {
                                Vector2 a = go.transform.TransformPoint(edge.points[i - 1]), e = (Vector2)go.transform.TransformPoint(edge.points[i]) - a;
                                float den = Cross(d, e), t = Cross(a - origin, e) / den, s = Cross(a - origin, d) / den;
                                if (den != 0f && t >= 0f && t <= distance && s >= 0f && s <= 1f && (nearest.collider == null || t < nearest.distance))
                                    nearest = new RaycastHit2D { collider = edge, point = origin + d * t, distance = t };
                            }
            return nearest;
        }

        static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }
    }
}
