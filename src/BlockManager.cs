/*
 * Runs a falling-block game on a 22 by 12 grid whose outer rows and columns hold a shared marker
 * object, leaving a 20 by 10 play field inside. StartNewBlock spawns four atom objects at row 20,
 * column 4 and schedules Down with InvokeRepeating at the level's interval. Left, Right, Down and
 * Round each ask TryMove before changing curI, curJ or curRotateValue, then reposition the atoms
 * through ShowCurBlock. When Down cannot move, the atoms are written into gridObjects, CheckAn
 * hides full rows, RemoveAnRows deletes them, shifts the rows above and scores, and both paths end
 * in StartNewBlock. Cells travel as ints encoding row plus column times 100, built by GetIJs from
 * the shape offsets in GetRelativeIJs, while touches on objects named bt_down, bt_left, bt_right
 * and bt_cycle drive the moves with hold-to-repeat timing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class BlockManager : MonoBehaviour
{
    /// <summary>
    /// Type ids 0 to 6, matching the range from Random.Range(0, 7), the cases in GetGameObject and
    /// GetRelativeIJs, and the indexes into nextBlockPrefabs.
    /// </summary>
    private const int I_BLOCK = 0;
    private const int J_BLOCK = 1;
    private const int L_BLOCK = 2;
    private const int O_BLOCK = 3;
    private const int S_BLOCK = 4;
    private const int T_BLOCK = 5;
    private const int Z_BLOCK = 6;
    /// <summary>
    /// Move kinds passed to TryMove; each shifts curI, curJ or curRotateValue by one for the trial.
    /// </summary>
    private const int TYPE_MOVE_DOWN = 0;
    private const int TYPE_MOVE_LEFT = 1;
    private const int TYPE_MOVE_RIGHT = 2;
    private const int TYPE_MOVE_ROUND = 3;
    private static BlockManager instance;

    public GameObject iAtom;
    public GameObject jAtom;
    public GameObject lAtom;
    public GameObject oAtom;
    public GameObject sAtom;
    public GameObject tAtom;
    public GameObject zAtom;
    public GameObject boxBorder;

    /// <summary>
    /// Anchor of the falling piece: curI is the top row of the shape's box, since row offsets are
    /// subtracted from it, and curJ its left column, since column offsets are added to it.
    /// </summary>
    private int curI = 0;
    private int curJ = 0;
    /// <summary>
    /// The four atoms of the falling piece, in the same order as the entries GetIJs returns, so
    /// entry k of GetIJs places curGameObjects[k].
    /// </summary>
    private GameObject[] curGameObjects;

    /// <summary>
    /// -1 until the first StartNewBlock; nextBlockType == -1 is how StartNewBlock knows it must
    /// pick the current type as well.
    /// </summary>
    private int curBlockType = -1;
    private int nextBlockType = -1;
    /// <summary>
    /// Advanced by one per rotation and wrapped back to 0 inside GetRelativeIJs once it reaches the
    /// shape's number of rotations.
    /// </summary>
    private int curRotateValue = -1;
    private int curLevel = 0;
    /// <summary>
    /// Frames per automatic drop for each level, turned into seconds by GetTimeSpeed: level 0 gives
    /// 48 / 60 = 0.8 s, level 9 gives 6 / 60 = 0.1 s. Levels past the last entry reuse its 1 frame.
    /// </summary>
    private int[] listSpeed = new int[] { 48, 43, 38, 33, 28, 23, 18, 13, 8, 6, 5, 5, 5, 4, 4, 4, 3, 3, 3, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 1 };

    public const int FRAME_SPEED = 60;

    /// <summary>
    /// Indexed [row, column] with row 0 at the bottom, since GetPosition places higher rows higher.
    /// Rows 0 and 21 and columns 0 and 11 hold the border marker set in Start; any non-null cell is
    /// blocked, whether it holds the marker or a locked atom.
    /// </summary>
    private GameObject[,] gridObjects = new GameObject[22, 12];
    /// <summary>
    /// Total rows cleared this game; curLevel is this divided by NUM_ROW_EARNED_NEXT_LEVEL.
    /// </summary>
    private int numRowEarned = 0;

    /// <summary>
    /// Cell size in hundredths of a world unit; GetPosition divides by 100, giving steps of 0.34
    /// and 0.335.
    /// </summary>
    public const float UNIT_W = 34;
    public const float UNIT_H = 33.5f;
    public const float NUM_J = 12;
    public const float NUM_I = 22;
    public const float PIXEL_PER_UNIT = 110.0f;
    private static double BASIC_SIZE = 0.35;
    /// <summary>
    /// Spawn anchor: row 20 is the top playable row and the shape extends down from it.
    /// </summary>
    public const int INIT_I = 20;
    public const int INIT_J = 4;
    public const int NEXT_I = 11;
    public const int NEXT_J = 13;

    public GameObject gameOver;
    public bool isGameOver = false;
    private int curScore;

    /// <summary>
    /// Preview objects indexed by type id; ShowNextBlock enables only the one for nextBlockType.
    /// </summary>
    public GameObject[] nextBlockPrefabs;
    /// <summary>
    /// Digit sprites indexed 0 to 9 by ShowCurScore and ShowHighScore.
    /// </summary>
    public GameObject[] scoreTextures;
    public GameObject[] scoreBestObjs;
    public GameObject[] scoreCurObjs;
    /// <summary>
    /// Popup prefabs for clearing 1 to 4 rows at once, indexed by the count minus one.
    /// </summary>
    public GameObject[] scoreAnObjs;
    public const int NUM_ROW_EARNED_NEXT_LEVEL = 10;
    public bool isPaused = false;

    public AudioClip startGameClip;
    public AudioClip gameOverClip;
    public AudioClip rotageClip;
    public AudioClip moveClip;
    public AudioClip levelUpClip;
    public AudioClip pauseClip;
    public AudioClip unPauseClip;
    public AudioClip clear1;
    public AudioClip clear2;
    public AudioClip clear3;
    public AudioClip clear4;
    public AudioClip lockClip;
    private const float BUTTON_CLICK_DELAY_TIME = 0.15f;
    public Sprite pause;
    public Sprite unPause;
    /// <summary>
    /// Current row-clear popup made by RemoveAnRows; its tween's completion callback destroys it.
    /// </summary>
    private GameObject anScoreSprite;
    public GameObject partical;

    public static BlockManager Instance { get { return instance; } }

    public void Awake()
    {
        // Kiểm tra xem đã có Instance trong scene chưa
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
        }

        // Gán biến Instance bằng đối tượng của scene
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
    	if (EBAdsManager.Instance.enableFullAdsAtOpen)
        {
            EBAdsManager.Instance.ShowIntertitialAds();
        }
        // Time.timeScale is global and survives scene loads; Pause sets it to 0, so it is set back
        // to 1 here before the drop timer starts.
        Time.timeScale = 1;
        SoundManager.Instance.StopBgMusic();
        curI = 0;
        curJ = 0;
        curBlockType = -1;
        nextBlockType = -1;
        curRotateValue = -1;
        curLevel = 0;
        numRowEarned = 0;
        gameOver.SetActive(false);
        isGameOver = false;
        curScore = 0;
        isPaused = false;
        // One empty GameObject is shared by every border cell; it is never moved or destroyed by
        // the row logic, only tested for non-null by TryMove and StartNewBlock.
        GameObject block = new GameObject();
        // Rows 0 and 21 across all 12 columns; the next loop covers columns 0 and 11 on all 22
        // rows, so the corners are set twice.
        for (int i = 0; i < NUM_J; i++)
        {
            gridObjects[0, i] = block;
            gridObjects[21, i] = block;
        }
        for (int i = 0; i < NUM_I; i++)
        {
            gridObjects[i, 0] = block;
            gridObjects[i, 11] = block;
        }
        for (int i = 1; i < 21; i++)
            for (int j = 1; j < 11; j++)
            {
                gridObjects[i, j] = null;
            }
        // The board must be ready first, since StartNewBlock's spawn check reads gridObjects.
        StartNewBlock();
        ShowHighScore();
    }
    /// <summary>
    /// Seconds between automatic drops for curLevel: 25 rows cleared gives level 2, listSpeed[2] =
    /// 38, and 38 / 60 is about 0.633 s. The float cast keeps the division from truncating to 0.
    /// </summary>
    private float GetTimeSpeed()
    {
        if (curLevel >= listSpeed.Length)
        {
            return listSpeed[listSpeed.Length - 1] / (float)FRAME_SPEED;
        }
        else
        {
            return listSpeed[curLevel] / (float)FRAME_SPEED;
        }
    }
    private float leftTime = 0;
    private float rightTime = 0;
    private float downTime = 0;
    private float roundTime = 0;
    /// <summary>
    /// True from the frame a button is first seen pressed until its release is seen; the first
    /// press acts at once, later frames act only after the matching delay.
    /// </summary>
    private bool isLeftHold = false;
    private bool isRightHold = false;
    private bool isDownHold = false;
    private bool isRoundHold = false;

    /// <summary>
    /// Set when a piece locks while bt_down is held; the repeat branch for bt_down skips Down while
    /// it is set, and bt_down's release clears it.
    /// </summary>
    private bool isNewBlockAlert = false;
    // Update is called once per frame
    void Update()
    {
        // GetMouseButton(0) gates the frame, but the buttons are found by raycasting each entry in
        // Input.touches against colliders and matching the hit object's name prefix.
        if (Input.GetMouseButton(0))
        {
            foreach (Touch touch in Input.touches)
            {
                Ray ray = Camera.main.ScreenPointToRay(new Vector3(touch.position.x, touch.position.y));
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, Mathf.Infinity))
                {
                    if (hit.transform != null)
                    {
                        // A hidden button returns from Update entirely, so the remaining touches
                        // and the release check below are skipped this frame.
                        if (!hit.transform.gameObject.GetComponent<Renderer>().enabled)
                        {
                            return;
                        }
                        if (hit.transform.gameObject.name.StartsWith("bt_down"))
                        {
                            if (isDownHold)
                            {
                                // Down repeats every 0.01 s of held time, at most once per frame;
                                // at 60 fps each frame is about 0.0167 s, so it passes every
                                // frame. Left, right and rotate repeat every 0.2 s.
                                if (Time.time - downTime > DOWN_HOLD_DELAY_TIME && !isNewBlockAlert)
                                {
                                    downTime = Time.time;
                                    Down();
                                }

                            }
                            else
                            {
                                isDownHold = true;
                                downTime = Time.time;
                                Down();
                            }
                        }
                        else
                        if (hit.transform.gameObject.name.StartsWith("bt_left"))
                        {
                            if (isLeftHold)
                            {
                                if (Time.time - leftTime > LEFT_HOLD_DELAY_TIME)
                                {
                                    leftTime = Time.time;
                                    Left();
                                }
                            }
                            else
                            {
                                isLeftHold = true;
                                leftTime = Time.time;
                                Left();
                            }
                        }
                        else
                        if (hit.transform.gameObject.name.StartsWith("bt_right"))
                        {
                            if (isRightHold)
                            {
                                if (Time.time - rightTime > RIGHT_HOLD_DELAY_TIME)
                                {
                                    rightTime = Time.time;
                                    Right();
                                }
                            }
                            else
                            {
                                isRightHold = true;
                                rightTime = Time.time;
                                Right();
                            }
                        }
                        else
                        if (hit.transform.gameObject.name.StartsWith("bt_cycle"))
                        {
                            if (isRoundHold)
                            {
                                if (Time.time - roundTime > ROUND_HOLD_DELAY_TIME)
                                {
                                    roundTime = Time.time;
                                    Round();
                                }
                            }
                            else
                            {
                                isRoundHold = true;
                                roundTime = Time.time;
                                Round();
                            }
                        }
                    }
                }
            }
        }
        // On the release frame each touch is raycast the same way and the matching hold flag is
        // cleared; a release whose ray does not hit the button leaves its flag set.
        if (Input.GetMouseButtonUp(0))
        {
            foreach (Touch touch in Input.touches)
            {
                Ray ray = Camera.main.ScreenPointToRay(new Vector3(touch.position.x, touch.position.y));
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, Mathf.Infinity))
                {
                    if (hit.transform != null)
                    {
                        if (!hit.transform.gameObject.GetComponent<Renderer>().enabled)
                        {
                            return;
                        }
                        if (hit.transform.gameObject.name.StartsWith("bt_down"))
                        {
                            isDownHold = false;
                            isNewBlockAlert = false;
                        }
                        else
                        if (hit.transform.gameObject.name.StartsWith("bt_left"))
                        {
                            isLeftHold = false;
                        }
                        else
                        if (hit.transform.gameObject.name.StartsWith("bt_right"))
                        {
                            isRightHold = false;
                        }
                        else
                        if (hit.transform.gameObject.name.StartsWith("bt_cycle"))
                        {
                            isRoundHold = false;
                        }
                    }
                }
            }
        }
    }
    private const float LEFT_HOLD_DELAY_TIME = 0.2f;
    private const float RIGHT_HOLD_DELAY_TIME = 0.2f;
    private const float DOWN_HOLD_DELAY_TIME = 0.01f;
    private const float ROUND_HOLD_DELAY_TIME = 0.2f;

    /// <summary>
    /// True from the moment a piece locks until StartNewBlock spawns the next; Left, Right, Down
    /// and Round all return early while it is set, which covers the 0.3 s wait in RemoveAnRows.
    /// </summary>
    private bool isStopDown;
    // Move
    public void Left()
    {
        if (isGameOver || isPaused || isStopDown)
        {
            return;
        }
        // TryMove only tests the shifted cells and restores curJ, so the step is applied here and
        // the atoms are repositioned.
        if (TryMove(TYPE_MOVE_LEFT))
        {
            curJ--;
            ShowCurBlock();
        }
    }

    public void Right()
    {
        if (isGameOver || isPaused || isStopDown)
        {
            return;
        }
        if (TryMove(TYPE_MOVE_RIGHT))
        {
            curJ++;
            ShowCurBlock();
        }
    }


    /// <summary>
    /// Runs both for the automatic drop scheduled by StartNewBlock and for input. If the piece can
    /// move down it drops one row; otherwise it locks in place and hands over to CheckAn.
    /// </summary>
    public void Down()
    {
        if (isGameOver || isPaused || isStopDown)
        {
            return;
        }
        if (TryMove(TYPE_MOVE_DOWN))
        {
            if(DataManager.Instance.GetSound() == 1)
            {
                AudioSource.PlayClipAtPoint(moveClip, transform.position);
            }
            curI--;
            ShowCurBlock();
        }
        else
        {
            // isStopDown blocks further moves and CancelInvoke stops the repeating Down until
            // StartNewBlock schedules it again.
            isStopDown = true;
            CancelInvoke();
            if(isDownHold) {
                isNewBlockAlert = true;
            }
            if(DataManager.Instance.GetSound() == 1)
            {
                AudioSource.PlayClipAtPoint(lockClip, transform.position);
            }
            // Each encoded cell is split back into row (value % 100) and column (value / 100) and
            // its atom is stored there, so those cells now block later pieces and count toward
            // full rows.
            int[] ijs = GetIJs();
            for (int i = 0; i < ijs.Length; i++)
            {
                int iT = ijs[i] % 100;
                int jT = ijs[i] / 100;
                gridObjects[iT, jT] = curGameObjects[i];
            }
            CheckAn();
        }
    }
    /// <summary>
    /// Rotates by one step; when the rotated shape collides, it tries shifting the anchor sideways
    /// before giving up.
    /// </summary>
    public void Round()
    {
        if (isGameOver || isPaused || isStopDown)
        {
            return;
        }
        // Setting roundTime here means any call restarts the 0.2 s repeat delay checked in Update.
        roundTime = Time.time;
        // The sound plays whether or not the rotation succeeds.
        if(DataManager.Instance.GetSound() == 1)
        {
            AudioSource.PlayClipAtPoint(rotageClip, transform.position);
        }
        if (TryMove(TYPE_MOVE_ROUND))
        {
            curRotateValue++;
            ShowCurBlock();
        }
        else
        {
            if (curJ < 5)
            {
                curJ++;
                if (TryMove(TYPE_MOVE_ROUND))
                {
                    curRotateValue++;
                    ShowCurBlock();
                }
                else
                {
                    curJ++;
                    if (TryMove(TYPE_MOVE_ROUND))
                    {
                        curRotateValue++;
                        ShowCurBlock();
                    }
                    else
                    {
                        curJ--;
                        curJ--;
                    }
                }
            }
            else
            {
                curJ--;
                if (TryMove(TYPE_MOVE_ROUND))
                {
                    curRotateValue++;
                    ShowCurBlock();
                }
                else
                {
                    curJ++;
                }
            }
        }
    }
    /// <summary>
    /// Applies one step to the anchor or rotation, builds the cells with GetIJs and restores all
    /// three fields before returning, so callers apply the step themselves on true. Restoring
    /// curRotateValue also undoes any wrap to 0 that GetRelativeIJs made during the trial.
    /// </summary>
    private bool TryMove(int typeMove)
    {
        bool canMove = true;
        int curITemp = curI;
        int curJTemp = curJ;
        int curRotateValueTemp = curRotateValue;
        switch (typeMove)
        {
            case TYPE_MOVE_DOWN:
                curI--;
                break;
            case TYPE_MOVE_LEFT:
                curJ--;
                break;
            case TYPE_MOVE_RIGHT:
                curJ++;
                break;
            case TYPE_MOVE_ROUND:
                curRotateValue++;
                break;
            default:
                break;
        }
        int[] ijs = GetIJs();
        for (int i = 0; i < ijs.Length; i++)
        {
            int iT = ijs[i] % 100;
            int jT = ijs[i] / 100;
            // A cell is blocked when its row or column is negative or gridObjects holds anything
            // there, which makes the border cells blocked.
            if (iT < 0 || jT < 0 || gridObjects[iT, jT] != null)
            {
                canMove = false;
                break;
            }
        }
        curI = curITemp;
        curJ = curJTemp;
        curRotateValue = curRotateValueTemp;
        return canMove;
    }
    /// <summary>
    /// Time.timeScale 0 freezes the scaled-time drop schedule and the WaitForSeconds in
    /// RemoveAnRows; Update still runs, but the move methods return early on isPaused.
    /// </summary>
    public void Pause()
    {
        isPaused = !isPaused;
        if (isPaused)
        {
            if (DataManager.Instance.GetSound() == 1)
            {
                AudioSource.PlayClipAtPoint(pauseClip, transform.position);
            }
            Time.timeScale = 0;
            // The button is looked up by name on each toggle; the paused state shows the unPause
            // sprite.
            GameObject.Find("bt_pause").GetComponent<SpriteRenderer>().sprite = unPause;
            EBAdsManager.Instance.ShowIntertitialAds();
        }
        else
        {
            Time.timeScale = 1;
            GameObject.Find("bt_pause").GetComponent<SpriteRenderer>().sprite = pause;
            if (DataManager.Instance.GetSound() == 1)
            {
                AudioSource.PlayClipAtPoint(unPauseClip, transform.position);
            }
        }
    }
    /// <summary>
    /// First pass over rows 1 to 20 and columns 1 to 10. Full rows are only hidden and given
    /// particles here; RemoveAnRows removes them and shifts the rows above after 0.3 s.
    /// </summary>
    private void CheckAn()
    {
        bool isAn = false;
        for (int i = 1; i <= INIT_I; i++)
        {
            bool allBlock = true;
            for (int j = 1; j <= 10; j++)
            {
                if (gridObjects[i, j] == null)
                {
                    allBlock = false;
                    break;
                }
            }
            if (allBlock)
            {
                isAn = true;
                for (int j = 1; j <= 10; j++)
                {
                    // Each cell of a full row gets a particle effect destroyed after 2 s. The atom
                    // is only deactivated, so it stays non-null in gridObjects and RemoveAnRows
                    // finds the same rows full again.
                    GameObject an = Instantiate(partical, gridObjects[i, j].transform.position, Quaternion.identity);
                    Destroy(an, 2);
                    gridObjects[i, j].SetActive(false);
                }
            }
        }
        if (isAn)
        {
            StartCoroutine(RemoveAnRows());
        }
        else
        {
            StartNewBlock();
        }
    }

    IEnumerator RemoveAnRows()
    {
        // The 0.3 s uses scaled time, so a pause during it extends the wait.
        yield return new WaitForSeconds(0.3f);
        int startI = 1;
        int numRowAn = 0;
        // startI only advances past a row that is not full; after a removal the row shifted into
        // startI is checked again. E.g., rows 3 and 4 full: row 3 is removed, row 4 drops to 3,
        // the next pass removes it too, giving numRowAn 2.
        while (startI <= INIT_I)
        {
            Debug.Log("StartI: " + startI);
            bool allBlock = true;
            for (int j = 1; j <= 10; j++)
            {
                if (gridObjects[startI, j] == null)
                {
                    allBlock = false;
                    break;
                }
            }
            if (!allBlock)
            {
                startI++;
                continue;
            }
            numRowAn++;
            numRowEarned++;
            // Recomputed per row: with 9 rows earned, one more gives 10 / 10 = level 1. The new
            // speed takes effect only when StartNewBlock schedules Down again.
            curLevel = numRowEarned / NUM_ROW_EARNED_NEXT_LEVEL;
            for (int j = 1; j <= 10; j++)
            {
                // The hidden atom is destroyed and the cell nulled before the shift copies the
                // rows above into it.
                Destroy(gridObjects[startI, j]);
                gridObjects[startI, j] = null;
            }
            // Rows startI+1 to 20 each move down one, and row 20 ends empty. The border row 21 is
            // never moved.
            for (int i = startI; i <= INIT_I - 1; i++)
            {
                for (int j = 1; j <= 10; j++)
                {
                    if (gridObjects[i + 1, j] != null)
                    {
                        // Each atom is moved to the screen position of its new row as its
                        // reference moves down.
                        gridObjects[i + 1, j].transform.localPosition = GetPosition(i, j);
                    }

                    gridObjects[i, j] = gridObjects[i + 1, j];
                    gridObjects[i + 1, j] = null;
                }
            }
        }
        if (numRowAn > 0)
        {
            // A piece covers at most four rows and earlier full rows were already removed, so
            // numRowAn is 1 to 4 here and indexes scoreAnObjs 0 to 3.
            anScoreSprite = Instantiate(scoreAnObjs[numRowAn - 1]);
            anScoreSprite.transform.parent = boxBorder.transform;
            anScoreSprite.transform.localPosition = GetPosition(10, 5);
            anScoreSprite.transform.localScale = new Vector3(1, 1, 1);
            // SetRelative makes DOMoveY raise the popup one world unit from where it starts over
            // 0.5 s; the completion callback destroys the object held in anScoreSprite.
            anScoreSprite.transform.DOMoveY(1, 0.5f).SetRelative().OnComplete(delegate () { Destroy(anScoreSprite); });
            // Score grows by the square of rows cleared at once: 1, 4, 9 or 16 for 1 to 4 rows.
            curScore = curScore + numRowAn * numRowAn;
            ShowCurScore();
            // The stored high score is overwritten as soon as the running score passes it, not
            // only at game over.
            if (curScore > DataManager.Instance.GetHighScore())
            {
                DataManager.Instance.SetHighScore(curScore);
                ShowHighScore();
            }
        }

        if(DataManager.Instance.GetSound() == 1)
        {
            if (numRowAn == 1)
            {
                AudioSource.PlayClipAtPoint(clear1, transform.position);
            }
            else if (numRowAn == 2)
            {
                AudioSource.PlayClipAtPoint(clear2, transform.position);
            }
            else if (numRowAn == 3)
            {
                AudioSource.PlayClipAtPoint(clear3, transform.position);
            }
            else if (numRowAn == 4)
            {
                AudioSource.PlayClipAtPoint(clear4, transform.position);
            }
        }
        StartNewBlock();
    }

    /// <summary>
    /// On the first call both types are random; later the previous preview becomes current and a
    /// new preview is drawn. It then builds four atoms at the spawn anchor, ends the game if any
    /// spawn cell is occupied, and restarts the automatic drop.
    /// </summary>
    private void StartNewBlock()
    {
        // A fresh array each time, because the previous piece's atoms are now referenced by
        // gridObjects.
        curGameObjects = new GameObject[4];
        curI = INIT_I;
        curJ = INIT_J;
        if (nextBlockType == -1)
        {
            curBlockType = UnityEngine.Random.Range(0, 7);
            curRotateValue = 0;
            nextBlockType = UnityEngine.Random.Range(0, 7);
        }
        else
        {
            // Clears the down hold so the next bt_down contact is treated as a new press in
            // Update.
            isDownHold = false;
            curBlockType = nextBlockType;
            curRotateValue = 0;
            nextBlockType = UnityEngine.Random.Range(0, 7);
        }
        int[] ijs = GetIJs();
        for (int i = 0; i < ijs.Length; i++)
        {
            int iT = ijs[i] % 100;
            int jT = ijs[i] / 100;
            GameObject blockPrefab = GetGameObject(curBlockType);
            // Each atom is parented to boxBorder, so the values from GetPosition are local to it.
            curGameObjects[i] = Instantiate(blockPrefab);
            curGameObjects[i].transform.parent = boxBorder.transform;
            curGameObjects[i].transform.localPosition = GetPosition(iT, jT);
            curGameObjects[i].transform.localScale = new Vector3(1, 1, 1);
        }
        ShowCurBlock();
        for (int i = 0; i < ijs.Length; i++)
        {
            int iT = ijs[i] % 100;
            int jT = ijs[i] / 100;
            // The atoms are created and shown even when the spawn cells are occupied; the overlap
            // is what triggers EndGame.
            if (gridObjects[iT, jT] != null)
            {
                EndGame();
                break;
            }
        }
        ShowNextBlock();
        isStopDown = false;
        // The first drop comes one interval after spawn, at the speed for the current curLevel;
        // Down's CancelInvoke stops this schedule when the piece locks.
        InvokeRepeating("Down", GetTimeSpeed(), GetTimeSpeed());
    }
    /// <summary>
    /// Stops the drop schedule and sets isGameOver, after which moves are ignored and BoxClick
    /// reloads the scene.
    /// </summary>
    private void EndGame()
    {
        if(DataManager.Instance.GetSound() == 1)
        {
            AudioSource.PlayClipAtPoint(gameOverClip, transform.position);
        }
        isGameOver = true;
        gameOver.SetActive(true);
        CancelInvoke();
        EBAdsManager.Instance.ShowIntertitialAds();
    }

    /// <summary>
    /// GetIJs also wraps curRotateValue here, which Round relies on after incrementing it.
    /// </summary>
    private void ShowCurBlock()
    {
        int[] ijs = GetIJs();
        for (int i = 0; i < ijs.Length; i++)
        {
            int iT = ijs[i] % 100;
            int jT = ijs[i] / 100;
            Debug.Log("iT: " + iT + ", jT: " + jT);
            curGameObjects[i].transform.localPosition = GetPosition(iT, jT);
        }
    }
    private void ShowNextBlock()
    {
        for (int i = 0; i < nextBlockPrefabs.Length; i++)
        {
            nextBlockPrefabs[i].SetActive(false);
        }
        nextBlockPrefabs[nextBlockType].SetActive(true);
    }

    private void DrawBlock(int i, int j, int type)
    {
    }

    /// <summary>
    /// Maps a cell to a local position inside boxBorder: cell (20, 4) gives x = (4 - 6) * 0.34 +
    /// 0.16 = -0.52 and y = (20 - 11) * 0.335 + 0.165 = 3.18.
    /// </summary>
    private Vector3 GetPosition(int i, int j)
    {
        return new Vector3((j - 6) * UNIT_W / 100.0f + 0.16f, (i - 11) * UNIT_H / 100.0f + 0.165f, 0);
    }

    /// <summary>
    /// Any id outside 0 to 6 gives null.
    /// </summary>
    private GameObject GetGameObject(int type)
    {
        switch (type)
        {
            case I_BLOCK:
                return iAtom;
            case J_BLOCK:
                return jAtom;
            case L_BLOCK:
                return lAtom;
            case O_BLOCK:
                return oAtom;
            case T_BLOCK:
                return tAtom;
            case S_BLOCK:
                return sAtom;
            case Z_BLOCK:
                return zAtom;
            default:
                return null;
        }
    }
    /// <summary>
    /// Shape offsets for curBlockType at curRotateValue, each encoded as column offset * 100 + row
    /// offset, with rows counted downward from the anchor. I, S and Z wrap at 2 rotations, O at 1,
    /// the rest at 4, and the wrap writes the field itself. Example: T rotation 0 gives 0, 100,
    /// 200, 101, a row of three with the fourth cell one row below the middle.
    /// </summary>
    private int[] GetRelativeIJs()
    {
        int[] ret = new int[4];
        switch (curBlockType)
        {
            case I_BLOCK:
                if (curRotateValue == 2)
                {
                    curRotateValue = 0;
                }
                switch (curRotateValue)
                {
                    case 0:
                        ret[0] = 0;
                        ret[1] = 100;
                        ret[2] = 200;
                        ret[3] = 300;
                        break;
                    case 1:
                        ret[0] = 200;
                        ret[1] = 201;
                        ret[2] = 202;
                        ret[3] = 203;
                        break;
                    default:

                        break;
                }
                break;
            case J_BLOCK:
                if (curRotateValue == 4)
                {
                    curRotateValue = 0;
                }
                switch (curRotateValue)
                {
                    case 0:
                        ret[0] = 0;
                        ret[1] = 100;
                        ret[2] = 200;
                        ret[3] = 201;
                        break;
                    case 1:
                        ret[0] = 100;
                        ret[1] = 101;
                        ret[2] = 102;
                        ret[3] = 2;
                        break;
                    case 2:
                        ret[0] = 1;
                        ret[1] = 2;
                        ret[2] = 102;
                        ret[3] = 202;
                        break;
                    case 3:
                        ret[0] = 100;
                        ret[1] = 200;
                        ret[2] = 101;
                        ret[3] = 102;
                        break;
                    default:

                        break;
                }
                break;
            case L_BLOCK:
                if (curRotateValue == 4)
                {
                    curRotateValue = 0;
                }
                switch (curRotateValue)
                {
                    case 0:
                        ret[0] = 0;
                        ret[1] = 100;
                        ret[2] = 200;
                        ret[3] = 1;
                        break;
                    case 1:
                        ret[0] = 0;
                        ret[1] = 100;
                        ret[2] = 101;
                        ret[3] = 102;
                        break;
                    case 2:
                        ret[0] = 2;
                        ret[1] = 102;
                        ret[2] = 202;
                        ret[3] = 201;
                        break;
                    case 3:
                        ret[0] = 100;
                        ret[1] = 101;
                        ret[2] = 102;
                        ret[3] = 202;
                        break;
                    default:

                        break;
                }
                break;
            case O_BLOCK:
                if (curRotateValue == 1)
                {
                    curRotateValue = 0;
                }
                switch (curRotateValue)
                {
                    case 0:
                        ret[0] = 100;
                        ret[1] = 200;
                        ret[2] = 101;
                        ret[3] = 201;
                        break;
                    default:

                        break;
                }
                break;
            case T_BLOCK:
                if (curRotateValue == 4)
                {
                    curRotateValue = 0;
                }
                switch (curRotateValue)
                {
                    case 0:
                        ret[0] = 0;
                        ret[1] = 100;
                        ret[2] = 200;
                        ret[3] = 101;
                        break;
                    case 1:
                        ret[0] = 100;
                        ret[1] = 101;
                        ret[2] = 102;
                        ret[3] = 1;
                        break;
                    case 2:
                        ret[0] = 2;
                        ret[1] = 102;
                        ret[2] = 202;
                        ret[3] = 101;
                        break;
                    case 3:
                        ret[0] = 100;
                        ret[1] = 101;
                        ret[2] = 102;
                        ret[3] = 201;
                        break;
                    default:

                        break;
                }
                break;
            case S_BLOCK:
                if (curRotateValue == 2)
                {
                    curRotateValue = 0;
                }
                switch (curRotateValue)
                {
                    case 0:
                        ret[0] = 100;
                        ret[1] = 200;
                        ret[2] = 1;
                        ret[3] = 101;
                        break;
                    case 1:
                        ret[0] = 0;
                        ret[1] = 1;
                        ret[2] = 101;
                        ret[3] = 102;
                        break;
                    default:

                        break;
                }
                break;
            case Z_BLOCK:
                if (curRotateValue == 2)
                {
                    curRotateValue = 0;
                }
                switch (curRotateValue)
                {
                    case 0:
                        ret[0] = 0;
                        ret[1] = 100;
                        ret[2] = 101;
                        ret[3] = 201;
                        break;
                    case 1:
                        ret[0] = 101;
                        ret[1] = 102;
                        ret[2] = 200;
                        ret[3] = 201;
                        break;
                    default:

                        break;
                }
                break;
        }
        return ret;
    }

    /// <summary>
    /// Uses the same encoding for absolute cells, row + column * 100: anchor (20, 4) and offset 201
    /// give row 20 - 1 = 19 and column 4 + 2 = 6, stored as 619; callers read row 619 % 100 = 19
    /// and column 619 / 100 = 6.
    /// </summary>
    private int[] GetIJs()
    {
        int[] ret = GetRelativeIJs();
        for (int i = 0; i < ret.Length; i++)
        {
            ret[i] = (curI - ret[i] % 100) + (curJ + ret[i] / 100) * 100;
        }
        return ret;
    }
    private void ShowCurScore()
    {
        // Three digits in base 10, used as indexes into scoreTextures: 472 gives 4, 7, 2. Scores
        // from 1000 up show as 999.
        int score = Mathf.Min(curScore, 999);
        int firstDigit = score / 100;
        int secondDigit = (score - firstDigit * 100) / 10;
        int thirdDigit = score % 10;
        scoreCurObjs[0].GetComponent<SpriteRenderer>().sprite = scoreTextures[firstDigit].GetComponent<SpriteRenderer>().sprite;
        scoreCurObjs[1].GetComponent<SpriteRenderer>().sprite = scoreTextures[secondDigit].GetComponent<SpriteRenderer>().sprite;
        scoreCurObjs[2].GetComponent<SpriteRenderer>().sprite = scoreTextures[thirdDigit].GetComponent<SpriteRenderer>().sprite;
    }

    /// <summary>
    /// Same three-digit split as ShowCurScore, applied to the stored high score: 58 gives 0, 5, 8.
    /// </summary>
    private void ShowHighScore()
    {
        int highScore = Mathf.Min(DataManager.Instance.GetHighScore(), 999);
        int firstDigit = highScore / 100;
        int secondDigit = (highScore - firstDigit * 100) / 10;
        int thirdDigit = highScore % 10;
        scoreBestObjs[0].GetComponent<SpriteRenderer>().sprite = scoreTextures[firstDigit].GetComponent<SpriteRenderer>().sprite;
        scoreBestObjs[1].GetComponent<SpriteRenderer>().sprite = scoreTextures[secondDigit].GetComponent<SpriteRenderer>().sprite;
        scoreBestObjs[2].GetComponent<SpriteRenderer>().sprite = scoreTextures[thirdDigit].GetComponent<SpriteRenderer>().sprite;
    }


    /// <summary>
    /// Acts only after game over; the reloaded scene's Start resets the board.
    /// </summary>
    public void BoxClick()
    {
        if (isGameOver == true)
        {
            SceneManager.LoadScene("GamePlay");
        }
    }
}
