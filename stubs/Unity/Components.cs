// Plain stand-in for the rest of the Unity API that the scripts touch: rendering, audio and particle components
// (they only keep their state), input, logging, application, JSON, scene loading, UI, TextMeshPro, the Input
// System's PlayerInput, Animation Rigging, and the namespaces that the scripts import without using.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }

    public class AudioListener : Behaviour { }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>No sound device: playing writes the clip's name to the log.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float spatialBlend;

        public void Play() => Debug.Log("[sound] " + clip?.name);
        public void PlayDelayed(float delay) => Debug.Log("[sound] " + clip?.name + " after " + delay + " s");
        public void Pause() { }
    }

    public enum ParticleSystemStopBehavior { StopEmitting }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        /// <summary>
        /// Both arguments are ignored and only this flag changes; Unity also stops child systems
        /// when withChildren is true.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;
    }

    public class Mesh : Object { }

    public class SkinnedMeshRenderer : Component
    {
        public Mesh sharedMesh;
    }

    public class LineRenderer : Component
    {
        public Vector3[] positions = new Vector3[2];
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    /// <summary>A UI element's rectangle; only its size is kept.</summary>
    public class RectTransform : Component
    {
        public Vector2 sizeDelta;
    }

    public enum KeyCode { B, C, G, H, J, U, Escape }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        /// <summary>The example presses a key; it is down during the next frame.</summary>
        public static void Press(KeyCode key) => pressed.Add(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        internal static void EndFrame() => pressed.Clear();
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard error instead of Unity's Console window and player log.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
    }

    public static class Application
    {
        public static int targetFrameRate;

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WaveShooter");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Only sets a flag for the driving loop to read; Unity's Quit ends the player and is
        /// ignored in the Editor.
        /// </summary>
        public static void Quit() => Engine.quitRequested = true;
    }

    /// <summary>Public fields to and from JSON, like the engine's.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json differs from JsonUtility here: it also writes public properties and
        /// skips private [SerializeField] fields, where JsonUtility does the opposite.
        /// </summary>
        static JsonSerializerOptions Options(bool pretty) => new JsonSerializerOptions { IncludeFields = true, WriteIndented = pretty };
        public static string ToJson(object obj, bool prettyPrint) => JsonSerializer.Serialize(obj, obj.GetType(), Options(prettyPrint));
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options(false));
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Loads at the start of the next frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.sceneToLoad = sceneBuildIndex;

        internal static void SceneLoaded(int index) => sceneLoaded?.Invoke(new Scene { buildIndex = index }, LoadSceneMode.Single);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        /// <summary>
        /// Because this list is a serialized field, Instantiate copies listeners added at run time
        /// to the clone; Unity keeps runtime listeners out of serialization, so its clones start
        /// without them.
        /// </summary>
        [SerializeField] List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = new Color(1, 1, 1);
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Behaviour
    {
        public UnityEvent onValueChanged = new UnityEvent();
        [SerializeField] float m_Value;

        public float value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged.Invoke();
            }
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
    }

    public class TMP_InputField : Behaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : Behaviour
    {
        public int value;
    }
}

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        readonly object value;
        public InputValue(object value) { this.value = value; }
        public bool isPressed => value is float f ? f >= 0.5f : value is Vector2 v && v.magnitude > 0f;
        public T Get<T>() => (T)value;
    }

    /// <summary>Sends On&lt;Action&gt; messages to its object while enabled.</summary>
    public class PlayerInput : Behaviour
    {
        public void Send(string action, InputValue value)
        {
            if (enabled) Engine.SendMessage(gameObject, "On" + action, value);
        }
    }
}

namespace UnityEngine.Animations.Rigging
{
    public class ChainIKConstraint : Behaviour
    {
        public float weight = 1f;
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : System.Exception { }
}

namespace Unity.Collections
{
    public struct FixedString64Bytes { }
}
