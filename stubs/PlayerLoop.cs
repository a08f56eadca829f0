// Stand-in for the Unity engine's player loop: runs the scene's behaviours frame by frame at a fixed time
// step, resumes their coroutines, ends destroyed objects and opens the scenes that the start registers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

  public static class PlayerLoop {
    public const float step = 1 / 16f;
    public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
    internal static List<GameObject> objects = new List<GameObject>();
    internal static List<(GameObject obj, float at)> doomed = new List<(GameObject, float)>();
    internal static string sceneToLoad;
    static List<Routine> routines = new List<Routine>();
    static int frame;

    class Routine {
      public MonoBehaviour owner;
      public IEnumerator body;
      public int frame;
      public float at;
      public bool endOfFrame;
    }

    public static void Reset() {
      frame = 0;
      objects.Clear();
      doomed.Clear();
      routines.Clear();
      Application.isPlaying = true;
    }

    // Update on each started behaviour, then coroutines, then the ends of destroyed objects and the
    // scene to open; Start runs on each new behaviour at the end of the frame, before its first Update.
    public static void Frame() {
      Time.time = frame * step;
      Time.deltaTime = step;
      foreach (var b in Behaviours().Where(b => b.started)) {
        Send(b, "Update");
      }
      Resume(false);
      Resume(true);
      foreach (var d in doomed.Where(d => d.at <= Time.time).ToList()) {
        doomed.Remove(d);
        objects.RemoveAll(o => o.transform.IsChildOf(d.obj.transform));
      }
      if (sceneToLoad != null) {
        objects.Clear();
        doomed.Clear();
        routines.Clear();
        scenes[sceneToLoad]();
        sceneToLoad = null;
      }
      foreach (var b in Behaviours().Where(b => !b.started)) {
        b.started = true;
        Send(b, "Start");
      }
      frame++;
    }

    internal static List<MonoBehaviour> Behaviours() {
      return objects.SelectMany(o => o.GetComponents<MonoBehaviour>()).ToList();
    }

    // Messages are found by name, private ones too.
    internal static MethodInfo Message(MonoBehaviour b, string name) {
      return b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    }

    internal static void Send(MonoBehaviour b, string message) {
      Message(b, message)?.Invoke(b, null);
    }

    internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body) {
      var r = new Routine { owner = owner, body = body };
      routines.Add(r);
      Run(r);
    }

    static void Run(Routine r) {
      if (!r.body.MoveNext()) {
        routines.Remove(r);
        return;
      }
      r.frame = frame;
      r.endOfFrame = r.body.Current is WaitForEndOfFrame;
      r.at = Time.time + (r.body.Current is WaitForSeconds w ? w.seconds : 0);
    }

    static void Resume(bool endOfFrame) {
      foreach (var r in routines.ToList()) {
        bool due = endOfFrame || (r.frame < frame && r.at <= Time.time);
        if (r.endOfFrame == endOfFrame && due && objects.Contains(r.owner.gameObject)) {
          Run(r);
        }
      }
    }
  }
}
