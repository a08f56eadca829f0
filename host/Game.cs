// The start: it does the engine's part. It builds the game's scenes in code (Unity's scene files are not
// written), runs the frames on the stand-in from stubs/, takes typed touches and clicks, one a line, and
// prints the screen as text after each.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Game {

  public static void Main() {
    Boot();
    Console.WriteLine(Show());
    string line;
    while (Application.isPlaying && (line = Console.ReadLine()) != null) {
      Run(line);
      Console.WriteLine(Show());
    }
    // The end of input quits as the exit button does.
    if (Application.isPlaying) {
      if (ClickableButton("exit") != null) {
        Run("click exit");
      }
      else {
        Application.Quit();
      }
    }
  }

  // Registers the scenes and opens the first one.
  public static void Boot() {
    PlayerLoop.scenes["Splash"] = () => new GameObject("Splash").AddComponent<ChangeLevel>();
    PlayerLoop.scenes["Level1"] = Level1;
    SceneManager.LoadScene("Splash");
    PlayerLoop.Frame();
  }

  static void Level1() {
    new GameObject("Main Camera").AddComponent<Camera>();
    var map = new GameObject("Map").AddComponent<Map>();
    // Map plays source 0 on select, 1 on a wrong pair and 2 on a match.
    for (int i = 0; i < 3; i++) {
      map.gameObject.AddComponent<AudioSource>();
    }
    map.txtScore = NewText("Score");
    map.txtMoves = NewText("Moves");
    map.txtTimer = NewText("Timer");
    map.txtGameOver = NewText("GameOver");
    map.txtLevel = NewText("Level");
    map.btnNew = NewButton("new", map.Restart);
    map.btnExit = NewButton("exit", map.Exit);
    map.btnPause = NewButton("pause", map.Pause);
    map.btnPlay = NewButton("play", map.Play);
    map.btnPlay.transform.localPosition = new Vector3(1000, 0, 0);
    NewButton("share", map.ShareClick);
    NewButton("help", map.CloseHelp).transform.parent = new GameObject("Help").transform;
  }

  static Text NewText(string name) {
    return new GameObject(name).AddComponent<Text>();
  }

  static Button NewButton(string name, Action onClick) {
    var button = new GameObject(name).AddComponent<Button>();
    button.onClick.AddListener(onClick);
    return button;
  }

  // touch X Y, drag X1 Y1 X2 Y2 (more points move the same touch on), wait S, click NAME.
  public static void Run(string line) {
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var n = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();
    bool numbers = n.Length > 0 && !n.Any(float.IsNaN);
    string command = words.Length > 0 ? words[0] : "";
    if (command == "click" && words.Length == 2) {
      var button = ClickableButton(words[1]);
      if (button == null) {
        Console.WriteLine("no button " + words[1] + " on the screen");
        return;
      }
      button.onClick.Invoke();
      PlayerLoop.Frame();
    }
    else if (command == "touch" && numbers && n.Length == 2 || command == "drag" && numbers && n.Length >= 4 && n.Length % 2 == 0) {
      for (int i = 0; i < n.Length; i += 2) {
        Input.touch = new Touch { phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved, position = new Vector3(n[i], n[i + 1], 0) };
        PlayerLoop.Frame();
      }
      Input.touch = null;
    }
    else if (command == "wait" && numbers && n.Length == 1) {
      for (int i = 0; i < Math.Ceiling(n[0] / PlayerLoop.step); i++) {
        PlayerLoop.Frame();
      }
    }
    else {
      Console.WriteLine("unknown command or missing number: " + line);
    }
  }

  static Button ClickableButton(string name) {
    var button = GameObject.Find(name)?.GetComponent<Button>();
    return button != null && OnScreen(button.transform.position) ? button : null;
  }

  static Vector3 ToScreen(Vector3 world) {
    return world + new Vector3(Screen.width / 2, Screen.height / 2, 0);
  }

  static bool OnScreen(Vector3 world) {
    var p = ToScreen(world);
    return p.x >= 0 && p.x < Screen.width && p.y >= 0 && p.y < Screen.height;
  }

  static string Point(Vector3 world) {
    var p = ToScreen(world);
    return p.x + "," + p.y;
  }

  // The texts, the buttons on the screen, the sprites a row a line from the top, and the lines drawn.
  public static string Show() {
    var texts = Object.FindObjectsOfType<Text>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t));
    var buttons = Object.FindObjectsOfType<Button>().Where(b => OnScreen(b.transform.position)).Select(b => b.gameObject.name);
    var rows = Object.FindObjectsOfType<SpriteRenderer>().Where(s => OnScreen(s.transform.position))
      .GroupBy(s => ToScreen(s.transform.position).y).OrderByDescending(row => row.Key)
      .Select(row => "y " + row.Key + ": " + string.Join(" ", row.OrderBy(s => s.transform.position.x)
        .Select(s => s.gameObject.name + "@" + ToScreen(s.transform.position).x)));
    var lines = Object.FindObjectsOfType<LineRenderer>().Select(l => "line " + Point(l.GetPosition(0)) + " to " + Point(l.GetPosition(1)));
    return string.Join("\n", new[] { string.Join(" | ", texts), "buttons: " + string.Join(" ", buttons) }.Concat(rows).Concat(lines));
  }
}
