// Stand-in for the Unity engine, which cannot run here. It holds only the members that src/ and
// the example call, and a frame loop (Frames) that does the engine's part. Nothing is rendered,
// objects do not collide with each other, nothing rotates, and setting a parent keeps localPosition.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(float k, Vector3 v) => new Vector3(k * v.x, k * v.y, k * v.z);
    }

    public struct Color
    {
        public float r, g, b, a;
    }

    public class Material
    {
        public Color color = new Color { r = 1, g = 1, b = 1, a = 1 };
    }

    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Copies the original's GameObject with its components and children under parent, and
        /// returns the copy's counterpart of original. Public fields are copied, as the editor
        /// copies serialized ones; the copies' scripts then get Awake.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            List<MonoBehaviour> scripts = new List<MonoBehaviour>();
            GameObject copy = Copy(source, parent, scripts);
            copy.name += "(Clone)";
            foreach (MonoBehaviour script in scripts)
                script.Send("Awake");
            if (original is GameObject)
                return copy as T;
            return copy.components[source.components.IndexOf(original as Component)] as T;
        }

        private static GameObject Copy(GameObject source, Transform parent, List<MonoBehaviour> scripts)
        {
            GameObject copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            copy.transform.parent = parent;
            foreach (Component part in source.components)
            {
                Component twin = part is Transform ? copy.transform : copy.Add(part.GetType());
                foreach (FieldInfo field in part.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    field.SetValue(twin, field.GetValue(part));
                if (twin is MonoBehaviour script)
                    scripts.Add(script);
            }
            for (int i = 0; i < source.transform.childCount; i++)
                Copy(source.transform.GetChild(i).gameObject, copy.transform, scripts);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Add(typeof(Transform));
            Frames.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        internal Component Add(Type type)
        {
            Component part = (Component)Activator.CreateInstance(type);
            part.gameObject = this;
            components.Add(part);
            return part;
        }

        public T AddComponent<T>() where T : Component
        {
            T part = (T)Add(typeof(T));
            (part as MonoBehaviour)?.Send("Awake");
            return part;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>This object's components of type T, then its children's, depth first.</summary>
        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>Runs the named IEnumerator method to its first yield; the frame loop resumes it.</summary>
        public void StartCoroutine(string methodName)
        {
            IEnumerator routine = (IEnumerator)Send(methodName);
            if (routine.MoveNext())
                Frames.coroutines.Add(routine);
        }

        public void Invoke(string methodName, float time) => Frames.invokes.Add((this, methodName, Time.time + time));

        /// <summary>Calls a script message, a private method found by name as Unity does, if there is one.</summary>
        internal object Send(string message, params object[] args)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return method?.Invoke(this, method.GetParameters().Length == 0 ? null : args);
        }
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        internal bool grounded;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class Collision
    {
    }

    public static class Random
    {
        private static readonly System.Random source = new System.Random();

        /// <summary>A float from min to max, both ends included.</summary>
        public static float Range(float min, float max) => min + (max - min) * source.Next(int.MaxValue) / (float)(int.MaxValue - 1);

        /// <summary>An int from min up to max, max excluded.</summary>
        public static int Range(int min, int max) => source.Next(min, max);
    }

    public static class Time
    {
        public static float time => Frames.frame / Frames.rate;
    }

    public enum KeyCode
    {
        F,
        Q,
    }

    public static class Input
    {
        /// <summary>True in the frame in which that key, a lower-case letter, was pressed.</summary>
        public static bool GetKeyDown(string name) => Frames.keys.Contains(name);

        public static bool GetKeyDown(KeyCode key) => GetKeyDown(key.ToString().ToLowerInvariant());
    }

    /// <summary>
    /// The engine's frame loop, which Unity runs and this stand-in leaves to the example and the tests.
    /// </summary>
    public static class Frames
    {
        internal const float rate = 60f;
        internal static int frame;
        internal static string[] keys = new string[0];
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<IEnumerator> coroutines = new List<IEnumerator>();
        internal static readonly List<(MonoBehaviour script, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();

        /// <summary>Empties the scene and sets the time back to 0.</summary>
        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            frame = 0;
        }

        /// <summary>Runs one frame of 1/60 s in which the given keys are pressed.</summary>
        public static void Step(params string[] pressed)
        {
            keys = pressed;
            List<IEnumerator> running = new List<IEnumerator>(coroutines);
            MonoBehaviour[] scripts = Active<MonoBehaviour>();
            foreach (MonoBehaviour script in scripts.Where(script => !script.started))
            {
                script.started = true;
                script.Send("Start");
            }
            foreach (MonoBehaviour script in scripts)
                script.Send("Update");

            foreach (IEnumerator routine in running)
            {
                if (!routine.MoveNext())
                    coroutines.Remove(routine);
            }

            foreach (var call in invokes.Where(call => Time.time >= call.due).ToArray())
            {
                invokes.Remove(call);
                call.script.Send(call.method);
            }

            foreach (Rigidbody body in Active<Rigidbody>().Where(body => !body.isKinematic))
                Move(body);

            keys = new string[0];
            frame++;
        }

        /// <summary>Falls under gravity; on reaching the ground at y = 0 it stops there and, on first contact, its scripts get OnCollisionEnter.</summary>
        private static void Move(Rigidbody body)
        {
            if (body.useGravity)
                body.velocity.y -= 9.81f / rate;
            Vector3 position = body.transform.position + (1 / rate) * body.velocity;
            bool landed = position.y <= 0;
            if (landed)
            {
                position.y = 0;
                body.velocity = Vector3.zero;
            }
            body.transform.position = position;
            if (landed && !body.grounded)
            {
                foreach (MonoBehaviour script in body.gameObject.components.OfType<MonoBehaviour>())
                    script.Send("OnCollisionEnter", new Collision());
            }
            body.grounded = landed;
        }

        private static T[] Active<T>() =>
            objects.Where(item => item.activeInHierarchy).SelectMany(item => item.components.OfType<T>()).ToArray();
    }
}
