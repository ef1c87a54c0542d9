// Stand-in for the Unity engine's plain parts (UnityEngine, UnityEngine.UI, UnityEngine.EventSystems):
// renderers, sprites, camera and screen, animator, audio, particles, input, PlayerPrefs, Random, UI,
// and the Android bridge, which prints the call it would make on a device. Nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public class Renderer : Component {
        public bool enabled = true;
        public int sortingLayerID;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public override Bounds bounds =>
            sprite ? new Bounds(transform.position + sprite.bounds.center, sprite.bounds.size) : base.bounds;
    }

    public class TrailRenderer : Renderer { }

    public class Texture2D : Object {
        /// <summary>
        /// Width and height are ignored here; in Unity they size a real texture.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object {
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds => new Bounds((new Vector2(rect.width, rect.height) / 2 - pivot) / pixelsPerUnit,
                                           new Vector2(rect.width, rect.height) / pixelsPerUnit);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public class Camera : Behaviour {
        public float orthographicSize = 5;
        public static Camera current { get; internal set; }
        public static Camera main =>
            Engine.Active().Where(g => g.CompareTag("MainCamera")).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c);
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 position) {
            float unitsPerPixel = 2 * orthographicSize / pixelHeight;
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - pixelWidth / 2f) * unitsPerPixel, c.y + (position.y - pixelHeight / 2f) * unitsPerPixel, c.z + position.z);
        }
    }

    public static class Screen {
        /// <summary>
        /// Fixed at 320 by 180 here; Unity reports the actual screen or window size.
        /// </summary>
        public static int width => 320;
        public static int height => 180;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public class Animator : Behaviour {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetTrigger(string name) => parameters[name] = true;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && (bool)v;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true after Play until Stop, while in Unity it turns false when the clip
        /// ends. PlayOneShot plays nothing here.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) { }
    }

    public static class AudioListener {
        public static bool pause { get; set; }
    }

    public class ParticleSystem : Component {
        public float duration = 1;
        [SerializeField] internal bool emissionEnabled = true;
        [SerializeField] internal float rate = 10;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public EmissionModule emission => new EmissionModule { system = this };

        public struct EmissionModule {
            internal ParticleSystem system;
            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
            public MinMaxCurve rateOverTime {
                get => new MinMaxCurve { constantMax = system.rate };
                set => system.rate = value.constantMax;
            }
        }

        public struct MinMaxCurve {
            public float constantMax;
        }
    }

    public class RectTransform : Component {
        public Vector2 anchoredPosition;
    }

    public enum KeyCode { Space = 32, Escape = 27, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, LeftControl = 306 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    // A key or touch given to Engine.Press / Engine.Touch is down for the next frame only.
    public static class Input {
        internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        internal static List<Touch> touchesPressed = new List<Touch>(), touches = new List<Touch>();
        public static bool touchSupported { get; set; }
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        // Unity's default input settings: Jump is Space, Fire1 is Left Ctrl (and f, which a terminal can send).
        public static bool GetButtonDown(string buttonName) =>
            buttonName == "Jump" ? down.Contains(KeyCode.Space)
            : buttonName == "Fire1" && (down.Contains(KeyCode.LeftControl) || down.Contains(KeyCode.F));

        internal static void NextFrame() {
            (down, pressed) = (pressed, down);
            pressed.Clear();
            (touches, touchesPressed) = (touchesPressed, touches);
            touchesPressed.Clear();
        }
    }

    // Kept in a file between runs; the PLAYERPREFS_FILE setting names it (PlayerPrefs.txt by default).
    public static class PlayerPrefs {
        static Dictionary<string, object> prefs;
        static string file => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "PlayerPrefs.txt";

        static Dictionary<string, object> Prefs {
            get {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (File.Exists(file))
                    foreach (string[] p in File.ReadAllLines(file).Select(l => l.Split('\t')).Where(p => p.Length == 3))
                        prefs[p[0]] = p[1] == "i" ? int.Parse(p[2]) : p[1] == "f" ? float.Parse(p[2], CultureInfo.InvariantCulture) : (object)p[2];
                return prefs;
            }
        }

        static void Set(string key, object value) {
            Prefs[key] = value;
            File.WriteAllLines(file, prefs.Select(p => p.Key + "\t" + (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t"
                + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
        }

        static T Get<T>(string key, T defaultValue) => Prefs.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static bool HasKey(string key) => Prefs.ContainsKey(key);

        public static void DeleteAll() {
            Prefs.Clear();
            File.Delete(file);
        }
    }

    public static class Random {
        static System.Random random = new System.Random();
        public static int seed { get; private set; }

        public static void InitState(int seed) {
            Random.seed = seed;
            random = new System.Random(seed);
        }

        public static float value => (float)(random.Next() / (double)(int.MaxValue - 1));
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + value * (maxInclusive - minInclusive);
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application {
        public static bool isPlaying => true;
        public static void Quit() => Engine.quit = true;
        /// <summary>
        /// Writes no file here, unlike Unity.
        /// </summary>
        public static void CaptureScreenshot(string filename) { }
    }

    public static class Gizmos {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class AndroidJavaObject {
        protected readonly string name;
        public AndroidJavaObject(string name) { this.name = name; }
        /// <summary>
        /// Builds a new object named after the field, where Unity reads a Java static field.
        /// </summary>
        public T GetStatic<T>(string fieldName) => (T)Activator.CreateInstance(typeof(T), name + "." + fieldName);

        /// <summary>
        /// Only prints the call and returns the type's default; Unity calls into Java on Android.
        /// </summary>
        public T Call<T>(string methodName, params object[] args) {
            Console.WriteLine("Android: " + name + "." + methodName + "(" + string.Join(", ", args) + ")");
            return default;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.UI {
    public class Text : Behaviour {
        public string text = "";
    }

    public class Image : Behaviour {
        public Sprite sprite;
        public bool raycastTarget = true;
        public Color color = Color.white;
    }
}

namespace UnityEngine.EventSystems {
    public class PointerEventData { }

    public interface IPointerClickHandler {
        void OnPointerClick(PointerEventData eventData);
    }
}
