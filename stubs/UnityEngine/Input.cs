// Stand-in for Unity's Input and Time, set by the host, and for the engine's frame, which the host
// runs through HostFrame (a stand-in only type: Unity runs its frames itself).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        L,
        F6,
        F7,
        LeftAlt,
        RightAlt
    }

    public static class Input
    {
        /// <summary>Keys that went down this frame; HostFrame.Run clears them after the frame.</summary>
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        /// <summary>Keys held down, set by the host.</summary>
        public static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
        public static bool GetKey(KeyCode key) => KeysHeld.Contains(key) || KeysDown.Contains(key);
    }

    public static class Time
    {
        public static float unscaledTime { get; set; }
    }

    public static class HostFrame
    {
        /// <summary>
        /// Update, then LateUpdate, on every live MonoBehaviour whose GameObject is active.
        /// </summary>
        public static void Run()
        {
            foreach (string message in new[] { "Update", "LateUpdate" })
                foreach (MonoBehaviour behaviour in Object.Live.OfType<MonoBehaviour>().ToArray())
                    if (behaviour && behaviour.gameObject.activeInHierarchy) behaviour.Call(message);
            Input.KeysDown.Clear();
        }

        /// <summary>
        /// Destroys every live GameObject, so that a new host starts from an empty scene.
        /// </summary>
        public static void Clear()
        {
            foreach (GameObject gameObject in Object.Live.OfType<GameObject>().ToArray()) Object.Destroy(gameObject);
            Object.Live.Clear();
            Input.KeysDown.Clear();
            Input.KeysHeld.Clear();
        }
    }
}
