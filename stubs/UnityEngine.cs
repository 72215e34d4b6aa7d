/*
 * Stand-in for the Unity engine: not the engine, only the few objects, maths and UI members that the
 * plug-in and the example host call. Nothing is rendered; the scene is plain objects that a host or a
 * test reads back. Unity's null is kept: a destroyed object compares equal to null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        bool _destroyed;

        public string name { get; set; }

        /// <summary>A destroyed GameObject takes its components and children with it, as in the engine.</summary>
        public static void Destroy(Object obj)
        {
            obj._destroyed = true;
            if (!(obj is GameObject go))
                return;
            foreach (var child in go.transform.Children)
                Destroy(child.gameObject);
            foreach (var c in go.Components)
                c._destroyed = true;
        }

        // Example: after Destroy(proj.gameObject), proj == null is true while the reference lives.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a._destroyed, bNull = (object)b == null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        /// <summary>RectTransform among the types becomes the transform; the others are added.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (var type in components)
                if (type != typeof(RectTransform))
                    Attach((Component)Activator.CreateInstance(type));
        }

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        public T GetComponent<T>() where T : Component
        {
            foreach (var c in Components)
                if (c is T t)
                    return t;
            return null;
        }

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>Calls the named method, public or not, on every component that has one.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var c in Components.ToArray())
                Call(c, methodName);
        }

        static void Call(Component c, string methodName) =>
            c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null)?.Invoke(c, null);

        /// <summary>Like the engine, a new MonoBehaviour is woken at once.</summary>
        Component Attach(Component c)
        {
            c.gameObject = this;
            c.name = name;
            Components.Add(c);
            if (c is MonoBehaviour)
                Call(c, "Awake");
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        /// <summary>World position; a parent does not move its children here.</summary>
        public Vector3 position { get; set; }
        public Vector3 forward { get; set; } = new Vector3(0f, 0f, 1f);
        public Quaternion localRotation { get; set; }
        public Transform parent { get; private set; }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.Children.Remove(this);
            parent = p;
            p.Children.Add(this);
        }

        public void SetAsLastSibling()
        {
            parent.Children.Remove(this);
            parent.Children.Add(this);
        }

        public Transform Find(string n) => Children.Find(c => c.gameObject.name == n);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    /// <summary>A pinhole camera: its transform's position and forward, a vertical field of view
    /// and a screen size in pixels.</summary>
    public class Camera : Behaviour
    {
        /// <summary>Set by the host, as the engine sets the camera tagged MainCamera.</summary>
        public static Camera main;

        public float fieldOfView = 65f;
        public int pixelWidth = 1920;
        public int pixelHeight = 1080;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public float magnitude => Mathf.Sqrt(x * x + y * y + z * z);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    }

    /// <summary>Only keeps the Euler angles it was made from.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp01(float f) => f < 0f ? 0f : f > 1f ? 1f : f;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    /// <summary>Game time, which the host advances each frame.</summary>
    public static class Time
    {
        public static float time;
        public const float fixedDeltaTime = 0.02f;
    }

    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Clamp }
    public enum FilterMode { Trilinear }

    public class Texture2D : Object
    {
        Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            _pixels = new Color32[width * height];
        }

        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }

        public void SetPixels32(Color32[] colors) => _pixels = (Color32[])colors.Clone();
        public Color32[] GetPixels32() => _pixels;

        /// <summary>Uploads to the graphics card in the engine; there is none here.</summary>
        public void Apply(bool updateMipmaps)
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, name = texture.name };
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; }
        public bool raycastTarget { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
    }
}
