using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// <summary>
/// Plain stand-in for the Unity engine's player loop, build settings and scene manager, and for the
/// editor's serializer (Inspector.Set). The host calls Engine.Step once per frame.
/// </summary>
namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new();
        internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new();
        internal static int pendingScene = -1;
        internal static int activeScene = -1;
        static readonly HashSet<Component> started = new();

        /// <summary>The build settings: the scene builder of each build index.</summary>
        public static Action[] buildSettings = Array.Empty<Action>();

        /// <summary>Whether a scene load waits for the next frame.</summary>
        public static bool sceneLoadPending => pendingScene >= 0;

        /// <summary>One frame: a pending scene load, Start, Update, due Invokes, coroutines, LateUpdate.</summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            if (pendingScene >= 0)
            {
                objects.Clear();
                coroutines.Clear();
                invokes.Clear();
                started.Clear();
                activeScene = pendingScene;
                pendingScene = -1;
                buildSettings[activeScene]();
            }

            var live = objects.Where(gameObject => gameObject.activeInHierarchy).SelectMany(gameObject => gameObject.components).ToList();
            Send(live.Where(component => IsLive(component) && started.Add(component)).ToList(), "Start");
            Send(live, "Update");
            foreach (var invoke in invokes.ToArray())
            {
                if (invoke.time <= Time.time)
                {
                    invokes.Remove(invoke);
                    if (IsLive(invoke.owner))
                    {
                        Send(invoke.owner, invoke.method);
                    }
                }
            }

            foreach (var coroutine in coroutines.ToArray())
            {
                if (!IsLive(coroutine.owner) || !coroutine.routine.MoveNext())
                {
                    coroutines.Remove(coroutine);
                }
            }

            Send(live, "LateUpdate");
            Input.Clear();
        }

        static bool IsLive(Component component) => component.gameObject.activeInHierarchy;

        static void Send(List<Component> components, string methodName)
        {
            foreach (var component in components)
            {
                if (IsLive(component))
                {
                    Send(component, methodName);
                }
            }
        }

        static void Send(Component component, string methodName)
        {
            // Messages are found by name, private or public, as the engine does.
            var method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    /// <summary>Stands in for the editor's serializer: sets a serialized field by name.</summary>
    public static class Inspector
    {
        public static T Set<T>(this T target, string field, object value) where T : Object
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
            return target;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    /// <summary>A load takes effect at the start of the next frame.</summary>
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.pendingScene = sceneBuildIndex;
        }

        public static Scene GetActiveScene()
        {
            return new Scene { buildIndex = Engine.activeScene };
        }
    }
}
