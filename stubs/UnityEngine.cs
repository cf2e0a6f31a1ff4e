/*
 * Imitates the engine's core types with plain fields and reflection, and Engine.Step drives them
 * frame by frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// <summary>
/// Plain stand-in for the Unity engine's core (UnityEngine): objects, components, transforms, math,
/// time, input, audio and animator state. Nothing is rendered or heard; the ground plane y = 0 is the
/// only physics. Engine.Step runs the frames.
/// </summary>
namespace UnityEngine
{
    public sealed class SerializeField : Attribute
    {
    }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// Unlike Unity, the clone is always made active here, even from an inactive original such
        /// as a citizen prefab, and no Awake runs on its components.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            // Copies the hierarchy, then points every field that referred into the original at the copy.
            var map = new Dictionary<Object, Object>();
            var copy = Copy(original, null, map);
            copy.SetActive(true);
            foreach (var pair in map)
            {
                for (var type = pair.Value.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(pair.Value) is Object target && map.TryGetValue(target, out var mapped))
                        {
                            field.SetValue(pair.Value, mapped);
                        }
                    }
                }
            }

            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(parent == null ? original.name + "(Clone)" : original.name);
            copy.SetActive(original.activeSelf);
            copy.transform.position = original.transform.position;
            copy.transform.parent = parent;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var component in original.components)
            {
                if (component is Transform)
                {
                    continue;
                }

                // An animator keeps only runtime state, so the copy starts with its own empty one.
                var clone = component is Animator ? new Animator() : (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                map[component] = clone;
                copy.components.Add(clone);
            }

            foreach (Transform child in original.transform)
            {
                Copy(child.gameObject, copy.transform, map);
            }

            return copy;
        }

        public static T FindObjectOfType<T>() where T : Component
        {
            return Engine.objects.Where(gameObject => gameObject.activeInHierarchy).Select(gameObject => gameObject.GetComponent<T>()).FirstOrDefault(found => found != null);
        }

        /// <summary>
        /// Destruction is immediate here and handles game objects only; Unity defers it to the end
        /// of the frame and also destroys a component passed in.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.destroyed = true;
                Engine.objects.Remove(gameObject);
                foreach (Transform child in gameObject.transform)
                {
                    Destroy(child.gameObject);
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool destroyed;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public static GameObject Find(string name)
        {
            return Engine.objects.Find(gameObject => gameObject.activeInHierarchy && gameObject.name == name);
        }

        /// <summary>
        /// Only the flag changes here; Unity would also send OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>
        /// Unlike Unity, Awake is not called on the new component.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Unlike Unity's, this returns no Coroutine and never reads what a step yields, so every
        /// yield waits exactly one frame.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                Engine.coroutines.Add((this, routine));
            }
        }

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add((this, methodName, Time.time + time));
        }
    }

    public sealed class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new();
        Transform parentTransform;

        /// <summary>
        /// A plain world position: unlike in Unity, moving a parent does not move its children.
        /// </summary>
        public Vector3 position;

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

        public Transform Find(string path)
        {
            var found = this;
            foreach (var part in path.Split('/'))
            {
                found = found?.children.Find(child => child.gameObject.name == part);
            }

            return found;
        }

        /// <summary>Nothing is drawn, so the direction faced is not kept.</summary>
        public void LookAt(Vector3 worldPosition)
        {
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 0f ? this * (1f / magnitude) : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        public override string ToString()
        {
            return $"({x:F2}, {y:F2}, {z:F2})";
        }
    }

    public struct Quaternion
    {
        Vector3 axis;
        float angle;

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            return new Quaternion { axis = axis.normalized, angle = angle * MathF.PI / 180f };
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            // Rodrigues' rotation; with the engine's axes, 90 degrees about up turns (0, 0, 1) into (1, 0, 0).
            Vector3 k = rotation.axis;
            float cos = MathF.Cos(rotation.angle);
            float dot = k.x * point.x + k.y * point.y + k.z * point.z;
            var cross = new Vector3(k.y * point.z - k.z * point.y, k.z * point.x - k.x * point.z, k.x * point.y - k.y * point.x);
            return point * cos + cross * MathF.Sin(rotation.angle) + k * (dot * (1f - cos));
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color cyan => new Color { g = 1f, b = 1f, a = 1f };
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp(t, 0f, 1f);
        }
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        public static int Range(int minInclusive, int maxExclusive)
        {
            return generator.Next(minInclusive, maxExclusive);
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * (float)generator.NextDouble();
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float radius = MathF.Sqrt((float)generator.NextDouble());
                float angle = 2f * MathF.PI * (float)generator.NextDouble();
                return new Vector2 { x = radius * MathF.Cos(angle), y = radius * MathF.Sin(angle) };
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        None,
        E,
        F,
        Escape
    }

    /// <summary>One frame's input, set by the host and cleared by Engine.Step at the end of the frame.</summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> keysDown = new();
        public static readonly HashSet<int> buttonsDown = new();
        public static readonly HashSet<int> buttonsHeld = new();
        public static readonly Dictionary<string, float> axes = new();

        public static Vector3 mousePosition;

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);
        public static bool GetMouseButton(int button) => buttonsHeld.Contains(button);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var value) ? value : 0f;

        internal static void Clear()
        {
            keysDown.Clear();
            buttonsDown.Clear();
            buttonsHeld.Clear();
            axes.Clear();
        }
    }

    public static class Application
    {
        public static bool hasQuit { get; private set; }

        public static void Quit()
        {
            hasQuit = true;
        }
    }

    public static class Gizmos
    {
        public static Color color;

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public sealed class Animator : Component
    {
        readonly Dictionary<string, bool> bools = new();
        public readonly HashSet<string> triggers = new();

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var value) && value;
        public void SetTrigger(string name) => triggers.Add(name);
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1f;
        public int playCount { get; private set; }

        public void Play()
        {
            playCount++;
        }
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    /// <summary>Looks straight down: a screen point (x, y) is the ground point (x, 0, y).</summary>
    public sealed class Camera : Component
    {
        public static Camera main => FindObjectOfType<Camera>();

        public Ray ScreenPointToRay(Vector3 pos)
        {
            return new Ray { origin = new Vector3(pos.x, transform.position.y, pos.y), direction = new Vector3(0f, -1f, 0f) };
        }
    }

    public static class Physics
    {
        /// <summary>Hits the ground plane y = 0 only.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            float distance = -ray.origin.y / ray.direction.y;
            hitInfo = new RaycastHit { point = ray.origin + ray.direction * distance };
            return distance >= 0f;
        }
    }
}
