/*
 * Runs a tile-pairing puzzle on a 7 by 12 grid whose outer ring stays empty (-1), so connecting
 * routes may pass around the 5 by 10 play area. Start and LMap set the cell geometry, RandomMap
 * fills the inner cells with matching pairs and one sprite each, and Update runs the countdown,
 * level advance, taps and drag swaps. A second tap sends both cells to CheckPair, which asks
 * CheckPath for a route of up to three segments through empty cells, then clears the pair, draws
 * the route and may slide tiles. MAP values and sprite positions are kept in step by exact
 * world-position matches, and gameOver gates the timer and all input.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class Map : MonoBehaviour {

  /// <summary>
  /// Static, so it outlives this component; Start overwrites it from the saved value and Update
  /// wraps it from 20 back to 1.
  /// </summary>
  public static int level = 1;

  /// <summary>
  /// Single highlight sprite for the selected tile; it is hidden by parking it at x = 5000 rather
  /// than by disabling it.
  /// </summary>
  private GameObject hint;
  /// <summary>
  /// Seconds left in the current level, counted down in Update and reset to 300 on each new level.
  /// </summary>
  private float timeToPlay;
  /// <summary>
  /// Sprite count for the current level; type t matches type t + numberOfItem / 2, e.g. with 20
  /// sprites type 3 pairs with type 13.
  /// </summary>
  private int numberOfItem;
  /// <summary>
  /// Set once a drag has swapped two tiles, so one touch swaps at most once.
  /// </summary>
  private bool moved;

  /// <summary>
  /// When true the timer and all touch handling stop; it starts true and stays so until the help
  /// panel goes away.
  /// </summary>
  private bool gameOver;
  private int scoreEachLevel = 0;
  /// <summary>
  /// Points that clear a board, 10 per pair times 25 pairs on the 5 by 10 inner grid, i.e. 250.
  /// </summary>
  private int maxScore;

  /// <summary>
  /// Cell where the current touch began; drags are measured from it, not from the selected tile.
  /// </summary>
  private Vec2 posBegin;
  private Vec2 posEnd;

  public UnityEngine.UI.Button btnNew;
  public UnityEngine.UI.Button btnExit;
  public UnityEngine.UI.Button btnPause;
  public UnityEngine.UI.Button btnPlay;

  /// <summary>
  /// score is the running total across levels; scoreToAdd is the 10 points awarded per cleared
  /// pair.
  /// </summary>
  int score, scoreToAdd;
  public UnityEngine.UI.Text txtScore;
  public UnityEngine.UI.Text txtMoves;
  public UnityEngine.UI.Text txtTimer;
  public UnityEngine.UI.Text txtGameOver;
  public UnityEngine.UI.Text txtLevel;
  // for test
  private Vector3 pikachu1Pos1,
                  pikachu1Pos2;
  private int count;
  

  private UnityEngine.Object prefab_pikachu;
  private UnityEngine.Object BigBang;

  /// <summary>
  /// Grid size including a one-cell empty border on every side; only rows 1..ROW-2 and columns
  /// 1..COL-2 hold tiles.
  /// </summary>
  private int ROW;
  private int COL;

  private UnityEngine.AudioSource[] audios;
  /// <summary>
  /// Tile type per cell, indexed [row][column]; -1 marks an empty cell, and the border ring stays
  /// -1.
  /// </summary>
  private int[][] MAP;

  /// <summary>
  /// First tapped cell, or null when nothing is selected; POS2 is only set while CheckPair runs.
  /// </summary>
  private Vec2 POS1 = null;
  private Vec2 POS2 = null;
  /// <summary>
  /// World-space centre of every cell, filled by LMap and used to place spawned tiles.
  /// </summary>
  private Vector3[][] POS;
  /// <summary>
  /// World-space corner of cell (0,0); the row index grows upward on screen because y rises with R.
  /// </summary>
  private int MIN_X, MIN_Y;
  private int CELL_WIDTH, CELL_HEIGHT;
	/// <summary>
	/// Adjacent-tile swaps left in this level, reset to 7 on each new level.
	/// </summary>
	private int canMove;

  /// <summary>
  /// Segment endpoints for DrawPath; four slots allow up to three segments.
  /// </summary>
  Vector3[] posPath = new Vector3[4];
  /// <summary>
  /// Vertices of the route found by the Check methods, read by DrawPath and emptied with RemoveAll.
  /// </summary>
  private LPath path = new LPath();

  private GameObject obj;
	/// <summary>
	/// Banner id from the ad manager; a banner is created only while this is still 0 or below.
	/// </summary>
	private int adid = 0;

	/// <summary>
	/// Order matters: LMap must set cell sizes and MIN_X/MIN_Y before RandomMap spawns tiles and
	/// before the hint is scaled, and the saved level must be read before RandomMap picks the
	/// level's sprite folder.
	/// </summary>
	private void Start () {

		if (!SA_Singleton<UM_AdManager>.instance.IsInited) {
			SA_Singleton<UM_AdManager>.instance.Init();
		}

		if (adid <= 0)
		{
			adid = SA_Singleton<UM_AdManager>.instance.CreateAdBanner(TextAnchor.LowerRight);
			SA_Singleton<UM_AdManager>.instance.ShowBanner(adid);
		}
        
    GameObject.Find("Map").transform.position = new Vector3(0, 0, 0);
		// Input and the timer stay frozen until help closes through CloseHelp or the timed check
		// in Update.
		gameOver = true;
    timeToPlay = 300;
    UpdateTimer();
    
		canMove = 7;
		UpdateMoves();

		// Placeholder only; RandomMap replaces it with the real sprite count of the level folder.
		numberOfItem = 20;
    int loadLevel = PlayerPrefs.GetInt("level");
    // Saved levels outside 1..20 fall back to 1; GetInt returns 0 when no level is saved.
    if (loadLevel < 1 || loadLevel > 20) {
      level = 1; }
    else {
      level = loadLevel;
    } 
    score = 0;
    scoreToAdd = 10;
    txtGameOver.text = string.Empty;
    UpdateLevel();
    UpdateScore();
    audios = GetComponents<AudioSource>();
    
    // Tile prefab that AddPikachu instantiates for every cell.
    prefab_pikachu = Resources.Load("item");
    
    if (prefab_pikachu == null)
      Debug.Log("123");
    scoreEachLevel = 0;
    // LMap derives every size from these fields, so they must be set before it runs.
    ROW = 7;
    COL = 12;
    LMap(ROW, COL);
    RandomMap();
    // With 7 by 12: 10 * 5 * 10 / 2 = 250, one 10-point award for each pair among the 50 inner
    // cells.
    maxScore = (scoreToAdd * (ROW - 2) * (COL - 2)) / 2;
		hint = new GameObject();
    hint.AddComponent<SpriteRenderer>();
    hint.GetComponent<SpriteRenderer>().sprite = Resources.Load("Images/hint", typeof(Sprite)) as Sprite;
    hint.transform.parent = transform;
    hint.transform.position = new Vector3(5000, 0, 0);
    // Scales the sprite so its bounds span exactly one cell, 54 by 60 units on the default grid.
    hint.transform.localScale = new Vector3(Mathf.Abs((CELL_WIDTH * 1f) / hint.GetComponent<SpriteRenderer>().sprite.bounds.size.x), Mathf.Abs((-CELL_HEIGHT * 1f) / hint.GetComponent<SpriteRenderer>().sprite.bounds.size.y), 1);
		
	}

  /// <summary>
  /// Spawns the explosion prefab at a cleared cell and removes it after one second.
  /// </summary>
  void LoadBigBang(Vector3 position) {
    BigBang = Resources.Load("BigBang");
    var bigBang = Instantiate(BigBang) as GameObject;
    bigBang.transform.position = position;
    Destroy(bigBang, 1.0f);
  }

  /// <summary>
  /// Closing help is what lets play and the timer start.
  /// </summary>
  public void CloseHelp() {
    Destroy(GameObject.Find("Help"));
    gameOver = false;
  }

  void Update() {
    // Auto-closes help only if a frame lands in the half-second window after 10 s of play time; a
    // frame missing that window leaves help open.
    if (GameObject.Find("Help") != null && Time.time > 10 && Time.time < 10.5f) { 
      Destroy(GameObject.Find("Help"));
      gameOver = false;
    }

    
    if (!gameOver) {
      // Counts down by frame time; at zero the level is saved, the board is moved off screen to x
      // = 1000 and play stops.
      if (timeToPlay > 0) {
        timeToPlay -= Time.deltaTime;
        UpdateTimer();
      }
      else {
        timeToPlay = 0;
        PlayerPrefs.SetInt("level", level);
        gameOver = true;
        GameObject.Find("Map").transform.position = new Vector3(1000, 0, 0);
        txtGameOver.text = "Game Over";
      }

      // Board cleared: the level wraps from 20 through 0 to 1, moves reset to 7, and a fresh grid
      // is built and filled from the new level's sprite folder.
      if (scoreEachLevel == maxScore) {
        timeToPlay = 300f;
        if (level == 20) {
          level = 0;
        }
        level++;
        UpdateLevel();
				canMove = 7;
				UpdateMoves();
				
        LMap(ROW, COL);
        RandomMap();
        maxScore = (scoreToAdd * (ROW - 2) * (COL - 2)) / 2;
      }

      // Only the first touch is read.
      if (Input.touchCount > 0) {
        Touch touching = Input.GetTouch(0);
        
        // On Began, a tap on an empty or border cell does nothing; with no selection it selects,
        // on the selected cell it deselects, and on any other tile it tests the pair.
        if (touching.phase == TouchPhase.Began) {
          moved = false;

          posBegin = ConvertPositionToPos(touching.position);

          // The && short-circuit makes InPanel pass before MAP is indexed, so taps outside the
          // inner grid never read the array.
          if (InPanel(posBegin) == true && MAP[posBegin.R][posBegin.C] != -1) {
            if (POS1 == null)
              Select(new Vec2(posBegin.R, posBegin.C));
            
            else if (POS1 != null && POS1.C == posBegin.C && POS1.R == posBegin.R) {
              DeSelect(new Vec2(posBegin.R, posBegin.C));
            }

            else  {
              // The hint is hidden first because a pair check always ends the selection.
              hint.transform.position = new Vector3(5000, 0, 0);
              CheckPair(new Vec2(posBegin.R, posBegin.C));
            }
          }
        }

        // A drag onto an orthogonally adjacent tile swaps the two tiles for one move; e.g. from
        // (2,3) to (2,4) swaps, to (3,4) does nothing, and drags onto empty cells do nothing.
        if (canMove > 0 && !moved && touching.phase == TouchPhase.Moved) {
				  
          posEnd = ConvertPositionToPos(touching.position);

          if (InPanel(posBegin) == true && InPanel(posEnd) == true && ((posEnd.R==posBegin.R && Mathf.Abs(posEnd.C - posBegin.C) == 1) ||
                                                                      (posEnd.C==posBegin.C && Mathf.Abs(posEnd.R - posBegin.R)==1))) {
            if (MAP[posBegin.R][posBegin.C] != -1 && MAP[posEnd.R][posEnd.C] != -1) {

              // Grid values are swapped first, then the two sprites, so MAP and the screen stay in
              // step.
              int tempNum = MAP[posBegin.R][posBegin.C];
              
              MAP[posBegin.R][posBegin.C] = MAP[posEnd.R][posEnd.C];
              MAP[posEnd.R][posEnd.C] = tempNum;

              //swap object
              pikachu1Pos1 = ConvertPosToPosition(posBegin);
              pikachu1Pos2 = ConvertPosToPosition(posEnd);

              // Sprites are found by exact position equality; this holds because tiles are spawned
              // at POS values built from the same integer sums ConvertPosToPosition uses.
              Transform[] trans = gameObject.GetComponentsInChildren<Transform>();
              for (int i = 0; i < trans.Length; i++) {
                // The else-if keeps a sprite just moved to the second position from being moved
                // straight back in the same iteration.
                if (trans[i].position == pikachu1Pos1) {
                  trans[i].position = pikachu1Pos2;
                }
                else if (trans[i].position == pikachu1Pos2) {
                  trans[i].position = pikachu1Pos1;
                }
              }

              // The selection is dropped because the selected tile may have moved.
              POS1 = null;
              POS2 = null;

              hint.transform.position = new Vector3(5000, 0, 0);  
                        
              canMove--;
				
			  		UpdateMoves();
						
				  		moved = true;
						
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Saves the level so Start resumes from it on the next launch.
  /// </summary>
  void OnApplicationQuit() {
    PlayerPrefs.SetInt("level", level);
  }

  /// <summary>
  /// Reports whether every inner cell of a column holds a tile; border rows 0 and ROW-1 are not
  /// checked.
  /// </summary>
  private bool CheckColFull(int col) {
    for (int i = 1; i < ROW - 1; ++i) {
      if (MAP[i][col] == -1) {
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Moves one tile a single cell left when that cell is empty, updating MAP and the sprite at that
  /// cell centre; the caller must keep C - 1 inside the grid.
  /// </summary>
  private void MoveLeft(Vec2 oldPos) {
    if (MAP[oldPos.R][oldPos.C] != -1 && MAP[oldPos.R][oldPos.C - 1] == -1) {
     
      MAP[oldPos.R][oldPos.C-1] = MAP[oldPos.R][oldPos.C];
      MAP[oldPos.R][oldPos.C] = -1;
      
      Vec2 v1 = new Vec2(oldPos.R, oldPos.C - 1);
      Vector3 pos1 = ConvertPosToPosition(oldPos);
      Vector3 pos2 = ConvertPosToPosition(v1);

      Transform[] trans = gameObject.GetComponentsInChildren<Transform>();
      for (int i = 0; i < trans.Length; i++) {
        if (trans[i].position == pos1) {
          trans[i].position = pos2;
        }
      }
    }
  }
  private void MoveRight(Vec2 oldPos) {
    if (MAP[oldPos.R][oldPos.C] != -1 && MAP[oldPos.R][oldPos.C + 1] == -1) {
      
      MAP[oldPos.R][oldPos.C + 1] = MAP[oldPos.R][oldPos.C];
      MAP[oldPos.R][oldPos.C] = -1;
      
      Vec2 v1 = new Vec2(oldPos.R, oldPos.C + 1);
      Vector3 pos1 = ConvertPosToPosition(oldPos);
      Vector3 pos2 = ConvertPosToPosition(v1);

      Transform[] trans = gameObject.GetComponentsInChildren<Transform>();
      for (int i = 0; i < trans.Length; i++) {
        if (trans[i].position == pos1) {
          trans[i].position = pos2;
        }
      }
    }
  }
  /// <summary>
  /// Down means a lower row index, which is lower on screen because y grows with R.
  /// </summary>
  private void MoveDown(Vec2 oldPos) {
    if (MAP[oldPos.R][oldPos.C] != -1 && MAP[oldPos.R - 1][oldPos.C] == -1) {
      
      MAP[oldPos.R - 1][oldPos.C] = MAP[oldPos.R][oldPos.C];
      MAP[oldPos.R][oldPos.C] = -1;
      
      Vec2 v1 = new Vec2(oldPos.R - 1, oldPos.C);
      Vector3 pos1 = ConvertPosToPosition(oldPos);
      Vector3 pos2 = ConvertPosToPosition(v1);

      Transform[] trans = gameObject.GetComponentsInChildren<Transform>();
      for (int i = 0; i < trans.Length; i++) {
        if (trans[i].position == pos1) {
          trans[i].position = pos2;
        }
      }

    }
  }
  private void MoveUp(Vec2 oldPos) {
    if (MAP[oldPos.R][oldPos.C] != -1 && MAP[oldPos.R + 1][oldPos.C] == -1) {
      
      MAP[oldPos.R + 1][oldPos.C] = MAP[oldPos.R][oldPos.C];
      MAP[oldPos.R][oldPos.C] = -1;
      
      Vec2 v1 = new Vec2(oldPos.R + 1, oldPos.C);
      Vector3 pos1 = ConvertPosToPosition(oldPos);
      Vector3 pos2 = ConvertPosToPosition(v1);

      Transform[] trans = gameObject.GetComponentsInChildren<Transform>();
      for (int i = 0; i < trans.Length; i++) {
        if (trans[i].position == pos1) {
          trans[i].position = pos2;
        }
      }
    }
  }

  /// <summary>
  /// After 0.5 s, scans left to right so a run of tiles slides one cell into a gap; e.g. A _ B C
  /// becomes A B C _. One pass closes one gap, and CheckPair starts one pass per cleared cell.
  /// </summary>
  private IEnumerator MoveRowLeft(int row) {
    yield return new WaitForSeconds(0.5f);
    for (int i = 2; i < COL - 1; i++) {
      MoveLeft(new Vec2(row, i));
    }
  }

  /// <summary>
  /// Waits 0.25 s, then scans right to left from column COL-3 so each tile left of a gap shifts one
  /// cell right.
  /// </summary>
  private IEnumerator MoveRowRight(int row) {
    yield return new WaitForSeconds(0.25f);
    for (int i = COL - 3; i > 0; i--) {
      MoveRight(new Vec2(row, i));
    }
  }

  /// <summary>
  /// Scans from row 2 upward so each tile above a gap drops one row.
  /// </summary>
  private IEnumerator MoveColDown(int col) {
    yield return new WaitForSeconds(0.5f);
    for (int i = 2; i < ROW - 1; i++) {
      MoveDown(new Vec2(i, col));
    }
  }

  /// <summary>
  /// Scans from row ROW-3 downward so each tile below a gap rises one row.
  /// </summary>
  private IEnumerator MoveColUp(int col) {
    yield return new WaitForSeconds(0.5f);
    for (int i = ROW - 3; i > 0; i--) {
      MoveUp(new Vec2(i, col));
    }
  }

  /// <summary>
  /// True only for the inner play area; with ROW 7 and COL 12 that is rows 1..5 and columns 1..10.
  /// </summary>
  private bool InPanel(Vec2 pos) {
    return (pos.R > 0 && pos.R < ROW - 1 && pos.C > 0 && pos.C < COL - 1);
  }

  private void Select(Vec2 pos) {
    hint.transform.position = ConvertPosToPosition(pos);
    POS1 = pos;
    audios[0].Play();
  }

  private void DeSelect(Vec2 pos) {
    hint.transform.position = new Vector3(5000, 0, 0);
    POS1 = null; POS2 = null;
    audios[0].Play();
  }

  /// <summary>
  /// Only called with POS1 set. The two types must differ by exactly numberOfItem / 2 (with 20
  /// sprites 3 and 13 match, 3 and 3 do not) before a route is searched; on success the score
  /// rises, both cells are emptied and effects play. The selection is cleared at the end whether or
  /// not the pair matched.
  /// </summary>
  private void CheckPair(Vec2 pos) {

    POS2 = new Vec2(pos.R, pos.C);

     if (Mathf.Abs(MAP[POS1.R][POS1.C] - MAP[POS2.R][POS2.C]) != numberOfItem / 2) {
       audios[1].Play();
     }
     else {
       bool pass;
       
      // CheckZ and CheckU expect v0 to have the smaller or equal row, so the cells are passed in
      // that order.
      if (POS1.R > POS2.R) {
        pass = CheckPath(POS2, POS1);
      }
      else {
        pass = CheckPath(POS1, POS2);
      }

      if (pass == true) {
        audios[2].Play();
        
        AddScore();
        UpdateScore();
        
        // Cells are emptied before the slides start, since the moves only shift tiles into cells
        // holding -1.
        MAP[POS1.R][POS1.C] = -1;
        MAP[POS2.R][POS2.C] = -1;

        DrawPath(path);
        pikachu1Pos1 = ConvertPosToPosition(POS1);
        pikachu1Pos2 = ConvertPosToPosition(POS2);
        Transform[] trans = gameObject.GetComponentsInChildren<Transform>();
        
        LoadBigBang(pikachu1Pos1);
        LoadBigBang(pikachu1Pos2);

        // Destroys both tile sprites by matching their exact cell-centre positions.
        for (int i = 0; i < trans.Length; i++) {
          if (trans[i].position == pikachu1Pos1 || trans[i].position == pikachu1Pos2) {
            Destroy(trans[i].gameObject);
          }
        }
        // Levels 4 to 11 shift the board after a match: 4 and 5 slide each emptied column down or
        // up by column parity, 6 and 7 slide rows below or above row 3 left or right while row 3
        // stays, and 8 to 11 slide every affected row or column one fixed way.
        if (level == 4) {
          if (POS1.C % 2 == 1) {
            StartCoroutine(MoveColDown(POS1.C));
          }
          else {
            StartCoroutine(MoveColUp(POS1.C));
          }

          if (POS2.C % 2 == 1) {
            StartCoroutine(MoveColDown(POS2.C));
          }
          else {
            StartCoroutine(MoveColUp(POS2.C));
          }
        }
        if (level == 5) {
          if (POS1.C % 2 == 0) {
            StartCoroutine(MoveColDown(POS1.C));
          }
          else {
            StartCoroutine(MoveColUp(POS1.C));
          }

          if (POS2.C % 2 == 0) {
            StartCoroutine(MoveColDown(POS2.C));
          }
          else {
            StartCoroutine(MoveColUp(POS2.C));
          }
        }
        if (level == 6) {
          if (POS1.R < 3) {
            StartCoroutine(MoveRowLeft(POS1.R));
          }
          else if (POS1.R > 3) {
            StartCoroutine(MoveRowRight(POS1.R));
          }

          if (POS2.R < 3) {
            StartCoroutine(MoveRowLeft(POS2.R));
          }
          else if (POS2.R > 3) {
            StartCoroutine(MoveRowRight(POS2.R));
          }
        }
        if (level == 7) {
          if (POS1.R > 3) {
            StartCoroutine(MoveRowLeft(POS1.R));
          }
          else if (POS1.R < 3) {
            StartCoroutine(MoveRowRight(POS1.R));
          }

          if (POS2.R > 3) {
            StartCoroutine(MoveRowLeft(POS2.R));
          }
          else if (POS2.R < 3) {
            StartCoroutine(MoveRowRight(POS2.R));
          }
        }
        if (level == 8) {
          StartCoroutine(MoveRowLeft(POS1.R));
          StartCoroutine(MoveRowLeft(POS2.R));
        }
        if (level == 9) {
          StartCoroutine(MoveRowRight(POS1.R));
          StartCoroutine(MoveRowRight(POS2.R));
        }
        if (level == 10) {
          StartCoroutine(MoveColDown(POS1.C));
          StartCoroutine(MoveColDown(POS2.C));
        }
        if (level == 11) {
          StartCoroutine(MoveColUp(POS1.C));
          StartCoroutine(MoveColUp(POS2.C));
        }
        // The route is cleared only after DrawPath has read it.
        path.RemoveAll();
      }
      else
        audios[1].Play();
    }

    POS1 = null; POS2 = null;
  }

  /// <summary>
  /// Draws each route segment as its own two-point green line, destroyed with its material after
  /// 0.25 s. The middle segment (i == 1) is lengthened by half the width at both ends so it
  /// overlaps the joints; with width 4 a vertical middle segment gains 2 units above and below.
  /// </summary>
  private void DrawPath(LPath path) {
    Color color = Color.green;
    float width = 4.0f;
    for (int i = 0; i < path.N; i++) {
          
      obj = new GameObject();
      obj.AddComponent<LineRenderer>();
      posPath[i] = ConvertPosToPosition(path.PATH[i]);
      posPath[i + 1] = ConvertPosToPosition(path.PATH[i + 1]);
      obj.GetComponent<LineRenderer>().SetWidth(width, width);
      obj.GetComponent<LineRenderer>().material = new Material(Shader.Find("Particles/Additive"));
      obj.GetComponent<LineRenderer>().SetColors(color, color);
      obj.GetComponent<LineRenderer>().SetVertexCount(2);

      if (i == 1) {
        if (posPath[i].x == posPath[i + 1].x) {
          if (posPath[i].y < posPath[i + 1].y) {
            obj.GetComponent<LineRenderer>().SetPosition(0, posPath[i] - new Vector3(0, width / 2, 0));
            obj.GetComponent<LineRenderer>().SetPosition(1, posPath[i + 1] + new Vector3(0, width / 2, 0));
          }
          else {
            obj.GetComponent<LineRenderer>().SetPosition(0, posPath[i] + new Vector3(0, width / 2, 0));
            obj.GetComponent<LineRenderer>().SetPosition(1, posPath[i + 1] - new Vector3(0, width / 2, 0));
          }
        }
        else {
          if (posPath[i].x < posPath[i + 1].x) {
            obj.GetComponent<LineRenderer>().SetPosition(0, posPath[i] - new Vector3(width / 2, 0, 0));
            obj.GetComponent<LineRenderer>().SetPosition(1, posPath[i + 1] + new Vector3(width / 2, 0, 0));
          }
          else {
            obj.GetComponent<LineRenderer>().SetPosition(0, posPath[i] + new Vector3(width / 2, 0, 0));
            obj.GetComponent<LineRenderer>().SetPosition(1, posPath[i + 1] - new Vector3(width / 2, 0, 0));
          }
        }
      }
      else {
        obj.GetComponent<LineRenderer>().SetPosition(0, posPath[i]);
        obj.GetComponent<LineRenderer>().SetPosition(1, posPath[i + 1]);
      }
      Destroy(obj, 0.25f);
      Destroy(obj.GetComponent<LineRenderer>().material, 0.25f);
    }
  }

  /// <summary>
  /// Cell centre in world space from the same integer sums as LMap; on the default grid cell (1,1)
  /// sits at (54 - 333 + 27, 60 - 195 + 30) = (-252, -105).
  /// </summary>
  private Vector3 ConvertPosToPosition(Vec2 v) {
    float x = v.C * CELL_WIDTH + MIN_X + CELL_WIDTH / 2;
    float y = v.R * CELL_HEIGHT + MIN_Y + CELL_HEIGHT / 2;
    return new Vector3(x, y, 0);
  }
  
  /// <summary>
  /// Inverse of ConvertPosToPosition: the screen point goes to world space and the offsets from
  /// MIN_X and MIN_Y are cast to int, truncating toward zero; world x -250 gives (-250 + 333) / 54
  /// = 1.53, column 1. Results can fall outside the grid, so callers check InPanel.
  /// </summary>
  private Vec2 ConvertPositionToPos(Vector3 position) {
    
    float x = Camera.main.ScreenToWorldPoint(position).x;
    float y = Camera.main.ScreenToWorldPoint(position).y;
    
    int c = (int) ((x - MIN_X) / CELL_WIDTH);
    int r = (int) ((y - MIN_Y)/ CELL_HEIGHT);

    return new Vec2(r, c);
  }

  /// <summary>
  /// Creates a separate highlight sprite named hint1 at a given position, scaled to one cell like
  /// the main hint.
  /// </summary>
  private void AddHint(Vector3 position) {    
    GameObject newHint = new GameObject();
    newHint.name = "hint1";
    var sprite = Resources.Load("Images/hint", typeof(Sprite)) as Sprite;
    newHint.AddComponent<SpriteRenderer>();
    newHint.GetComponent<SpriteRenderer>().sprite = sprite;
    newHint.transform.parent = transform;
    newHint.transform.position = position;
    newHint.transform.localScale = new UnityEngine.Vector3(Mathf.Abs((CELL_WIDTH * 1f) / sprite.bounds.size.x), Mathf.Abs((-CELL_HEIGHT * 1f) / sprite.bounds.size.y), 1);
  }

  /// <summary>
  /// Spawns one tile as a child of this object, takes its sprite from the current level's folder by
  /// type number and scales it to width by height world units.
  /// </summary>
  void AddPikachu(int type, Vector3 pos, int width, int height) {
    var newPikachu = Instantiate(prefab_pikachu) as GameObject;
    newPikachu.transform.parent = transform;
    newPikachu.transform.position = pos;
    newPikachu.name = "item" + type;
    string locat = "Images/item" + level + "/item" + type;
    Sprite sprite = Resources.Load(locat, typeof(Sprite)) as Sprite;
    newPikachu.GetComponent<SpriteRenderer>().sprite = sprite;
		newPikachu.transform.localScale = new Vector3(Mathf.Abs((width * 1f) / sprite.bounds.size.x), Mathf.Abs((-height * 1f) / sprite.bounds.size.y), 1); 
		
  }

  /// <summary>
  /// Rebuilds an empty grid for a new board: every cell -1, cell height 300 / (ROW - 2) truncated
  /// and width 90 % of it, with an origin that centres the grid. For 7 by 12: height 60, width 54,
  /// MIN_X = -324 - 9 = -333, MIN_Y = -210 + 15 = -195.
  /// </summary>
  public void LMap(int row, int col) {
    scoreEachLevel = 0;
    CELL_HEIGHT = (int) (300f / (ROW - 2));
    CELL_WIDTH = (int) (CELL_HEIGHT * 0.9f);

    MAP = new int[ROW][];
    POS = new Vector3[ROW][];

    MIN_X = -(COL*CELL_WIDTH/2) - (CELL_WIDTH/6) ;
    MIN_Y = -(ROW*CELL_HEIGHT/2) + (CELL_HEIGHT/4);
    
    for (int i = 0; i < ROW; ++i) {
      MAP[i] = new int[COL];
      POS[i] = new Vector3[COL];
      for (int j = 0; j < COL; ++j) {
        MAP[i][j] = -1;
        POS[i][j] = new Vector3(0, 0, 0);
        POS[i][j].x = MIN_X + j * CELL_WIDTH + CELL_WIDTH / 2;
        POS[i][j].y = MIN_Y + i * CELL_HEIGHT + CELL_HEIGHT / 2;

      }
    }
  }

  /// <summary>
  /// Fills the Max inner cells with types: each first-half entry is below numberOfItem / 2 and is
  /// mirrored in the second half by its partner value, so every tile has a match. With 20 sprites
  /// and Max 50, entries 0..9 hold 0..9, entries 10..24 are random in 0..9 and entries 25..49 add
  /// 10; Max random swaps then shuffle the list.
  /// </summary>
  private void RandomMap() {
    int Max = (ROW - 2) * (COL - 2);
    int[] intPos = new int[Max];
    var sprites = Resources.LoadAll<Sprite>("Images/item" + level);
    numberOfItem = sprites.Length;
    for (int i = 0; i < numberOfItem / 2; i++) {
      intPos[i] = i;
      intPos[i + Max / 2] = intPos[i] + (numberOfItem / 2);
    }
    
    for (int i = numberOfItem / 2; i < Max / 2; i++) {
      intPos[i] = UnityEngine.Random.Range(0, 100) % (numberOfItem / 2);
      intPos[i + Max / 2] = intPos[i] + (numberOfItem / 2);
    }

    for (int i = 0; i < Max; ++i) {
      // Range(int,int) excludes its upper bound, so Max lets every slot, the last one too, be picked.
      int x = UnityEngine.Random.Range(0, Max);
      int y = UnityEngine.Random.Range(0, Max);
      int t = intPos[x];
      intPos[x] = intPos[y];
      intPos[y] = t;
    }
    for (int i = 1; i < ROW - 1; ++i) {
      for (int j = 1; j < COL - 1; ++j) {
        // Row-major layout: cell (2,3) takes entry (2 - 1) * 10 + 3 - 1 = 12.
        AddPikachu(intPos[(i - 1)* (COL - 2) + j - 1], POS[i][j], CELL_WIDTH, CELL_HEIGHT);
        MAP[i][j] = intPos[(i - 1) * (COL - 2) + j - 1];
      }
    }
  }

  /// <summary>
  /// True when both cells share a row and every cell strictly between is empty; the endpoints
  /// themselves are not checked, so tiles and turn cells can serve as ends. On success both ends
  /// are appended to path.
  /// </summary>
  private bool CheckLineX(Vec2 v0, Vec2 v1) {
    if (v0.R != v1.R) {
      return false;
    }
    
    if (v0.C < v1.C) {
      for (int i = v0.C + 1; i < v1.C; ++i) {
        if (MAP[v0.R][i] != -1)
          return false;
      }
    }

    if (v0.C > v1.C) {
      for (int i = v0.C - 1; i > v1.C; --i) {
        if (MAP[v0.R][i] != -1)
          return false;
      }
    }
    path.Add(v0);
    path.Add(v1);
    return true;
  }

  /// <summary>
  /// Column version of CheckLineX; adjacent cells pass with nothing between to check.
  /// </summary>
  private bool CheckLineY(Vec2 v0, Vec2 v1) {
    if (v0.C != v1.C) {
      return false;
    }

    if (v0.R < v1.R) {
      for (int i = v0.R + 1; i < v1.R; ++i) {
        if (MAP[i][v0.C] != -1)
          return false;
      }
    }
    else if (v0.R > v1.R) {
      for (int i = v0.R - 1; i > v1.R; --i) {
        if (MAP[i][v0.C] != -1)
          return false;
      }
    }
    path.Add(v0);
    path.Add(v1);
    return true;
  }

  /// <summary>
  /// Tries a one-turn route through corner (v1.R, v0.C) or (v0.R, v1.C), each corner required to be
  /// empty; e.g. v0 (1,2) and v1 (3,5) try (3,2) then (1,5). The path is cleared after each failed
  /// corner.
  /// </summary>
  private bool CheckL(Vec2 v0, Vec2 v1) {
    if (v0.R == v1.R || v0.C == v1.C) {
      return false;
    }

    Vec2 vc;
    if (v0.C < v1.C) {
      vc = new Vec2(v1.R, v0.C);
      if (MAP[vc.R][vc.C] == -1 && CheckLineY(v0, vc)) {
        path.RemoveEnd();
        if (CheckLineX(vc, v1)) {
          return true;
        }
      }
      path.RemoveAll();

      vc.R = v0.R;
      vc.C = v1.C;
      if (MAP[vc.R][vc.C] == -1 && CheckLineX(v0, vc)) {
        path.RemoveEnd();
        if (CheckLineY(vc, v1)) {
          return true;
        }
      }
      path.RemoveAll();
    }
    else {
      vc = new Vec2(v1.R, v0.C);
      if (MAP[vc.R][vc.C] == -1 && CheckLineY(v0, vc)) {
        path.RemoveEnd();
        if (CheckLineX(vc, v1)) {
          return true;
        }
      }
      path.RemoveAll();

      vc.R = v0.R;
      vc.C = v1.C;
      if (MAP[vc.R][vc.C] == -1 && CheckLineX(v0, vc)) {
        path.RemoveEnd();
        if (CheckLineY(vc, v1)) {
          return true;
        }
      }
    }
    path.RemoveAll();
    return false;
  }

  /// <summary>
  /// Two-turn route that leaves v0 along its column or row, runs parallel and comes back to v1 from
  /// beyond it. Each scan walks outward from v0 and stops at the first tile, and the matching turn
  /// cell beside v1 must be empty. Because the border ring stays -1, routes can pass around the
  /// outside of the board.
  /// </summary>
  private bool CheckU(Vec2 v0, Vec2 v1) {
    int x;
    int y;
    Vec2 v2, v3;

    if (v0.C < v1.C) {
      for (int i = 1; i < ROW - 1; ++i) {
        x = v0.R + i; 
        if (x >= ROW)
          break;
        if (MAP[x][v0.C] != -1)
          break;
        // Rows up to v1.R are skipped, leaving rows between the cells to CheckZ, so only rows past
        // v1 form a U.
        if (x <= v1.R)
          continue;
        
        v2 = new Vec2(x, v0.C);
        v3 = new Vec2(x, v1.C);
        if (MAP[v3.R][v3.C] != -1)
          continue;
        path.Add(v0);
        if (CheckLineX(v2, v3)) {
          path.RemoveEnd();
          if (CheckLineY(v3, v1)) {
            return true;
          }
        }
        path.RemoveAll();
      }

      // With the smaller row in v0, every row scanned here is already past both cells, so no skip
      // is needed.
      for (int i = 1; i < ROW - 1; ++i) {
        x = v0.R - i; 
        if (x < 0)
          break;
        if (MAP[x][v0.C] != -1)
          break;

        v2 = new Vec2(x, v0.C);
        v3 = new Vec2(x, v1.C);
        if (MAP[v3.R][v3.C] != -1)
          continue;

        path.Add(v0);
        if (CheckLineX(v2, v3)) {
          path.RemoveEnd();
          if (CheckLineY(v3, v1)) {
            return true;
          }
        }
        path.RemoveAll();
      }
    }

    // Same two scans mirrored for v1 lying to the left of v0.
    if (v0.C > v1.C) {
      for (int i = 1; i < ROW - 1; ++i) {
        x = v0.R + i; 
        if (x >= ROW)
          break;
        if (MAP[x][v0.C] != -1)
          break;
        if (x <= v1.R)
          continue;

        v2 = new Vec2(x, v0.C);
        v3 = new Vec2(x, v1.C);
        if (MAP[v3.R][v3.C] != -1)
          continue;

        path.Add(v0);
        if (CheckLineX(v2, v3)) {
          path.RemoveEnd();
          if (CheckLineY(v3, v1)) {
            return true;
          }
        }
        path.RemoveAll();
      }
      
      for (int i = 1; i < ROW - 1; ++i) {
        x = v0.R - i; 
        if (x < 0)
          break;
        if (MAP[x][v0.C] != -1)
          break;

        v2 = new Vec2(x, v0.C);
        v3 = new Vec2(x, v1.C);
        if (MAP[v3.R][v3.C] != -1)
          continue;

        path.Add(v0);
        if (CheckLineX(v2, v3)) {
          path.RemoveEnd();
          if (CheckLineY(v3, v1)) {
            return true;
          }
        }
        path.RemoveAll();
      }
    }

    // Column scans for routes that go sideways and back: rightward only past v1.C, leftward only
    // short of v1.C.
    if (v0.R < v1.R) {
      for (int i = 1; i < COL - 1; ++i) {
        y = v0.C + i;
        if (y >= COL)
          break;
        if (MAP[v0.R][y] != -1)
          break;
        if (y <= v1.C)
          continue;

        v2 = new Vec2(v0.R, y);
        v3 = new Vec2(v1.R, y);
        if (MAP[v3.R][v3.C] != -1)
          continue;

        path.Add(v0);
        if (CheckLineY(v2, v3)) {
          path.RemoveEnd();
          if (CheckLineX(v3, v1)) {
            return true;
          }
        }
        path.RemoveAll();
      }

      for (int i = 1; i < COL - 1; ++i) {
        y = v0.C - i;
        if (y < 0)
          break;
        if (MAP[v0.R][y] != -1)
          break;
        if (y >= v1.C)
          continue;

        v2 = new Vec2(v0.R, y);
        v3 = new Vec2(v1.R, y);
        if (MAP[v3.R][v3.C] != -1)
          continue;

        path.Add(v0);
        if (CheckLineY(v2, v3)) {
          path.RemoveEnd();
          if (CheckLineX(v3, v1)) {
            return true;
          }
        }
        path.RemoveAll();
      }
    }

    path.RemoveAll();
    return false;
  }

  /// <summary>
  /// Two-turn route whose middle leg lies strictly between the cells, first on a row between v0.R
  /// and v1.R, then on a column between their columns. For v0 (1,2) and v1 (4,6) it tries rows 2
  /// and 3, then columns 3 to 5, each scan stopping at the first tile next to v0.
  /// </summary>
  private bool CheckZ(Vec2 v0, Vec2 v1) {
    if (v0.R == v1.R || v0.C == v1.C) {
      return false;
    }

    Vec2 v2, v3;
    int x, y;
    if (v0.C < v1.C) {
      for (int i = 1; i < ROW - 1; ++i) {
        x = v0.R + i;
        if (x >= v1.R)
          break;
        if (MAP[x][v0.C] != -1)
          break;
        v2 = new Vec2(x, v0.C);
        v3 = new Vec2(x, v1.C);

        if (MAP[v3.R][v3.C] != -1)
          continue;

        path.Add(v0);
        if (CheckLineX(v2, v3)) {
          path.RemoveEnd();
          if (CheckLineY(v3, v1)) {
            return true;
          }
        }
        path.RemoveAll();
      }

      for (int i = 1; i < COL - 1; ++i) {
        y = v0.C + i;
        if (y >= v1.C)
          break;
        if (MAP[v0.R][y] != -1)
          break;
        v2 = new Vec2(v0.R, y);
        v3 = new Vec2(v1.R, y);
        if (MAP[v3.R][v3.C] != -1)
          continue;

        path.Add(v0);
        if (CheckLineY(v2, v3)) {
          path.RemoveEnd();
          if (CheckLineX(v3, v1)) {
            return true;
          }
        }
        path.RemoveAll();
      }
    }

    if (v0.C > v1.C) {
      for (int i = 1; i < ROW - 1; ++i) {
        x = v0.R + i;
        if (x >= v1.R)
          break;
        if (MAP[x][v0.C] != -1)
          break;
        v2 = new Vec2(x, v0.C);
        v3 = new Vec2(x, v1.C);

        if (MAP[v3.R][v3.C] != -1)
          continue;

        path.Add(v0);
        if (CheckLineX(v2, v3)) {
          path.RemoveEnd();
          if (CheckLineY(v3, v1)) {
            return true;
          }
        }
        path.RemoveAll();
      }

      for (int i = 1; i < COL - 1; ++i) {
        y = v0.C - i;
        if (y <= v1.C)
          break;
        if (MAP[v0.R][y] != -1)
          break;
        
        v2 = new Vec2(v0.R, y);
        v3 = new Vec2(v1.R, y);
        if (MAP[v3.R][v3.C] != -1)
          continue;

        path.Add(v0);
        if (CheckLineY(v2, v3)) {
          path.RemoveEnd();
          if (CheckLineX(v3, v1)) {
            return true;
          }
        }
        path.RemoveAll();
      }
    }
    path.RemoveAll();
    return false;
  }

  /// <summary>
  /// Tries routes from fewest to most turns and returns on the first that fits, leaving it in path:
  /// straight row, straight column, one turn, a turn pair between the cells, then a turn pair
  /// around them.
  /// </summary>
  private bool CheckPath(Vec2 v0, Vec2 v1) {
    if (CheckLineX(v0, v1)) {
      return true;
    }
    if (CheckLineY(v0, v1)) {
      return true;
    }
    if (CheckL(v0, v1)) {
      return true;
    }
    if (CheckZ(v0, v1)) {
      return true;
    }
    if (CheckU(v0, v1)) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Exchanges the coordinates of the two Vec2 objects in place, so callers holding either
  /// reference see the change.
  /// </summary>
  public void Swap(Vec2 v0, Vec2 v1) {
    Vec2 v2 = new Vec2();
    v2.R = v0.R; v2.C = v0.C;

    v0.R = v1.R; v0.C = v1.C;
    v1.R = v2.R; v1.C = v2.C;
  }

  /// <summary>
  /// Shows an interstitial, brings the play button on screen, moves the board away and freezes
  /// play; Play undoes the last three.
  /// </summary>
  public void Pause () {
		SA_Singleton<UM_AdManager>.instance.StartInterstitialAd();
    btnPlay.transform.localPosition = new Vector3(0, 0, 0);
    GameObject.Find("Map").transform.position = new Vector3(1000, 0, 0);
    gameOver = true;
  }
  public void Play() {
    btnPlay.transform.localPosition = new Vector3(1000, 0, 0);
    GameObject.Find("Map").transform.position = new Vector3(0, 0, 0);
    gameOver = false;
  }

	public void Exit() {
		SA_Singleton<UM_AdManager>.instance.StartInterstitialAd();
    Application.Quit();
  }

	public void Restart () {
		
		// The static level survives the reload, but Start reads the saved level again.
		SceneManager.LoadScene ("Level1");

	} 
  /// <summary>
  /// Adds to both the running total and the per-level count that Update compares against maxScore.
  /// </summary>
  void AddScore() {
    score += scoreToAdd;
    scoreEachLevel += scoreToAdd;
  }

  void UpdateScore() {
    txtScore.text = "Score: " + score;
  }

  void UpdateLevel() {
    txtLevel.text = "Level: " + level;
  }

  void UpdateMoves() {
    txtMoves.text = "Moves: " + canMove;
  }

  /// <summary>
  /// Shows whole minutes and seconds without zero padding; 125.7 s gives 2 : 5.
  /// </summary>
  void UpdateTimer() {
    int minute = (int) (timeToPlay / 60);
    int second = (int) (timeToPlay % 60);
    txtTimer.text = "Time: " + minute + " : " + second;
  }


  /// <summary>
  /// Waits for the end of the frame so the rendered image is complete before ReadPixels copies the
  /// whole screen into an RGB texture, which goes to the share utility.
  /// </summary>
  private IEnumerator TakeScreenshot() {
        
        yield return new WaitForEndOfFrame();
        
        Texture2D snap = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        
        snap.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        snap.Apply();

        UM_ShareUtility.FacebookShare("Onet Connect English", snap);
    }

    /// <summary>
    /// Runs the capture as a coroutine because it must yield until the frame ends.
    /// </summary>
    public void ShareClick() {
        StartCoroutine(TakeScreenshot());
    }
}
