// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking), not the engine itself: only
// what the plugin and the game stand-in call. Objects live in memory and the life cycle runs as
// Unity runs its messages (AddComponent: Awake, OnEnable, Start; enabled: OnEnable or OnDisable;
// Destroy: OnDisable, OnDestroy). There is no frame loop, renderer or network: the host calls
// FixedUpdate itself, the world is a flat ground at height 0, and the server is this process.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name;

        /// <summary>Copies a prefab with its components, then runs their Awake, OnEnable and Start.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject;
            GameObject copy = new GameObject(source.name + "(Clone)");
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            List<Component> clones = new List<Component>();
            foreach (Component component in source.components)
            {
                if (component is Transform || component.destroyed)
                {
                    continue;
                }
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                clones.Add(clone);
            }
            clones.ForEach(c => c.Wake());
            clones.ForEach(c => Send(c, "Start"));
            return copy as T;
        }

        /// <summary>
        /// Unity destroys at the end of the frame; this stub runs OnDisable and OnDestroy and marks
        /// the object destroyed at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                gameObject.components.ToArray().ForEach(Destroy);
            }
            else
            {
                if (obj is Behaviour behaviour && behaviour.enabled)
                {
                    Send(obj, "OnDisable");
                }
                Send(obj, "OnDestroy");
            }
            obj.destroyed = true;
        }

        /// <summary>Runs a Unity message: the most derived method of that name, of any access.</summary>
        internal static void Send(object target, string message)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(target, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    return;
                }
            }
        }
    }

    internal static class ArrayExtensions
    {
        public static void ForEach<T>(this T[] items, Action<T> action) => Array.ForEach(items, action);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            Attach<Transform>();
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        /// <summary>
        /// Unity defers Start until before the component's first Update; this stub runs it before
        /// AddComponent returns.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = Attach<T>();
            component.Wake();
            Send(component, "Start");
            return component;
        }

        /// <summary>True while a component's constructor and field initializers run.</summary>
        internal static bool constructing;

        /// <summary>Adds a component without running its messages, as a prefab asset holds it.</summary>
        internal T Attach<T>() where T : Component, new()
        {
            T component;
            constructing = true;
            try { component = new T { gameObject = this }; } finally { constructing = false; }
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component component in components)
            {
                if (component is T found && component)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        internal void Wake()
        {
            Send(this, "Awake");
            if (!(this is Behaviour behaviour) || behaviour.enabled)
            {
                Send(this, "OnEnable");
            }
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (!destroyed)
                {
                    Send(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            T instance = new T();
            Send(instance, "Awake");
            Send(instance, "OnEnable");
            return instance;
        }
    }

    public static class Resources
    {
        /// <summary>Finds one of the game's assets by its path, case aside; null where there is none. Like the engine, refuses a component's constructor.</summary>
        public static T Load<T>(string path) where T : Object => GameObject.constructing
            ? throw new InvalidOperationException("Load is not allowed to be called from a MonoBehaviour constructor (or instance field initializer), call it in Awake or Start instead.")
            : RoR2.GameAssets.Find(path) as T;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        /// <summary>
        /// Writes to the console just as Log does, with no warning level, unlike Unity.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine(message);
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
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

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        /// <summary>Rounds half to even, as Unity's does.</summary>
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), 1.1E-44f);
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static void InitState(int seed) => generator = new System.Random(seed);

        public static float value => (float)generator.NextDouble();

        /// <summary>A float between min and max, both included.</summary>
        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 point;
                do
                {
                    point = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                }
                while (point.sqrMagnitude > 1f);
                return point;
            }
        }

        public static Quaternion rotation
        {
            get
            {
                float u = value, v = value * 2f * (float)Math.PI, w = value * 2f * (float)Math.PI;
                float a = (float)Math.Sqrt(1f - u), b = (float)Math.Sqrt(u);
                return new Quaternion(a * (float)Math.Sin(v), a * (float)Math.Cos(v), b * (float)Math.Sin(w), b * (float)Math.Cos(w));
            }
        }
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        /// <summary>The world is the ground plane at height 0: a ray hits it within maxDistance or not at all.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            float distance = ray.direction.y < 0f ? ray.origin.y / -ray.direction.y : -1f;
            if (distance < 0f || distance > maxDistance)
            {
                return false;
            }
            hitInfo.point = ray.origin + ray.direction * distance;
            return true;
        }
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>Whether this process is the server; the host sets it when it starts one.</summary>
        public static bool active { get; set; }

        /// <summary>Everything spawned on the server, in order.</summary>
        public static readonly List<GameObject> objects = new List<GameObject>();

        /// <summary>
        /// Only records the object. UNet's Spawn also replicates it to clients and refuses when the
        /// server is not active, which this stub does not check.
        /// </summary>
        public static void Spawn(GameObject obj) => objects.Add(obj);
    }
}
