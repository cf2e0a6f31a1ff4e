using System;
using UnityEngine;

/// <summary>
/// Plain stand-ins for the engine's modules that the game uses: navigation on the ground plane
/// y = 0, video, UI image and TextMeshPro text. They keep state for the host to read; nothing is drawn.
/// </summary>
namespace UnityEngine.AI
{
    /// <summary>Walks straight toward its destination at speed units a second and lands exactly on it.</summary>
    public sealed class NavMeshAgent : Component
    {
        bool hasPath;

        public float speed = 3.5f;
        public float stoppingDistance;
        public Vector3 destination { get; private set; }
        /// <summary>True from SetDestination to the agent's next Update; a standing agent reads 0 left till then.</summary>
        public bool pathPending { get; private set; }
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, destination) : 0f;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            pathPending = true;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            hasPath = false;
            return true;
        }

        void Update()
        {
            hasPath |= pathPending;
            pathPending = false;
            float left = remainingDistance;
            float step = speed * Time.deltaTime;
            if (left > 0f)
            {
                transform.position = left <= step ? destination : transform.position + (destination - transform.position) * (step / left);
            }

            hasPath = remainingDistance > 0f;
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    /// <summary>The navmesh is the whole ground plane y = 0.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
            return Math.Abs(sourcePosition.y) <= maxDistance;
        }
    }
}

namespace UnityEngine.Video
{
    /// <summary>Blank placeholder art: a name and a length in seconds.</summary>
    public sealed class VideoClip : Object
    {
        public double length;
    }

    public sealed class VideoPlayer : Component
    {
        public VideoClip clip;
        public bool isLooping;
        public event Action<VideoPlayer> loopPointReached;

        /// <summary>Nothing is shown; the clip set is what the screen plays.</summary>
        public void Play()
        {
        }
    }
}

namespace UnityEngine.UI
{
    public sealed class Image : Component
    {
        public float fillAmount = 1f;
    }
}

namespace TMPro
{
    public sealed class TextMeshProUGUI : Component
    {
        public string text;
    }
}
