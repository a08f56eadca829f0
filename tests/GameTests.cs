using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game as the start runs it: its scenes, typed commands and the printed screen, on a seeded deal.
public class GameTests {
  /// <summary>
  /// The rule-based pair searches call First, which throws when no pair matches, so those tests
  /// depend on the deal this seed gives.
  /// </summary>
  const int Seed = 2;
  /// <summary>
  /// Holds everything the test prints; Do slices it by length and never clears it.
  /// </summary>
  readonly StringWriter output = new StringWriter();

  /// <summary>
  /// The id is the number after "item" in the sprite's name; x and y are screen pixels.
  /// </summary>
  record Tile(int id, int x, int y);

  // A fresh engine, no saved level but the one given, a new ad manager and a seeded deal.
  void Fresh(int savedLevel) {
    // PlayerPrefs keeps its values in this file in the working directory, so a level saved by an
    // earlier test would otherwise be read back.
    File.Delete("playerprefs.txt");
    // GetInt returns 0 for a missing key, so 0 means no saved level and nothing is written.
    if (savedLevel != 0) {
      PlayerPrefs.SetInt("level", savedLevel);
    }
    // Resets isPlaying to true as well, because an exit test quits.
    PlayerLoop.Reset();
    // A new manager starts with an empty banner list, so banner ids count from 1 in every test,
    // which the "banner 1" and "banner 2" checks rely on.
    SA_Singleton<UM_AdManager>.instance = new UM_AdManager();
    UnityEngine.Random.InitState(Seed);
    Console.SetOut(output);
  }

  string Boot(int savedLevel = 0) {
    Fresh(savedLevel);
    Game.Boot();
    return output.ToString();
  }

  // Level1 open and the help closed.
  void Play(int savedLevel = 0) {
    Boot(savedLevel);
    Do("wait 2", "click help");
  }

  // What the commands print, then the screen after them.
  string Do(params string[] commands) {
    int from = output.GetStringBuilder().Length;
    foreach (var c in commands) {
      Game.Run(c);
    }
    return output.ToString().Substring(from) + Game.Show();
  }

  // The tiles under "Map", by id and screen position.
  static List<Tile> Tiles() {
    // World position plus half of the 800x480 screen gives the same point that Game.Show prints;
    // the "item" prefix leaves out any other sprite under Map.
    return GameObject.Find("Map").GetComponentsInChildren<SpriteRenderer>().Where(s => s.gameObject.name.StartsWith("item"))
      .Select(s => new Tile(int.Parse(s.gameObject.name.Substring(4)), (int) s.transform.position.x + 400, (int) s.transform.position.y + 240)).ToList();
  }

  static (Tile a, Tile b) Find(Func<Tile, Tile, bool> rule) {
    var tiles = Tiles();
    // Tries every ordered pair, including a tile paired with itself, and returns the first one the
    // rule accepts.
    return tiles.SelectMany(a => tiles.Select(b => (a, b))).First(p => rule(p.a, p.b));
  }

  /// <summary>
  /// For example, ids 3 and 13 are partners.
  /// </summary>
  static bool Partners(Tile a, Tile b) => Math.Abs(a.id - b.id) == 10;
  /// <summary>
  /// 54 pixels is one column to the right; one row is 60 pixels.
  /// </summary>
  static bool RowNeighbours(Tile a, Tile b) => a.y == b.y && b.x - a.x == 54;
  /// <summary>
  /// Strictly inside the outer columns at 148 and 634 (148 + 9 × 54) and the outer rows at 135 and
  /// 375 (135 + 4 × 60), so the tile is not on the board's edge.
  /// </summary>
  static bool Inner(Tile t) => t.x > 148 && t.x < 634 && t.y > 135 && t.y < 375;

  /// <summary>
  /// Two touch commands, so each tap is a separate Began touch.
  /// </summary>
  string Tap(Tile a, Tile b) => Do($"touch {a.x} {a.y}", $"touch {b.x} {b.y}");
  /// <summary>
  /// A Began touch on a, then a Moved touch on b in the next frame.
  /// </summary>
  string Drag(Tile a, Tile b) => Do($"drag {a.x} {a.y} {b.x} {b.y}");
  static bool Has(int x, int y) => Tiles().Any(t => t.x == x && t.y == y);
  /// <summary>
  /// Splitting gives one more piece than there are matches: "a\ny b\ny c" split on "\ny " gives 3
  /// pieces, so the count is 2.
  /// </summary>
  static int Count(string text, string part) => text.Split(part).Length - 1;

  // Taps partner tiles until the board is empty; each path drawn is kept as its lines' end points.
  List<Vector3[]> ClearBoard() {
    var paths = new List<Vector3[]>();
    // Stops once a whole pass removes nothing, so a board with no removable pair cannot loop
    // forever.
    for (bool matched = true; matched && Tiles().Count > 0; ) {
      matched = false;
      var tiles = Tiles();
      // The smaller id comes first, so each pair is tried only once per pass.
      foreach (var (a, b) in tiles.SelectMany(a => tiles.Select(b => (a, b))).Where(p => Partners(p.a, p.b) && p.a.id < p.b.id)) {
        // Checks again because earlier taps in this pass may have removed or moved either tile;
        // "sound: Map 2" is source 2, the match sound.
        if (Tiles().Contains(a) && Tiles().Contains(b) && Tap(a, b).Contains("sound: Map 2")) {
          // Read straight after the tap, because the lines are gone 0.25 s later.
          paths.Add(Object.FindObjectsOfType<LineRenderer>().SelectMany(l => new[] { l.GetPosition(0), l.GetPosition(1) }).ToArray());
          if (Tiles().Count == 0) {
            return paths;
          }
          // Lets the old lines go before the next tap, so two paths' points are not mixed.
          Do("wait 0.25");
          matched = true;
        }
      }
    }
    return paths;
  }

  [Fact]
  public void SplashShowsATopBannerThenOpensLevel1() {
    // At a step of 1/16, "wait 1.9" runs 31 frames, and "wait 0.1" below runs 2 more.
    string shown = Boot() + Do("wait 1.9");
    Assert.Contains("ad: banner 1 at UpperCenter", shown);
    Assert.Null(GameObject.Find("Map"));
    shown += Do("wait 0.1");
    Assert.NotNull(GameObject.Find("Map"));
    // Init runs once across both scenes.
    Assert.Equal(1, Count(shown, "ad: init"));
  }

  [Fact]
  public void NewBoardDealsFiftyTilesInPairsAndWaitsForTheHelp() {
    string shown = Boot(3) + Do("wait 2");
    Assert.Contains("ad: banner 2 at LowerRight", shown);
    Assert.Contains("Score: 0 | Moves: 7 | Time: 5 : 0 | Level: 3", shown);
    var tiles = Tiles();
    Assert.Equal(50, tiles.Count);
    Assert.Equal(5, tiles.Select(t => t.y).Distinct().Count());
    Assert.All(Enumerable.Range(0, 10), id => Assert.Equal(tiles.Count(t => t.id == id), tiles.Count(t => t.id == id + 10)));
    // Before the help closes, a touch makes no sound and the timer stays still.
    shown = Do("wait 1", $"touch {tiles[0].x} {tiles[0].y}");
    Assert.DoesNotContain("sound", shown);
    Assert.Contains("Time: 5 : 0", shown);
  }

  [Theory]
  [InlineData("click help")]
  [InlineData("wait 8.5")]
  public void HelpClosesOnItsButtonOrAfterTenSeconds(string command) {
    Boot();
    // "wait 8.5" after the 2 seconds of splash brings the engine clock past ten seconds.
    Do("wait 2", command);
    Assert.Null(GameObject.Find("Help"));
    Assert.DoesNotContain("Time: 5 : 0", Do("wait 1"));
  }

  [Fact]
  public void TapSelectsATileAndASecondTapDeselectsIt() {
    Play();
    var t = Tiles()[0];
    string shown = Do($"touch {t.x} {t.y}");
    Assert.Contains("sound: Map 0", shown);
    // The selection marker is a sprite named "New Game Object" on the tile's row, at the tile's x.
    Assert.Contains("New Game Object@" + t.x, shown.Split('\n').Single(l => l.StartsWith($"y {t.y}:")));
    shown = Do($"touch {t.x} {t.y}");
    Assert.Contains("sound: Map 0", shown);
    Assert.DoesNotContain("New Game Object", shown);
    Assert.Contains("sound: Map 0", Do($"touch {Tiles()[1].x} {Tiles()[1].y}"));
  }

  [Fact]
  public void PartnersWithAClearPathAreRemoved() {
    Play();
    var (a, b) = Find((a, b) => RowNeighbours(a, b) && Partners(a, b));
    string shown = Tap(a, b);
    Assert.Contains("sound: Map 2", shown);
    Assert.Contains("Score: 10", shown);
    Assert.Contains($"line {a.x},{a.y} to {b.x},{b.y}", shown);
    // One BigBang clone for each removed tile.
    Assert.Equal(2, Object.FindObjectsOfType<Transform>().Count(t => t.gameObject.name == "BigBang(Clone)"));
    Assert.False(Has(a.x, a.y) || Has(b.x, b.y));
    Assert.Equal(48, Tiles().Count);
    Assert.DoesNotContain("line", Do("wait 0.25"));
  }

  [Fact]
  public void EqualIdsAndBlockedPartnersPlayTheWrongSound() {
    Play();
    var (a, b) = Find((a, b) => RowNeighbours(a, b) && a.id == b.id);
    Assert.Contains("sound: Map 1", Tap(a, b));
    (a, b) = Find((a, b) => Partners(a, b) && Inner(a) && Inner(b) && !RowNeighbours(a, b) && !RowNeighbours(b, a) && a.x != b.x);
    string shown = Tap(a, b);
    Assert.Contains("sound: Map 1", shown);
    Assert.DoesNotContain("New Game Object", shown);
    Assert.Equal(50, Tiles().Count);
  }

  [Fact]
  public void PathsTakeEveryShape() {
    Play();
    var shapes = ClearBoard().Select(p => {
      if (p.Length < 6) {
        return p.Length == 2 ? "straight" : "L";
      }
      // A Z turns between its ends; a U goes round outside them.
      bool vertical = p[0].x == p[1].x;
      // Six points are three segments, and p[1] is the first turn.
      float turn = vertical ? p[1].y : p[1].x, from = vertical ? p[0].y : p[0].x, to = vertical ? p[5].y : p[5].x;
      // For example, with from 135, turn 195 and to 255, the product is 60 × −60 < 0, a Z; a turn
      // at 75 gives a positive product, a U.
      return (turn - from) * (turn - to) < 0 ? "Z" : "U";
    }).ToHashSet();
    Assert.Equal(new[] { "L", "U", "Z", "straight" }, shapes.OrderBy(s => s, StringComparer.Ordinal));
  }

  [Fact]
  public void ColumnLevelSlidesColumnsIntoTheGaps() {
    Play(4);
    var (a, b) = Find((a, b) => RowNeighbours(a, b) && Partners(a, b) && Inner(a) && Inner(b));
    Tap(a, b);
    // At 0.4 s the cells are still empty; by 0.5 s they are filled again.
    Do("wait 0.4");
    Assert.False(Has(a.x, a.y) || Has(b.x, b.y));
    Do("wait 0.1");
    Assert.True(Has(a.x, a.y) && Has(b.x, b.y));
    // Odd columns move down, leaving their top cell empty; even ones move up.
    var (odd, even) = (a.x - 148) / 54 % 2 == 0 ? (a, b) : (b, a);
    // 375 is the top row and 135 the bottom one.
    Assert.False(Has(odd.x, 375) || Has(even.x, 135));
  }

  [Fact]
  public void RowLevelSlidesTheRowLeft() {
    Play(8);
    // Keeps the pair left of x 580, so the last two columns, 580 and 634, are empty in that row
    // afterwards.
    var (a, b) = Find((a, b) => RowNeighbours(a, b) && Partners(a, b) && b.x < 580);
    Tap(a, b);
    Do("wait 0.5");
    Assert.True(Has(a.x, a.y) && Has(b.x, b.y));
    Assert.False(Has(580, a.y) || Has(634, a.y));
  }

  [Fact]
  public void DragSwapsNeighbours() {
    Play();
    var (a, b) = Find((a, b) => RowNeighbours(a, b) && a.id != b.id);
    Assert.Contains("Moves: 6", Drag(a, b));
    Assert.Contains(new Tile(a.id, b.x, b.y), Tiles());
    Assert.Contains(new Tile(b.id, a.x, a.y), Tiles());
  }

  [Fact]
  public void SwapsKeepToTheirLimits() {
    Play();
    var (a, b) = Find((a, b) => RowNeighbours(a, b) && a.id != b.id);
    // 108 pixels is two columns away, so the drag costs no move.
    var far = Tiles().First(t => t.y == a.y && Math.Abs(t.x - a.x) == 108);
    Assert.Contains("Moves: 7", Drag(a, far));
    var above = Tiles().First(t => t.x == a.x && Math.Abs(t.y - a.y) == 60);
    // One touch goes from a to b and then on to above, and only the first step swaps.
    Assert.Contains("Moves: 6", Do($"drag {a.x} {a.y} {b.x} {b.y} {above.x} {above.y}"));
    Assert.Contains(new Tile(a.id, b.x, b.y), Tiles());
    Assert.Contains(above, Tiles());
    var (c, d) = Find((c, d) => RowNeighbours(c, d) && Partners(c, d));
    Tap(c, d);
    var next = Tiles().First(t => t.x == d.x && Math.Abs(t.y - d.y) == 60);
    // Dragging a tile into the cell emptied by c and d leaves Moves at 6.
    Assert.Contains("Moves: 6", Drag(next, d));
    // Six more swaps bring Moves from 6 down to 0.
    for (int i = 0; i < 6; i++) {
      Drag(a, b);
    }
    Assert.Contains("Moves: 0", Drag(a, b));
    var before = Tiles();
    Assert.Contains("Moves: 0", Drag(a, b));
    // At zero moves a drag leaves every tile where it was.
    Assert.Equal(before, Tiles());
  }

  [Fact]
  public void TimerRunsDownToGameOverAndSavesTheLevel() {
    Play();
    Assert.Contains("Time: 4 : 58", Do("wait 1"));
    Assert.DoesNotContain("Game Over", Do("wait 298"));
    // The clock runs out inside the last of 300 waited seconds.
    string shown = Do("wait 1");
    Assert.Contains("Game Over", shown);
    Assert.DoesNotContain("\ny ", shown);
    Assert.Equal(1, PlayerPrefs.GetInt("level"));
  }

  [Fact]
  public void LastPairOpensTheNextLevelAndLevelTwentyWrapsToOne() {
    Play(15);
    ClearBoard();
    string shown = Do("wait 0.125");
    // 25 pairs at 10 points each give 250.
    Assert.Contains("Score: 250 | Moves: 7 | Time: 4 : 59 | Level: 16", shown);
    Assert.Equal(50, Tiles().Count);
    // Five more boards take the level 16→17→18→19→20→1; the "\n" keeps "Level: 1" from matching 16
    // to 19.
    for (int level = 17; level <= 21; level++) {
      ClearBoard();
      shown = Do("wait 0.125");
    }
    Assert.Contains("Level: 1\n", shown);
  }

  [Fact]
  public void PauseTakesTheBoardAwayAndPlayBringsItBack() {
    Play();
    string shown = Do("click pause");
    Assert.Contains("ad: interstitial", shown);
    Assert.Contains("play", shown);
    Assert.DoesNotContain("\ny ", shown);
    // The third text on the first line is the timer.
    string time = shown.Split(" | ")[2];
    Assert.Contains(time, Do("wait 2"));
    shown = Do("click play");
    // All 5 rows return.
    Assert.Equal(5, Count(shown, "\ny "));
    Assert.DoesNotContain(time, Do("wait 2"));
  }

  [Fact]
  public void NewGameOpensLevel1AgainOnTheSavedLevel() {
    Play(2);
    var (a, b) = Find((a, b) => RowNeighbours(a, b) && Partners(a, b));
    Assert.Contains("Score: 10", Tap(a, b));
    string shown = Do("click new");
    Assert.Contains("Score: 0 | Moves: 7 | Time: 5 : 0 | Level: 2", shown);
    Assert.Equal(50, Tiles().Count);
  }

  [Theory]
  [InlineData("wait 2\nclick exit")]
  [InlineData("wait 2")]
  public void ExitShowsAnAdQuitsAndSavesTheLevel(string input) {
    // A saved level 17 opens level 17, and is kept on the way out.
    Fresh(17);
    Console.SetIn(new StringReader(input));
    // With input "wait 2" alone, the end of input clicks exit, so both cases show the
    // interstitial.
    Game.Main();
    Assert.Contains("ad: interstitial", output.ToString());
    Assert.False(Application.isPlaying);
    Assert.Equal(17, PlayerPrefs.GetInt("level"));
  }

  [Theory]
  [InlineData(20, 20)]
  [InlineData(21, 1)]
  public void SavedLevelOutsideOneToTwentyFallsBackToOne(int saved, int level) {
    Boot(saved);
    Assert.Contains("Level: " + level, Do("wait 2"));
  }

  [Fact]
  public void ShareSendsAScreenSizedImageWithTheCaption() {
    Play();
    Assert.Matches(@"share: \S.* \(800x480\)", Do("click share"));
  }

  [Fact]
  public void PathRecordPrintsItsPointsAndSwapExchangesPositions() {
    var path = new LPath(new Vec2(1, 2), new Vec2(1, 5));
    path.Add(new Vec2(3, 5));
    Assert.Equal("lpath=(1,2)(1,5)(3,5)", path.Print());
    path.Add(new Vec2(3, 6));
    path.Add(new Vec2(4, 6));
    Assert.Equal("lpath=(1,2)(1,5)(3,5)(3,6)(4,6)", path.Print());
    var (v0, v1) = (new Vec2(1, 2), new Vec2(3, 4));
    new GameObject().AddComponent<Map>().Swap(v0, v1);
    // Swap exchanges the two cells' R and C values in place.
    Assert.Equal((3, 4, 1, 2), (v0.R, v0.C, v1.R, v1.C));
  }
}
