// Stand-in for the Unity engine: the part of its API that the game's scripts, the start and the tests call.
// Nothing is rendered; objects, resources, input, time and saved settings work as the scripts expect.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {

  public class Object {
    public string name;

    public static Object Instantiate(Object original) {
      var prefab = (GameObject) original;
      var clone = new GameObject(prefab.name + "(Clone)");
      foreach (var c in prefab.components.Skip(1)) {
        clone.AddComponent(c.GetType());
      }
      return clone;
    }

    // The object and its children end at the end of the first frame that is t seconds on; an asset such
    // as a material holds nothing here to free.
    public static void Destroy(Object obj, float t = 0) {
      if (obj is GameObject o) {
        PlayerLoop.doomed.Add((o, Time.time + t));
      }
    }

    public static T[] FindObjectsOfType<T>() {
      return PlayerLoop.objects.SelectMany(o => o.GetComponents<T>()).ToArray();
    }
  }

  public class GameObject : Object {
    internal List<Component> components = new List<Component>();
    public Transform transform;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, true) { }

    // A prefab loaded from Resources is not in the scene.
    internal GameObject(string name, bool inScene) {
      this.name = name;
      transform = AddComponent<Transform>();
      if (inScene) {
        PlayerLoop.objects.Add(this);
      }
    }

    public T AddComponent<T>() where T : Component {
      return (T) AddComponent(typeof(T));
    }

    internal Component AddComponent(Type type) {
      var c = (Component) Activator.CreateInstance(type);
      c.gameObject = this;
      components.Add(c);
      return c;
    }

    public T GetComponent<T>() {
      return GetComponents<T>().FirstOrDefault();
    }

    public T[] GetComponents<T>() {
      return components.OfType<T>().ToArray();
    }

    public T[] GetComponentsInChildren<T>() {
      return PlayerLoop.objects.Where(o => o.transform.IsChildOf(transform)).SelectMany(o => o.GetComponents<T>()).ToArray();
    }

    public static GameObject Find(string name) {
      return PlayerLoop.objects.FirstOrDefault(o => o.name == name);
    }
  }

  public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T[] GetComponents<T>() {
      return gameObject.GetComponents<T>();
    }
  }

  public class MonoBehaviour : Component {
    internal bool started;

    public void StartCoroutine(IEnumerator routine) {
      PlayerLoop.StartCoroutine(this, routine);
    }

    public void StartCoroutine(string methodName) {
      StartCoroutine((IEnumerator) PlayerLoop.Message(this, methodName).Invoke(this, null));
    }
  }

  // Positions are kept relative to the parent, so a child moves with it; a parent's scale is not applied.
  public class Transform : Component {
    Transform parentTransform;
    public Vector3 localPosition;
    public Vector3 localScale = new Vector3(1, 1, 1);

    public Transform parent {
      get => parentTransform;
      set { var p = position; parentTransform = value; position = p; }
    }

    public Vector3 position {
      get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
      set => localPosition = parentTransform == null ? value : value - parentTransform.position;
    }

    internal bool IsChildOf(Transform t) {
      return this == t || (parentTransform != null && parentTransform.IsChildOf(t));
    }
  }

  public record struct Vector3(float x, float y, float z) {
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
  }

  public record struct Rect(float x, float y, float width, float height);

  public struct Bounds {
    public Vector3 size;
  }

  public struct Color {
    public float r, g, b, a;
    public static Color green => new Color { g = 1, a = 1 };
  }

  public enum TextAnchor { UpperCenter, LowerRight }

  public enum TextureFormat { RGB24 }

  public static class Mathf {
    public static int Abs(int value) => Math.Abs(value);
    public static float Abs(float f) => Math.Abs(f);
  }

  public static class Random {
    static System.Random generator = new System.Random();

    public static void InitState(int seed) {
      generator = new System.Random(seed);
    }

    // The upper bound is excluded, as in Unity.
    public static int Range(int minInclusive, int maxExclusive) {
      return generator.Next(minInclusive, maxExclusive);
    }
  }

  public static class Debug {
    public static void Log(object message) {
      Console.WriteLine(message);
    }
  }

  public static class Time {
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
  }

  public static class Application {
    public static bool isPlaying { get; internal set; } = true;

    public static void Quit() {
      foreach (var b in PlayerLoop.Behaviours()) {
        PlayerLoop.Send(b, "OnApplicationQuit");
      }
      isPlaying = false;
    }
  }

  // Kept in a file in the working directory, so saved values outlive the run.
  public static class PlayerPrefs {
    const string file = "playerprefs.txt";

    static Dictionary<string, int> Read() {
      if (!File.Exists(file)) {
        return new Dictionary<string, int>();
      }
      return File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]));
    }

    public static int GetInt(string key) {
      return Read().TryGetValue(key, out int value) ? value : 0;
    }

    public static void SetInt(string key, int value) {
      var prefs = Read();
      prefs[key] = value;
      File.WriteAllLines(file, prefs.Select(p => p.Key + "=" + p.Value));
    }
  }

  // Reads the folder Resources beside the build: a .png is a Sprite, a .prefab lists its components' types.
  public static class Resources {
    static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

    public static Object Load(string path) {
      string file = Path.Combine(Root, path);
      if (File.Exists(file + ".png")) {
        // The PNG header holds the width and height at bytes 16 and 20; 100 pixels make one unit.
        var png = File.ReadAllBytes(file + ".png");
        var size = new Vector3(BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)) / 100f, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)) / 100f, 0);
        return new Sprite { bounds = new Bounds { size = size } };
      }
      if (!File.Exists(file + ".prefab")) {
        return null;
      }
      var prefab = new GameObject(Path.GetFileName(path), false);
      foreach (var type in File.ReadAllLines(file + ".prefab").Where(l => l.Trim() != "")) {
        prefab.AddComponent(Type.GetType(type.Trim()));
      }
      return prefab;
    }

    public static Object Load(string path, Type systemTypeInstance) {
      var o = Load(path);
      return systemTypeInstance.IsInstanceOfType(o) ? o : null;
    }

    public static T[] LoadAll<T>(string path) where T : Object {
      return Directory.GetFiles(Path.Combine(Root, path)).OrderBy(f => f)
        .Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)))).OfType<T>().ToArray();
    }
  }

  public class Sprite : Object {
    public Bounds bounds;
  }

  public class SpriteRenderer : Component {
    public Sprite sprite;
  }

  // The renderer is not rebuilt: a line keeps its points and nothing more.
  public class LineRenderer : Component {
    Vector3[] points = new Vector3[2];
    public Material material;

    public void SetWidth(float start, float end) { }
    public void SetColors(Color start, Color end) { }

    public void SetVertexCount(int count) {
      points = new Vector3[count];
    }

    public void SetPosition(int index, Vector3 position) {
      points[index] = position;
    }

    public Vector3 GetPosition(int index) {
      return points[index];
    }
  }

  public class Shader {
    public static Shader Find(string name) => new Shader();
  }

  public class Material : Object {
    public Material(Shader shader) { }
  }

  public class AudioSource : Component {
    public void Play() {
      Console.WriteLine("sound: " + gameObject.name + " " + Array.IndexOf(GetComponents<AudioSource>(), this));
    }
  }

  // Nothing is drawn, so ReadPixels captures nothing.
  public class Texture2D : Object {
    public int width, height;

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
      this.width = width;
      this.height = height;
    }

    public void ReadPixels(Rect source, int destX, int destY) { }
    public void Apply() { }
  }

  public static class Screen {
    public static int width => 800;
    public static int height => 480;
  }

  // One screen pixel is one world unit, and the centre of the screen is world (0, 0).
  public class Camera : Component {
    public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault();

    public Vector3 ScreenToWorldPoint(Vector3 position) {
      return position - new Vector3(Screen.width / 2, Screen.height / 2, 0);
    }
  }

  public enum TouchPhase { Began, Moved }

  public struct Touch {
    public TouchPhase phase;
    public Vector3 position;
  }

  // The start sets the touch for one frame.
  public static class Input {
    public static Touch? touch;
    public static int touchCount => touch == null ? 0 : 1;

    public static Touch GetTouch(int index) {
      return touch.Value;
    }
  }

  public class WaitForSeconds {
    internal float seconds;

    public WaitForSeconds(float seconds) {
      this.seconds = seconds;
    }
  }

  public class WaitForEndOfFrame { }
}

namespace UnityEngine.Events {
  public class UnityEvent {
    Action calls;

    public void AddListener(Action call) {
      calls += call;
    }

    public void Invoke() {
      calls?.Invoke();
    }
  }
}

namespace UnityEngine.UI {
  public class Text : Component {
    public string text;
  }

  public class Button : Component {
    public Events.UnityEvent onClick = new Events.UnityEvent();
  }
}

namespace UnityEngine.SceneManagement {
  public static class SceneManager {
    // The open scene ends at the end of the frame, and the start builds the named one.
    public static void LoadScene(string sceneName) {
      PlayerLoop.sceneToLoad = sceneName;
    }
  }
}
