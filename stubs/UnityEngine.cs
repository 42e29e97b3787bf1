// Stand-in for the Unity engine (UnityEngine), which can't be had here: only the members that the
// scripts, the example and the tests call. Objects wake as the engine wakes them (Awake, then Start
// at once, as there is no frame loop); Gizmos draw nothing, as there is no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only a GameObject can be cloned here. A component as original gives null and Clone
            // throws, whereas Unity clones the component's object and returns the matching
            // component.
            GameObject clone = Clone(original as GameObject, null);
            clone.name += "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.Wake();
            return clone as T;
        }

        static GameObject Clone(GameObject original, Transform parent)
        {
            var clone = new GameObject(original.name) { activeSelf = original.activeSelf };
            Transform from = original.transform, to = clone.transform;
            to.parent = parent;
            parent?.children.Add(to);
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            foreach (Component component in original.components)
            {
                // Every field is copied shallowly, private ones included. Unity copies only
                // serialized fields and remaps references inside the cloned hierarchy to the
                // clone's objects.
                var copy = (Component)component.MemberwiseClone();
                copy.gameObject = clone;
                copy.awake = false;
                clone.components.Add(copy);
            }
            foreach (Transform child in from.children)
            {
                Clone(child.gameObject, to);
            }
            return clone;
        }

        public static void DestroyImmediate(Object obj)
        {
            // This only detaches a GameObject from its parent and leaves its components in place.
            // Unity destroys the object with its children, and references to it then compare equal
            // to null.
            if (obj is GameObject go)
            {
                go.transform.parent?.children.Remove(go.transform);
                go.transform.parent = null;
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
        }
    }

    public class GameObject : Object
    {
        public string name;
        public readonly Transform transform;
        internal bool activeSelf = true;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            // The Transform is kept apart from components, so GetComponent<Transform>() returns
            // null here, whereas Unity returns the object's Transform.
            transform = new Transform { gameObject = this };
        }

        bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Wake();
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            Wake();
        }

        internal void Wake()
        {
            if (!activeInHierarchy)
            {
                return;
            }
            foreach (Component component in components.ToArray())
            {
                if (!component.awake)
                {
                    component.awake = true;
                    component.Call("Awake");
                    component.Call("Start");
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Wake();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal bool awake;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            // Inactive children are searched too, unlike Unity, which by default skips inactive
            // objects here.
            return gameObject.components.OfType<T>()
                .Concat(transform.children.SelectMany(child => child.GetComponentsInChildren<T>())).ToArray();
        }

        // The engine finds Awake and Start by name on the component's own class, private or public.
        internal void Call(string method)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (info != null)
                {
                    info.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component, IEnumerable
    {
        public Transform parent { get; internal set; }
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position
        {
            // Parent scale is ignored here, whereas in Unity a scaled parent also scales its
            // children's world positions.
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        // Keeps the world position and rotation, as the engine does by default.
        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            position = worldPosition;
            rotation = worldRotation;
        }

        public IEnumerator GetEnumerator()
        {
            return children.GetEnumerator();
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * Mathf.Deg2Rad / 2, length = Mathf.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            Vector3 v = axis * (Mathf.Sin(half) / length);
            return new Quaternion(v.x, v.y, v.z, Mathf.Cos(half));
        }

        // The engine turns about z, then x, then y.
        public static Quaternion Euler(Vector3 euler)
        {
            return AngleAxis(euler.y, Vector3.up) * AngleAxis(euler.x, new Vector3(1, 0, 0)) * AngleAxis(euler.z, Vector3.forward);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)Math.PI / 180f;
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Log(float f, float p) => (float)Math.Log(f, p);
        public static float Abs(float f) => Math.Abs(f);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);
        /// <summary>
        /// NextDouble never returns 1, so value lies in [0, 1), while Unity's Random.value can
        /// return 1. The float Range likewise never reaches its maximum.
        /// </summary>
        public static float value => (float)random.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + value * (maxInclusive - minInclusive);
    }

    public static class Debug
    {
        /// <summary>
        /// Output goes to standard output with Warning: and Error: prefixes, which is what Logged
        /// in the tests captures and searches.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    // Prefabs filed by path, as the engine would find them in a Resources folder; there are no asset files.
    public static class Resources
    {
        static readonly Dictionary<string, GameObject[]> prefabs = new Dictionary<string, GameObject[]>();

        // The stand-in's one extra call: files these prefabs under the path, in place of any filed before.
        public static void Set(string path, params GameObject[] filed) => prefabs[path] = filed;

        public static T[] LoadAll<T>(string path)
        {
            return prefabs.TryGetValue(path, out GameObject[] filed)
                ? filed.Select(prefab => prefab.GetComponent<T>()).Where(component => component != null).ToArray()
                : new T[0];
        }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class HideInInspectorAttribute : Attribute { }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}
