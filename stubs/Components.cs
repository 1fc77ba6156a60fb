// Stand-in for the Unity engine, written from its callers: the built-in components and the static services that the
// scripts use. The host sets Input and reads Application.quitRequested; no rendering, collisions or sound output.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public float mass = 1f;

        public Vector3 position { get => transform.position; set => transform.position = value; }
    }

    public class Collider : Behaviour { }

    public class BoxCollider : Collider { }

    public class Collision
    {
        public GameObject gameObject;
    }

    public class Material
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public class LineRenderer : Renderer
    {
        public int positionCount;
        public Vector3[] positions = new Vector3[0];

        public void SetPositions(Vector3[] newPositions) => positions = newPositions;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public int pixelWidth = 1920;
        public int pixelHeight = 1080;

        /// <summary>
        /// This stub returns the first Camera on any active object, with no tag check, unlike
        /// Unity, which returns the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();

        float HalfHeight(float depth) => depth * (float)Math.Tan(fieldOfView * Math.PI / 360.0);

        // A perspective camera looking along its forward: 0 to 1 across the view, z the depth in front of it.
        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 p = transform.rotation.Inverse() * (position - transform.position);
            float halfHeight = HalfHeight(p.z);
            return new Vector3(0.5f + p.x / (2f * halfHeight * pixelWidth / pixelHeight), 0.5f + p.y / (2f * halfHeight), p.z);
        }

        public Ray ScreenPointToRay(Vector3 position) {
            float halfHeight = HalfHeight(1f);
            Vector3 direction = new Vector3((2f * position.x / pixelWidth - 1f) * halfHeight * pixelWidth / pixelHeight, (2f * position.y / pixelHeight - 1f) * halfHeight, 1f);
            return new Ray(transform.position, transform.rotation * direction);
        }
    }

    public class AudioClip : Object { }

    public class Sprite : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool mute;
        public bool playOnAwake = true;
        public int timeSamples;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }

    public enum KeyCode { Escape, P }

    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool[] mouseButtons = new bool[3];
        // Keys pressed in this frame; cleared after it.
        public static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool GetMouseButton(int button) => mouseButtons[button];
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float timeScale = 1f;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, int> ints = new Dictionary<string, int>();

        /// <summary>
        /// Values live only in memory in this stub and are lost when the process ends, unlike
        /// Unity, which saves them to disk.
        /// </summary>
        public static int GetInt(string key) => ints.GetValueOrDefault(key);
        public static void SetInt(string key, int value) => ints[key] = value;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 direction, Color color) { }
    }

    public static class Application
    {
        public static bool quitRequested;

        public static void Quit() => quitRequested = true;
    }
}
