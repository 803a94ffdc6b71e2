// Stand-in for the Unity engine (not Unity's code): camera, screen, cursor, audio, animator,
// renderers and assets. Nothing is drawn or heard: each keeps the state the game sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None)
            .FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>Pixels from the bottom left, and z the depth in front of the camera (negative behind it).</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            float aspect = (float)Screen.width / Screen.height;
            return new Vector3((1 + local.x / (halfHeight * aspect)) * 0.5f * Screen.width,
                (1 + local.y / halfHeight) * 0.5f * Screen.height, local.z);
        }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    /// <summary>Editor drawing: nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>A blank placeholder for a sound: a name and a length of silence.</summary>
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        float startTime;
        bool playing;

        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float pitch = 1f;

        /// <summary>The last clip played over the others with PlayOneShot.</summary>
        public AudioClip lastOneShot { get; private set; }

        public bool isPlaying => playing && clip != null && (loop || Time.time - startTime < clip.length / Mathf.Abs(pitch));

        /// <summary>Seconds since the clip was last started.</summary>
        public float time => isPlaying ? Time.time - startTime : 0f;

        public void Play()
        {
            playing = clip != null;
            startTime = Time.time;
        }

        public void Pause() => playing = false;
        public void Stop() => playing = false;
        public void PlayOneShot(AudioClip oneShot, float volumeScale) => lastOneShot = oneShot;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

        public static int StringToHash(string name) => name.Aggregate(17, (hash, c) => unchecked(hash * 31 + c));

        public void SetFloat(int id, float value) => parameters[id] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        public void SetTrigger(int id) => parameters[id] = true;
        public bool GetBool(string name) => parameters.TryGetValue(StringToHash(name), out object v) && (bool)v;
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material ownMaterial;
        public Material material { get => ownMaterial ??= new Material(); set => ownMaterial = value; }
    }

    public class MeshRenderer : Renderer { }

    /// <summary>A blank placeholder for a picture: a name and nothing else.</summary>
    public class Sprite : Object { }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}
